/*
 * Lists the kinds of Skonto conflict, from None through adjusted values to Unresolvable.
 */
namespace EinkaufsMonitorBL.Data.HT.Skonto;

internal enum SkontoConflict
{
	None,
	ZahlbetragDiscarded,
	BetragRecalculated,
	BasisAbgeleitet,
	Unresolvable
}
