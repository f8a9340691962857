/*
 * A positional record for one payment term, with value equality; every parameter defaults to null
 * or false.
 */
namespace EinkaufsMonitorBL.Data.HT.Skonto;

internal sealed record Zahlungsbedingung(
	string? Description = null,
	decimal? Prozent = null,
	decimal? Basis = null,
	decimal? Betrag = null,
	DateTime? FaelligkeitsDatum = null,
	DateTime? SkontoDatum = null,
	bool SkontoDatumEindeutig = false,
	bool IsVerzug = false);
