/*
 * Status values: unbekannt is zero, then Betrag_OK, Betrag_zu_hoch and Betrag_zu_niedrig as 1 to
 * 3.
 */
namespace EinkaufsMonitor.ViewModels;

public enum PK_Status
{   unbekannt = 0,    Betrag_OK, Betrag_zu_hoch, Betrag_zu_niedrig}
