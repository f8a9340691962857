/*
 * Match outcome for each line, numbered 0 to 7; zero, the default, means not yet matched.
 */
namespace EinkaufsMonitorBL.Data.Types.HT;

public enum PositionAbgleichStatus
{
    NichtAbgeglichen = 0,
    Uebereinstimmung = 1,
    MengenDifferenz = 2,
    NurLieferschein = 3,
    NurBestellung = 4,
    ManuellOk = 5,
    Teillieferung = 6,
    Ueberlieferung = 7
}
