/*
 * Asynchronously books one Beleg into KWP BstLager data.
 */
using EinkaufsMonitor.BL.Data.Types.HT;

namespace EinkaufsMonitor.BL.Data.KWP.Workflow;

public interface IKwpDataToBstLager
{
    Task Book(Beleg beleg);
}
