/*
 * Turns BelegArt enum values into the short codes stored as text, such as "RNG" for Rechnung,
 * through a fixed static lookup table.
 */
using System.Collections.Generic;

namespace EinkaufsMonitor.BL.Data.Types.HT;

public static class BelegArtHandler
{
    private static Dictionary<BelegArt, string> belegArtListe = new()
    {
        { BelegArt.Unbekannt, "UNBEKANNT" },
        { BelegArt.Rechnung, "RNG" },
        { BelegArt.Gutschrift, "GS" },
        { BelegArt.Anfrage_AN, "AN" },
        { BelegArt.Preisangebot_PA, "PA" },
        { BelegArt.Bestellung_BE, "BE" },
        { BelegArt.Eingangsbestaetigung_OR, "OR" },
        { BelegArt.Auftragsbestätigung_AB, "AB" },
        { BelegArt.Lieferavis_LS, "LS" },
        { BelegArt.Lieferschein_LF, "LF" },
        { BelegArt.Abrufauftrag_TB, "TB" },
        { BelegArt.AntwortAbrufauftrag_AA, "AA" },
        { BelegArt.AbrufAusAbrufauftrag_A0, "A0" },
        { BelegArt.AbrufAusPreisangebot_A1, "A1" },
        { BelegArt.AbrufauftragAusAngebot_A2, "A2" },
        { BelegArt.Preisreferenz_Projekt, "PRP" },
        { BelegArt.Preisreferenz_Lieferant, "PRL" }
    };

    /// <summary>
    /// Returns the code for the given value. Any enum value without an entry, for example an
    /// integer cast to BelegArt, gets "UNBEKANNT", so a missing key never throws here.
    /// </summary>
    public static string FromBelegArt(BelegArt belegArt)
    {
        if (belegArtListe.ContainsKey(belegArt))
        {
            return belegArtListe[belegArt];
        }

        return belegArtListe[BelegArt.Unbekannt];
    }
}
