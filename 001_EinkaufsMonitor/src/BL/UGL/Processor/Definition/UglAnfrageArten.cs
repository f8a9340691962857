/*
 * Maps each two-letter UGL request type code to its description and a flag; in this table the flag
 * is true exactly for the entries whose text describes a message from GH to HW, and false for
 * those sent from HW to GH.
 */
namespace EinkaufsMonitor.BL.UGL.Processor.Definition
{
    /// <summary>
    /// Lookups use the default string comparer, so codes are case-sensitive; the indexer throws
    /// KeyNotFoundException for an unlisted code, while TryGetValue returns false.
    /// </summary>
    public static class UglAnfrageArten
    {
        // Anfrageart gemäß Anlage 1 UGL (Von Empfänger auszufüllen)
        // GH steht für Großhandel und HW steht für Handwerk.

        public static readonly Dictionary<string, (string, bool)> AnfrageArten =
            new()
            {
                {
                    "TB",
                    ("Abrufauftrag des HW beim GH", false)
                },
                {
                    "AN",
                    ("Anfrage des HW beim GH", false)
                },
                {
                    "PA",
                    ("Preisangebot des GH zum HW", true)
                },
                {
                    "BE",
                    ("Lieferauftrag des HW beim GH", false)
                },
                {
                    "A0",
                    ("Abruf des HW beim GH zur Lieferung aus einem Abrufauftrag", false)
                },
                {
                    "A1",
                    ("Abruf des HW beim GH zur Lieferung aus einem Angebot", false)
                },
                {
                    "A2",
                    ("Erstellen eines Abrufauftrags aus einem Angebot (HW->GH)", false)
                },
                {
                    "AA",
                    ("Abrufauftrag (GH->HW)", true)
                },
                {
                    "OR",
                    ("Eingangsbestätigung (GH->HW)", true)
                },
                {
                    "AB",
                    ("Bestellbest. des (GH zum HW)", true)
                },
                {
                    "LS",
                    ("Lieferavis (GH zum HW)", true)
                },
                {
                    "LF",
                    ("Lieferschein Final (GH zum HW)(nach Auslieferung)", true)
                }
            };
    }
}
