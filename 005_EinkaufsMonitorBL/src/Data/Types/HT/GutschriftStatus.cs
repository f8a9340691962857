/*
 * Credit-note state, from none (zero, the default) through requested to received.
 */
namespace EinkaufsMonitorBL.Data.Types.HT;

public enum GutschriftStatus
{
    KeineGutschrift = 0,
    GutschriftAnfordern = 1,
    GutschriftErhalten = 2
}
