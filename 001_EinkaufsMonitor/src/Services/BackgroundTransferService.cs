/*
 * Runs a polling loop on a background task that wakes every 30 seconds and, once it holds a
 * cross-instance database lock, no update is running and the license is valid, runs download,
 * e-mail fetch, file import, supplier assignment, KWP UGL file moving and daily mail notification
 * in that order. Settings and whether any GH is enabled are cached in fields and refreshed by the
 * settings and GH change events subscribed in the constructor. Most steps keep their own last-run
 * timestamp and skip themselves until their interval has passed. TaskActive is set around the work
 * of most steps and raises TaskActiveChanged on every set.
 */
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Transfer;
using EinkaufsMonitorBL.Transfer.EMail;
using SolmeRo.Common.Interfaces;
using SolmeRo.CommonBL.Helper;
using EinkaufsMonitor.BL.Transfer;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Services.License;
using SolmeRo.CommonBL.Services.Version;
using Serilog;

namespace EinkaufsMonitor.Services
{
    public class BackgroundTransferService : IBackgroundTransferService, IBackgroundService
    {
        #region private

        private readonly DownloadService _downloadService;
        private readonly IGHService _ghService;
        private readonly ILicenseService _licenseService;
        private readonly ISettingsService _settingsService;
        private readonly IVersionService _versionService;
        private readonly ISystemLockingDbService _systemLockingDbService;
        private readonly ISysLogService _sysLogService;
        private readonly IImportFileService _importFileService;
        private readonly IEmailService _emailService;
        private readonly IDailyMailNotificationService _dailyMailNotificationService;

        /// <summary>
        /// Null means no lock check has happened yet, so the first result from
        /// BackgroundTaskAlreadyRunning is always logged.
        /// </summary>
        private bool? _lastLockGranted = null;

        private bool _anyActiveGhs = false;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Starts at the current time, so the first loop pass waits a full 30 seconds before any
        /// step runs.
        /// </summary>
        private DateTime _lastRun = DateTime.Now;
        private DateTime _lastPop3Check = DateTime.Now;
        private DateTime _lastFileImport = DateTime.Now;
        /// <summary>
        /// Initialized to now, so the first KWP UGL move happens only after 30 minutes.
        /// </summary>
        private DateTime _lastKwpUgl = DateTime.Now;
        /// <summary>
        /// Initialized to now, so the first supplier assignment happens only after 300 minutes.
        /// </summary>
        private DateTime _lastLieferantenCheck = DateTime.Now;
        /// <summary>
        /// Left at DateTime.MinValue until the first pass sets it; StartDownloadNow resets it to
        /// MinValue.
        /// </summary>
        private DateTime _lastDownload;
        private DateTime _lastInfoMailSent = DateTime.MinValue;
        /// <summary>
        /// Cleared in the finally block after the first pass through the guarded steps, even when
        /// the lock, update or license guard skipped them.
        /// </summary>
        private bool _firstRun = true;
        private bool _isActive;
        /// <summary>
        /// Minutes between downloads; falls back to 30 when the setting can't be converted.
        /// </summary>
        private int _downloadIntervalFtp;
        private bool _downloadActive;
        private bool _isKwpUglHandlingActive;
        private string _kwpUglDir;
        private string _mainDir;
        private bool _isImportActive;
        private int _downloadIntervalEmail;
        /// <summary>
        /// Seconds between loop passes, also used as the fallback minute count for both download
        /// intervals.
        /// </summary>
        private const int LOOP_INTERVAL_SECONDS = 30;
        /// <summary>
        /// Category passed to every _sysLogService entry from this class.
        /// </summary>
        private const string TRANSFER = "TRANSFER";

        #endregion private

        public BackgroundTransferService(
            DownloadService downloadService,
            IImportFileService importFileService,
            IEmailService emailService,
            ISettingsService settingsService,
            ILicenseService licenseService,
            IGHService ghService,
            IVersionService versionService,
            ISystemLockingDbService systemLockingDbService,
            ISysLogService sysLogService,
            IDailyMailNotificationService dailyMailNotificationService
            )
        {
            _downloadService = downloadService;
            _importFileService = importFileService;
            _emailService = emailService;
            _settingsService = settingsService;
            // Subscribed before the fields below are set; ReloadSettings at the end then fills the
            // cached settings once.
            _settingsService.SettingChanged += SettingChanged;
            _licenseService = licenseService;
            _ghService = ghService;
            _versionService = versionService;
            _systemLockingDbService = systemLockingDbService;
            _sysLogService = sysLogService;
            _dailyMailNotificationService = dailyMailNotificationService;
            _ghService.GHsChanged += GHsChanged;
            // Caches the enabled-GH state once here; afterwards only GHsChanged refreshes it.
            SetAnyActiveGhs();
            ReloadSettings();
        }

        #region public
        /// <summary>
        /// The empty default handler means TaskActiveChanged is never null when invoked.
        /// </summary>
        public event EventHandler TaskActiveChanged = (a, b) => { };

        /// <summary>
        /// Creates a fresh token source on each call; the loop is started only when global data
        /// transfer or file import is enabled, otherwise nothing runs.
        /// </summary>
        public void StartBackgroundTask()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            if (SolmeRo.Common.AppCommon.DataTransferEnabled || _isImportActive)
            {
                Log.Information("Hintergrund-Service gestartet.");
                StartTask(_cancellationTokenSource.Token);
            }
            else
            {
                Log.Information("Hintergrund-Service nicht gestartet.");
            }
        }
        public void StopBackgroundTask()
        {
            // Relies on StartBackgroundTask having run, since the token source is created only
            // there; cancellation is seen at the top of the loop, so a running pass finishes
            // first.
            _cancellationTokenSource.Cancel();
        }

        public void StartDownloadNow()
        {
            // MinValue makes the elapsed time huge, so the next pass downloads unless downloads
            // are off or no GH is enabled.
            _lastDownload = DateTime.MinValue;
        }

        public bool TaskActive { get => _isActive; set { _isActive = value; TaskActiveChanged?.Invoke(this, EventArgs.Empty); } }

        #endregion public

        #region private methods

        private void SettingChanged(object sender, SolmeRo.CommonBL.Services.SettingsChangedArgs e)
        {
            ReloadSettings();
        }

        private void ReloadSettings()
        {
            // Each value sits in its own try so a bad entry only resets that one value; an empty
            // or non-numeric string throws and the 30 fallback is used.
            try
            { _downloadIntervalFtp = Convert.ToInt32(_settingsService.GetValue(EinkaufsMonitorBL.Setting.TransferKeys.DownloadIntervalInMinutes, "")); }
            catch (Exception) { _downloadIntervalFtp = LOOP_INTERVAL_SECONDS; }
            try
            { _downloadIntervalEmail = Convert.ToInt32(_settingsService.GetValue(EinkaufsMonitorBL.Setting.TransferKeys.EmailDownloadIntervalInMinutes, "")); }
            catch (Exception) { _downloadIntervalEmail = LOOP_INTERVAL_SECONDS; }
            try
            { _downloadActive = Convert.ToBoolean(_settingsService.GetValue(EinkaufsMonitorBL.Setting.TransferKeys.DownloadActive, "")); }
            catch (Exception) { _downloadActive = false; }
            // These four are read in one try, so an exception leaves the remaining ones at their
            // previous values.
            try
            {
                _isKwpUglHandlingActive = _settingsService.GetBoolValue(KwpKeys.KwpHandleUglOut);
                _kwpUglDir = _settingsService.GetValue(KwpKeys.KwpUglOutDir, "");
                _mainDir = _settingsService.GetValue(EmKeys.DatenVerzeichnis, "");
                _isImportActive = _settingsService.GetBoolValue(EmKeys.FileImport);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Abruf der Settings.");
            }
        }
        private void GHsChanged(object sender, EinkaufsMonitorBL.Services.GHsChangedArgs e)
        {
            SetAnyActiveGhs();
        }

        private void SetAnyActiveGhs()
        {
            // True only when at least one GH is enabled; HandleNextDownload refuses to download
            // otherwise.
            _anyActiveGhs = _ghService.EnabledGHs.Count > 0;
        }

        /// <summary>
        /// Rounds to whole seconds first; 45 gives "45", 125 gives "02:05", 3725 gives "01:02:05".
        /// The first test uses the rounded value, so 59.6 becomes 60 and yields "01:00".
        /// </summary>
        private string GetDurationString(double durationInSeconds)
        {
            if (durationInSeconds <= 0)
                return "0";
            TimeSpan durationTime = TimeSpan.FromSeconds(Convert.ToInt32(durationInSeconds));
            if (durationTime.TotalSeconds < 60)
                return $"{durationTime.TotalSeconds:0}";
            else if (durationInSeconds < 3600)
                return $"{durationTime.Minutes:00}:{durationTime.Seconds:00}";
            else
                return $"{Math.Floor(durationTime.TotalHours):00}:{durationTime.Minutes:00}:{durationTime.Seconds:00}";
        }

        private void StartTask(CancellationToken cancellationToken)
        {
            // Fire-and-forget loop: the returned task isn't kept, and exceptions are caught inside
            // each pass so the loop keeps running.
            Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    #region nächstes Laufintervall abwarten

                    try
                    {
                        // Continue skips the guarded block; the 500 ms delay inside the check
                        // keeps the loop from spinning while waiting.
                        if (await NextIntervallNotReached()) continue;
                    }
                    catch (Exception ex)
                    {
                        if (ex is not TaskCanceledException)
                            Log.Error(ex, "Fehler in BackgroudServiceTask.");
                    }

                    #endregion nächstes Laufintervall abwarten

                    #region Service aktiv

                    try
                    {
                        // Guards run in this order so that only the instance holding the lock
                        // checks updates and license; any continue returns to the 30-second wait
                        // because _lastRun has already been set.
                        if (BackgroundTaskAlreadyRunning())
                            continue;
                        if (await UpdateIsActive())
                            continue;
                        if (LicenseIsNotValid())
                            continue;

                        // Steps run one after another; HandleDownloadService has no catch of its
                        // own, so a download exception skips the remaining steps of this pass and
                        // lands in the catch below.
                        HandleDownloadService();
                        await HandleEMailTransfer();
                        HandleFileImportService();
                        HandleRechnungenWithoutLieferant();
                        HandleKWP_UGLfiles();
                        await HandleDailyMailNotificationService();
                    }
                    catch (Exception ex)
                    {
                        if (ex is not TaskCanceledException)
                            Log.Error(ex, "Fehler in BackgroudServiceTask.");
                    }
                    finally
                    {
                        _firstRun = false;
                    }

                    #endregion Service aktiv
                }
            });
        }

        private void HandleRechnungenWithoutLieferant()
        {
            try
            {
                // 300 minutes is five hours; the timestamp is set before the call, so a failed
                // assignment also waits the full five hours.
                if ((DateTime.Now - _lastLieferantenCheck).TotalMinutes < 300)
                    return;
                _lastLieferantenCheck = DateTime.Now;
                _importFileService.AssignRechnungWithoutLieferant();
            }
            catch (Exception ex)
            {
                _sysLogService.Error(TRANSFER,
                    "Fehler beim Zuweisen von Lieferanten zu Rechnungen.",
                    ExHelper.GetExtendedMessage(string.Empty, ex));
            }
        }
        private void HandleKWP_UGLfiles()
        {
            try
            {
                if (!_isKwpUglHandlingActive)
                    return;

                var timeSpan = DateTime.Now - _lastKwpUgl;
                if (timeSpan.TotalMinutes < 30)
                    return;
                // Set before the directory checks, so an empty or missing source directory is
                // looked at again only after 30 minutes.
                _lastKwpUgl = DateTime.Now;

                if (string.IsNullOrEmpty(_kwpUglDir))
                    return;
                if (!Directory.Exists(_kwpUglDir))
                    return;

                // Target is the Belegeingang subfolder of the data directory; if _mainDir is empty
                // this becomes a relative path.
                var datDir = Path.Combine(_mainDir, "Belegeingang");

                var fileList = Directory.GetFiles(_kwpUglDir, "*", SearchOption.TopDirectoryOnly).ToList();
                TaskActive = true;

                foreach (var file in fileList)
                {
                    try
                    {
                        var fileName = Path.GetFileName(file);
                        var datFile = Path.Combine(datDir, fileName);

                        // Moves each top-level file with overwrite enabled; a failing file is
                        // logged and the loop continues with the next.
                        FileEx.Move(file, datFile, true);
                        _sysLogService.Info(TRANSFER,
                            $"Datei {fileName} von KWP in den Belegeingang verschoben.", "");
                    }
                    catch (Exception ex)
                    {
                        _sysLogService.Error(TRANSFER,
                            "Fehler beim Verschieben der Datei " + Path.GetFileName(file),
                           ExHelper.GetExtendedMessage(string.Empty, ex));
                    }
                }
            }
            catch (Exception ex)
            {
                _sysLogService.Error(TRANSFER,
                      "Fehler beim KWP-UGL-Datei verarbeiten.",
                      ExHelper.GetExtendedMessage(string.Empty, ex));
            }
            finally
            {
                // Also runs on the early returns, so TaskActiveChanged fires every pass even when
                // nothing was moved.
                TaskActive = false;
            }
        }
        private void HandleFileImportService()
        {
            try
            {
                // No interval of its own: when enabled, ImportFiles is called on every 30-second
                // pass.
                if (!_isImportActive)
                    return;
                TaskActive = true;
                _importFileService.ImportFiles();
            }
            catch (Exception ex)
            {
                _sysLogService.Error(TRANSFER,
                      "Fehler beim Datei(en) einlesen vom BelegEingang.",
                      ExHelper.GetExtendedMessage(string.Empty, ex));
            }
            finally
            {
                TaskActive = false;
            }
        }
        private async Task HandleEMailTransfer()
        {
            try
            {
                if (_firstRun)
                {
                    // Backdates the last check to interval minus 10 seconds; with 5 minutes the
                    // elapsed time is 4:50, so this pass skips, and the next pass 30 seconds later
                    // sees 5:20 and fetches.
                    _lastPop3Check = DateTime.Now.AddMinutes(-_downloadIntervalEmail).AddSeconds(10);
                }

                var timeSpan = (DateTime.Now - _lastPop3Check);
                if (timeSpan.TotalMinutes < _downloadIntervalEmail)
                    return;

                TaskActive = true;
                await _emailService.HandleEMail();
                // Updated after success and, below, after failure, so a failing fetch is retried
                // only after a full interval.
                _lastPop3Check = DateTime.Now;
            }
            catch (Exception ex)
            {
                _sysLogService.Error(TRANSFER,
                    "Fehler beim E-Mail Abruf.",
                    ExHelper.GetExtendedMessage(string.Empty, ex));
                _lastPop3Check = DateTime.Now;
            }
            finally
            {
                TaskActive = false;
            }
        }

        private async Task HandleDailyMailNotificationService()
        {
            try
            {
                // The notification service decides the timing itself; no timestamp is kept here.
                if (!_dailyMailNotificationService.ShouldSendNotifications())
                    return;

                TaskActive = true;
                await _dailyMailNotificationService.SendDailyNotificationsAsync();
            }
            catch (Exception ex)
            {
                _sysLogService.Error(TRANSFER,
                    "Fehler beim Daily Mail Notification Service.",
                    ExHelper.GetExtendedMessage(string.Empty, ex));
            }
            finally
            {
                TaskActive = false;
            }
        }

        private bool LicenseIsNotValid()
        {
            if (!_licenseService.IsLicenseValid)
                return true;
            return false;
        }

        /// <summary>
        /// Wartet bis eine möglicherweise laufende Update-Action abgeschlossen
        /// ist oder kehrt direkt zurück wenn noch keine Update-Action aktiv ist.
        /// </summary>
        private async Task<bool> UpdateIsActive()
        {
            if (_versionService.IsUpdateActive)
            {
                // After returning true the loop goes back to the 30-second interval wait, so the
                // next pass starts about 30 seconds later.
                await Task.Delay(100); // eine Zehntelsekunde warten bis der next run kommt
                return true;
            }
            return false;
        }

        private void HandleDownloadService()
        {
            if (_firstRun)
                _lastDownload = DateTime.Now.AddMinutes(-_downloadIntervalFtp).AddSeconds(10);
            if (HandleNextDownload(_downloadIntervalFtp))
            {
                try
                {
                    TaskActive = true;
                    _downloadService.HandleDownload();
                }
                finally
                {
                    // Set in finally, so a failed download also waits a full interval; the
                    // exception still reaches the loop's catch.
                    _lastDownload = DateTime.Now;
                    TaskActive = false;
                }
            }
        }

        private bool BackgroundTaskAlreadyRunning()
        {
            try
            {
                // The five-minute span is passed along with the lock name; a granted lock lets
                // this instance run the transfer steps.
                var lockGranted = _systemLockingDbService.SystemLockGranted("TRANSFER_SERVICE", TimeSpan.FromMinutes(5));
                var instanceId = _systemLockingDbService.InstanceId.ToString();

                //only log if status has changed
                if (lockGranted != _lastLockGranted)
                {
                    if (lockGranted)
                    {
                        Log.Information("Der Transfer-Dienst wird auf dieser Instanz gestartet, nachfolgende Log-Meldung ignorieren.");
                        // Shows only the first and last six characters of the instance id.
                        _sysLogService.Info(TRANSFER, $"Der Transfer-Dienst wird auf der Instanz {instanceId[..6]}...{instanceId[^6..]} gestartet.", "");
                    }
                    else
                    {
                        Log.Information("Der Transfer-Dienst läuft bereits auf einer anderen Instanz.");
                    }
                }

                _lastLockGranted = lockGranted;
                // Inverted because true means another instance is running and the pass must be
                // skipped.
                return !lockGranted;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Prüfen ob der Hintergrunddienst schon irgendwo aktiv ist!");
            }
            // Reached only after an exception, so a failed lock check skips the pass;
            // _lastLockGranted stays unchanged.
            return true;
        }

        private async Task<bool> NextIntervallNotReached()
        {
            if ((DateTime.Now - _lastRun).TotalSeconds < LOOP_INTERVAL_SECONDS)
            {
                await Task.Delay(500);
                return true;
            }

            // Set only when the interval has passed, so the 30 seconds count from the start of the
            // last executed pass.
            _lastRun = DateTime.Now;
            return false;
        }

        private bool HandleNextDownload(int downloadInterval)
        {
            /////////////////////////////////////////////
            // Next Run
            bool res = false;
            var timeSpan = DateTime.Now - _lastDownload;
            Math.Max(0, downloadInterval * 60 - timeSpan.TotalSeconds); // für Debug the next Run in Sekunden
            // Downloads also need the setting enabled and at least one enabled GH before the time
            // is even compared.
            if (!DownloadActive())
            {
                return false;
            }
            if (!_anyActiveGhs)
            {
                return false;
            }
            // Strictly greater: with an interval of 0 any positive elapsed time passes, so a
            // download happens every pass.
            if (timeSpan.TotalMinutes > downloadInterval)
            {
                res = true;
            }
            return res;
        }

        private bool DownloadActive()
        {
            return _downloadActive;
        }

        #endregion private methods
    }
}
