/*
 * Holds fixed string codes for Skonto and due-date hints; each value is its constant's name in
 * upper snake case.
 */
namespace EinkaufsMonitorBL.Data.HT.Skonto;

/// <summary>
/// Because these are const strings, they can serve as switch case labels and attribute arguments.
/// </summary>
internal static class SkontoHinweisCodes
{
	internal const string SkontoAusText = "SKONTO_AUS_TEXT";
	internal const string SkontoOhneFrist = "SKONTO_OHNE_FRIST";
	internal const string SkontoWiderspruechlich = "SKONTO_WIDERSPRUECHLICH";
	internal const string SkontoBereitsAbgezogen = "SKONTO_BEREITS_ABGEZOGEN";
	internal const string SkontoUnvollstaendig = "SKONTO_UNVOLLSTAENDIG";
	internal const string SkontoFristBelegdatum = "SKONTO_FRIST_BELEGDATUM";
	internal const string FaelligkeitAusText = "FAELLIGKEIT_AUS_TEXT";
	internal const string FaelligkeitGleichSkontofrist = "FAELLIGKEIT_GLEICH_SKONTOFRIST";
}
