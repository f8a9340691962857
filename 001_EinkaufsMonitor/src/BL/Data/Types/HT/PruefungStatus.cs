/*
 * Review states; NichtGeprueft is zero and therefore the default.
 */
namespace EinkaufsMonitor.BL.Data.Types.HT;

public enum PruefungStatus
{
    NichtGeprueft,
    NichtFreigegeben,
    FreigegebenMitAnmerkung,
    Freigegeben
};
