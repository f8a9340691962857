/*
 * Kinds of transaction with explicit values 0 to 3; Sonstiges is zero and therefore the default.
 */
namespace EinkaufsMonitorBL.Data.KWP.Utilities;

public enum Vorgangsart
{
    Sonstiges = 0,
    Projekt = 1,
    Regie = 2,
    Lager = 3
}
