/*
 * Kinds of trade document a Beleg can be. Unbekannt is declared first, so it is the zero default
 * of an uninitialised BelegArt.
 */
namespace EinkaufsMonitor.BL.Data.Types.HT;

public enum BelegArt
{
    Unbekannt,
    Rechnung,
    Gutschrift,
    Anfrage_AN,
    Preisangebot_PA,
    Bestellung_BE,
    Eingangsbestaetigung_OR,
    Auftragsbestätigung_AB,
    Lieferavis_LS,
    Lieferschein_LF,
    Abrufauftrag_TB,
    AntwortAbrufauftrag_AA,
    AbrufAusAbrufauftrag_A0,
    AbrufAusPreisangebot_A1,
    AbrufauftragAusAngebot_A2,
    Preisreferenz_Projekt,
    Preisreferenz_Lieferant,

}
