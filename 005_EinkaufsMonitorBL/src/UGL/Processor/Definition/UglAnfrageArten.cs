/*
 * Holds a static lookup from two-letter request type codes to a readable name and a boolean LS70
 * flag. The field is readonly only as a reference, so entries can still be added, changed or
 * removed at run time.
 */
namespace EinkaufsMonitorBL.UGL.Processor.Definition;

public static class UglAnfrageArten
{
    /// <summary>
    /// Keys use the default string comparer, which is ordinal and case-sensitive, so "tb" does not
    /// find "TB". Of the twelve codes, six carry LS70 true: PA, AA, OR, AB, LS and LF.
    /// </summary>
    public static readonly Dictionary<string, (string Name, bool LS70)> AnfrageArten = new()
    {
        //HW beim GH
        { "TB", ("Abrufauftrag des HW beim GH", false) },
        { "AN", ("Anfrage des HW beim GH", false) },
        { "PA", ("Preisangebot des GH zum HW", true) },
        { "BE", ("Lieferauftrag des HW beim GH", false) },
        //Workflow HW beim GH
        { "A0", ("Abruf des HW beim GH zur Lieferung aus einem Abrufauftrag", false) },
        { "A1", ("Abruf des HW beim GH zur Lieferung aus einem Angebot", false) },
        { "A2", ("Erstellen eines Abrufauftrags aus einem Angebot (HW->GH)", false) },
        //GH beim HW
        { "AA", ("Abrufauftrag (GH->HW)", true) },
        { "OR", ("Eingangsbestätigung (GH->HW)", true) },
        { "AB", ("Bestellbest. des (GH zum HW)", true) },
        { "LS", ("Lieferavis (GH zum HW)", true) },
        //NEU
        { "LF", ("Lieferschein Final (GH zum HW)(nach Auslieferung)", true) }
    };
}
