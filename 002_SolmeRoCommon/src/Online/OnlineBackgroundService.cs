/*
 * Asks the version service whether a newer version is available online, on a background task that
 * this class starts and cancels. The loop wakes every 30 seconds. The first check runs about 10
 * seconds after start, because lastCheck begins at DateTime.MinValue and startImmediately is true.
 * Later checks run every six hours.
 */
using SolmeRo.Common.Interfaces;
using SolmeRo.CommonBL.Services.Version;
using Serilog;
namespace SolmeRo.Common.Online;

public  class OnlineBackgroundService : IOnlineBackgroundService, IBackgroundService
{
    readonly IVersionService _versionService;
    private CancellationTokenSource _cancellationTokenSource;
    private readonly TimeSpan CheckInterval = TimeSpan.FromHours(6);

    public OnlineBackgroundService(IVersionService versionService, CommonBL.Services.License.ILicenseService licenseService)
    {
        _versionService = versionService;
    }
    public void StartBackgroundTask()
    {
        _cancellationTokenSource = new CancellationTokenSource();
        StartTask(_cancellationTokenSource.Token);
    }
    public void StopBackgroundTask()
    {
        // Requires StartBackgroundTask to have run first, since the cancellation source is only
        // created there.
        _cancellationTokenSource.Cancel();
    }
    void StartTask(CancellationToken cancellationToken)
    {
        Task.Run(async () =>
        {
            bool startImmediately = true;
            var lastCheck = DateTime.MinValue;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var doCheck = (DateTime.Now - lastCheck > CheckInterval);
                    if (startImmediately)
                    {
                        startImmediately = false;
                        doCheck = true;
                        await Task.Delay(10000, cancellationToken);
                    }
                    if (doCheck)
                    {
                        // When the check returns false, the loop waits 10 minutes and then forces
                        // another check, itself delayed 10 seconds, instead of waiting six hours.
                        if (!await _versionService.CheckForOnlineAvailableVersionAsync())
                        {
                            await Task.Delay(600000, cancellationToken);
                            startImmediately = true;
                        }
                        lastCheck = DateTime.Now;
                    }
                    await Task.Delay(30000, cancellationToken);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Fehler in der Background-Online-Task");
                    await Task.Delay(10000, cancellationToken);
                    // A failure restarts the interval, so the next regular check comes six hours
                    // later.
                    lastCheck = DateTime.Now;
                }
            }
        }, cancellationToken);
    }

}
