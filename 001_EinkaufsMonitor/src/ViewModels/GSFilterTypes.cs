/*
 * Credit-note and export filter choices numbered 0 to 7, with Alle as default zero.
 */
namespace EinkaufsMonitor.ViewModels;

public enum GSFilterTypes
{    Alle = 0,    NurGutschriften = 1,    RechnungGutschriftAnfordern = 2,    RechnungGutschriftErhalten = 3,    Exportiert = 4, NichtExportiert = 5, KWP_ER_ungebucht = 6, Keine_KWP_ER_Nummer = 7}
