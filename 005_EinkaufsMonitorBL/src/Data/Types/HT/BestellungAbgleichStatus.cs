/*
 * Order-match state; the zero default is NichtAbgeglichen, followed by OK, Unvollstaendig and
 * Fehlerhaft.
 */
namespace EinkaufsMonitorBL.Data.Types.HT;

public enum BestellungAbgleichStatus
{
    NichtAbgeglichen = 0,
    OK = 1,
    Unvollstaendig = 2,
    Fehlerhaft = 3
}
