/*
 * Kind of document line: normal item, surcharge or text.
 */
namespace EinkaufsMonitor.BL.Data.Types.HT;

public enum PositionsArt
{
    Normal,
    Zuschlag,
    Text
}
