/*
 * Kind of document line: normal, surcharge or text, with Normal as the default.
 */
namespace EinkaufsMonitorBL.Data.Types.HT;

public enum PositionsArt
{
    Normal = 0,
    Zuschlag = 1,
    Text = 2
}
