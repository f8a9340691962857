/*
 * Document kinds numbered explicitly from 0 to 16; Unbekannt is zero, so an uninitialised BelegArt
 * reads as unknown.
 */
namespace EinkaufsMonitorBL.Data.Types.HT;

public enum BelegArt
{
    Unbekannt = 0,
    Rechnung = 1,
    Gutschrift = 2,
    Anfrage_AN = 3,
    Preisangebot_PA = 4,
    Bestellung_BE = 5,
    Eingangsbestaetigung_OR = 6,
    Auftragsbestätigung_AB = 7,
    Lieferavis_LS = 8,
    Lieferschein_LF = 9,
    Abrufauftrag_TB = 10,
    AntwortAbrufauftrag_AA = 11,
    AbrufAusAbrufauftrag_A0 = 12,
    AbrufAusPreisangebot_A1 = 13,
    AbrufauftragAusAngebot_A2 = 14,
    Preisreferenz_Projekt = 15,
    Preisreferenz_Lieferant = 16
}
