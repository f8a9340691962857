/*
 * Runs a background loop that asks the syslog service to check for errors about once a minute and
 * to remove outdated entries at most every two hours. StartBackgroundTask creates the cancellation
 * source that the loop polls, so it must run before StopBackgroundTask. The loop ends once
 * cancellation is seen at the top of an iteration.
 */
using SolmeRo.Common.Interfaces;
using SolmeRo.CommonBL.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeRo.Common.SysLog;

public class SysLogBackgroundService : ISysLogBackgroundService, IBackgroundService
{
    private readonly ISysLogService _sysLogService;
    CancellationTokenSource _cancellationTokenSource;
    bool _startImmediately = true;
    DateTime _lastCheck = DateTime.MinValue;
    DateTime _lastRemoveOutdated = DateTime.MinValue;
    readonly TimeSpan _checkInterval = TimeSpan.FromMinutes(1);

    public SysLogBackgroundService(ISysLogService sysLogService)
    {
        _sysLogService = sysLogService;
    }



    public void StartBackgroundTask()
    {
        _cancellationTokenSource = new CancellationTokenSource();
        StartTask();
    }

    public void StopBackgroundTask()
    {
        _cancellationTokenSource.Cancel();
    }

    void StartTask()
    {
        Task.Run(async () =>
        {

            while (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    // The loop wakes every second, but DoNotRun lets work through only after more
                    // than _checkInterval has passed since the last check.
                    if (await DoNotRun())
                    {
                        // Warte min 1 Sekunde
                        await Task.Delay(1000);
                        continue;
                    }

                    _sysLogService.CheckForErrors();

                    if (HandleRemoveOutdated())
                        _sysLogService.RemoveOutdated();

                    // Warte min 1 Sekunde
                    await Task.Delay(1000);
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, "Fehler im SysLogBackgroundService.");
                    await Task.Delay(5000);
                }

            }


        });



    }

    private bool HandleRemoveOutdated()
    {
        // _lastRemoveOutdated starts at DateTime.MinValue, so the first pass that gets here also
        // removes outdated entries; after that, a run needs more than two hours since the last
        // one.
        var run = DateTime.Now - _lastRemoveOutdated > TimeSpan.FromHours(2);
        if (run)
            _lastRemoveOutdated = DateTime.Now;
        return run;
    }

    async Task<bool> DoNotRun()
    {
        var doRun = DateTime.Now - _lastCheck > _checkInterval;
        // The first call always runs and first waits two seconds; cancelling during that wait
        // throws, and the loop's catch logs it and waits five seconds.
        if (_startImmediately)
        {
            _startImmediately = false;
            doRun = true;
            await Task.Delay(2000, _cancellationTokenSource.Token);

        }



        if (doRun)
            _lastCheck = DateTime.Now;
        return !doRun;
    }
}
