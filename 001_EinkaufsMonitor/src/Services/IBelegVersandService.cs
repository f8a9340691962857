using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitor.Services;

/// <summary>
/// Sends the PDFs of the selected receipts by e-mail (BelegVersandService).
/// </summary>
public interface IBelegVersandService
{
    Task VersendeAsync(IList<BelegData> belege);
}
