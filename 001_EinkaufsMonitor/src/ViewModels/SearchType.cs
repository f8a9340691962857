/*
 * Fields a document search can target; Belegnummer is the default.
 */
namespace EinkaufsMonitor.ViewModels;

public enum SearchType
{Belegnummer, Bestellnummer, Projektnummer, Vorgangsnummer, Text, ExtAuftragsnummer}
