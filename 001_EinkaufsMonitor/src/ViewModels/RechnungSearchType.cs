/*
 * Fields an invoice search can target; Rechnungsnummer is the zero default.
 */
namespace EinkaufsMonitor.ViewModels;

public enum RechnungSearchType
{
    Rechnungsnummer,
    Projektnummer,
    Bestellnummer,
    Lieferant,
    Abteilungsnummer,
    AuftragsText,
    Kostentraeger2,
    KwpErNummer,
    Lieferscheinnummer
    
}
