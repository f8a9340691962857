/*
 * Background service that reports whether its transfer task is active, raises a change event and
 * can start a download immediately.
 */
using SolmeRo.Common.Interfaces; 

namespace EinkaufsMonitor.BL.Transfer;

public interface IBackgroundTransferService : IBackgroundService
{
    event EventHandler TaskActiveChanged;
    void StartDownloadNow();
    bool TaskActive { get; } 
}
