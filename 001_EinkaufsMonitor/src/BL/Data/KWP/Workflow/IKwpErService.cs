/*
 * Operations linking a Beleg to KWP incoming-invoice data: archiving, project/order-number check,
 * booking status, handling per Grosshaendler, status updates and filtering unbooked entries.
 */
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.ViewModels.Data;

namespace EinkaufsMonitor.BL.Data.KWP.Workflow;

public interface IKwpErService
{
    void BelegToArchiv(Beleg beleg);

    bool CheckProjektBestellNr(Beleg beleg);

    int GetERBBuchungsStatus(Beleg beleg);
    void HandleBeleg(Beleg beleg, Types.Grosshaendler gh);
    void SetErRechnungDeleted(Beleg beleg);
    void SetErRechnungStatus(Beleg beleg);

    List<BelegData> GetFilteredListErUngebucht(List<BelegData> belege);
}
