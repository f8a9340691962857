/*
 * Credit-note state with explicit values 0, 1 and 2.
 */
namespace EinkaufsMonitor.BL.Data.Types.HT;

public enum GutschriftStatus
{
    KeineGutschrift = 0,
    GutschriftAnfordern = 1,
    GutschriftErhalten = 2

};
