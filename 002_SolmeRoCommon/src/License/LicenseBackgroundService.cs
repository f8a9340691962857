/*
 * Calls the license service's Init on a background task, so the license state and LicenseChanged
 * subscribers stay current while the application runs. StartBackgroundTask creates a fresh
 * cancellation source and starts the loop. The loop wakes every 30 seconds and calls Init once
 * more than six hours have passed since the last call or the last failure.
 */
using SolmeRo.Common.Interfaces;
using SolmeRo.CommonBL.Services.License;
using Serilog;
namespace SolmeRo.Common.License;

public class LicenseBackgroundService : ILicenseBackgroundService, IBackgroundService
{
    private readonly ILicenseService _licenseService;
    private CancellationTokenSource _cancellationTokenSource;
    private readonly TimeSpan _checkInterval = TimeSpan.FromHours(6);

    public LicenseBackgroundService(ILicenseService licenseService)
    {
        _licenseService = licenseService;
    }
    public void StartBackgroundTask()
    {
        _cancellationTokenSource = new CancellationTokenSource();
        StartTask(_cancellationTokenSource.Token);
    }

    private void StartTask(CancellationToken cancellationToken)
    {
        Task.Run(async () =>
        {
            // startImmediately stays false and lastCheck starts at the current time, so the first
            // Init from this loop runs only after six hours, not at startup.
            bool startImmediately = false;
            var lastCheck = DateTime.Now;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var doCheck = (DateTime.Now - lastCheck > _checkInterval); 
                    if (startImmediately)
                    {
                        startImmediately = false;
                        doCheck = true;
                        await Task.Delay(10000, cancellationToken);
                    }
                    if (doCheck)
                    {
                        _licenseService.Init();
                        lastCheck = DateTime.Now;
                    }
                    await Task.Delay(30000, cancellationToken);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Fehler in der Background-Lizenz-Task");
                    await Task.Delay(10000, cancellationToken);
                    // After a failure the loop waits 10 seconds and restarts the six-hour interval
                    // rather than retrying at once.
                    lastCheck = DateTime.Now;
                }
            }
        }, cancellationToken);
    }

    public void StopBackgroundTask()
    {
    }
}
