/*
 * Result of a delivery-note check: not checked by default, released, or defective.
 */
namespace EinkaufsMonitorBL.Data.Types.HT;

public enum LieferscheinPruefungStatus
{
    NichtGeprueft = 0,
    Freigegeben = 1,
    Mangel = 2
}
