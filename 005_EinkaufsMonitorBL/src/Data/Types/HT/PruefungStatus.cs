/*
 * Review state numbered 0 to 4, from not checked through clarification to released.
 */
namespace EinkaufsMonitorBL.Data.Types.HT;

public enum PruefungStatus
{
    NichtGeprueft = 0,
    InKlaerung = 1,
    NichtFreigegeben = 2,
    FreigegebenMitAnmerkung = 3,
    Freigegeben = 4
}
