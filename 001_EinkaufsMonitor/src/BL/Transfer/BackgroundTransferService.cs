/*
 * Runs a polling loop on a thread-pool task that, about every 30 seconds, checks a database system
 * lock, an update flag and the license, then runs the download, e-mail, file-import and KWP/UGL
 * file-moving steps in that fixed order. The download, e-mail and KWP steps each keep their own
 * last-run timestamp and interval, while file import runs on every pass that gets through the
 * checks. Intervals, switches and directories come from the settings service and are re-read
 * whenever any setting changes. The enabled-GH flag is refreshed from the GH service's change
 * event. TaskActive is set around the steps and raises TaskActiveChanged for listeners.
 */
using EinkaufsMonitor.BL.Data.KWP.Settings;
using EinkaufsMonitor.BL.Interfaces;
using EinkaufsMonitor.BL.Transfer.EMail;
using SolmeRo.Common;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.License;
using SolmeRo.Common.Version;
using SolmeRo.Common.Data;
using SolmeRo.Common.Misc;
using SolmeRo.Common.SysLog;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static EinkaufsMonitor.BL.Data.KWP.Settings.KwpKeys;

namespace EinkaufsMonitor.BL.Transfer {

    public class BackgroundTransferService : IBackgroundTransferService, IBackgroundService {
        /// <summary>
        /// Initialized with an empty handler so the delegate is never null before a subscriber
        /// attaches; it is raised on every TaskActive assignment, including one that sets the value
        /// it already has.
        /// </summary>
        public event EventHandler TaskActiveChanged = new EventHandler((a, b) => { });

        #region Member

        private DownloadService     _downloadService;

        private IImportFileService _importFileService;
        private IEmailService      _emailService;

        private ISettingsService   _settingsService;
        private ILicenseService    _licenseService;
        private IGHService         _ghService;

        private IVersionService       _versionService;
        private ISystemLockingDbService _systemLockingDbService;
        /// <summary>
        /// Grant result of the previous lock check; null before the first check, so the first check
        /// always logs which instance runs the transfer, and later checks log only when the result
        /// flips.
        /// </summary>
        private bool?                 _lastLockGranted = null;

        /// <summary>
        /// Whether the GH service reports any enabled GHs; refreshed in the constructor and on each
        /// GHsChanged event, and read by HandleNextDownload to skip downloads when there are none.
        /// </summary>
        private bool _anyActiveGhs;

        private CancellationTokenSource _cancellationTokenSource ;

        /// <summary>
        /// Set to construction time, so the loop idles for the first 30 seconds before its first
        /// real pass.
        /// </summary>
        private DateTime _lastRun      = DateTime.Now;
        /// <summary>
        /// Stays DateTime.MinValue until HandleDownloadService back-dates it on the first pass;
        /// StartDownloadNow resets it to MinValue so the elapsed time exceeds any interval.
        /// </summary>
        private DateTime _lastDownload;
        private DateTime _lastPop3Check= DateTime.Now;
        private DateTime _lastFileImport = DateTime.Now;
        private DateTime _lastKwpUgl     = DateTime.Now;
        private DateTime _lastLieferantenCheck = DateTime.Now;

        private bool _isActive = false;

        private int _downloadIntervalFtp;
        /// <summary>
        /// True until the first loop pass gets past the throttle; the download and e-mail steps use
        /// it to schedule their first run, and the loop's finally clears it even when that pass was
        /// skipped on lock, update or license.
        /// </summary>
        private bool _firstRun = true;

        private bool   _downloadActive;
        private bool   _isKwpUglHandlingActive;
        private string _kwpUglDir;
        private string _mainDir;
        private bool   _isImportActive;
        private int    _downloadIntervalEmail;

        // Abfrage in diesem Zeit-Intervall
        private const int  LOOP_INTERVAL_SECONDS = 30;
        private const string TRANSFER = "TRANSFER";

        private ISysLogService _sysLogService;


        #endregion

        #region Ctor

        public BackgroundTransferService(DownloadService downloadService,IImportFileService importFileService,IEmailService emailService, ISettingsService settingsService ,ILicenseService licenseService,IGHService ghService,
            IVersionService versionService,ISystemLockingDbService systemLockingDbService,ISysLogService sysLogService) {

            this._downloadService   = downloadService;
            this._importFileService = importFileService;
            this._emailService      = emailService;

            this._settingsService   = settingsService;
            // Any setting change re-reads all transfer settings, not just the changed key.
            this._settingsService.SettingChanged += new EventHandler<SettingsChangedArgs>(SettingChanged);
            this._licenseService    = licenseService;
            this._ghService         = ghService;

            this._versionService         = versionService;
            this._systemLockingDbService = systemLockingDbService;

            this._sysLogService = sysLogService;

            this._ghService.GHsChanged += new EventHandler< EinkaufsMonitor.BL.Interfaces.GHsChangedArgs >(GHsChanged);
            SetAnyActiveGhs();
            // Runs last, so intervals and switches are set before StartBackgroundTask tests
            // _isImportActive.
            ReloadSettings();

        }


        #endregion

        #region Background-Task starten

        public void StartBackgroundTask() {

            // A fresh source per start, so a stopped service can be started again;
            // StopBackgroundTask cancels whichever source was created last.
            _cancellationTokenSource = new CancellationTokenSource();

            // The loop starts only if data transfer is enabled app-wide or file import is switched
            // on; otherwise no task runs, and a later setting change does not start one.
            if (AppCommon.DataTransferEnabled || this._isImportActive) {
                Log.Information("Hintergrund-Service gestartet.");
                StartTask(_cancellationTokenSource.Token);
            }
            else
                Log.Information("Hintergrund-Service nicht gestartet.");

            return;
        }

        public void StopBackgroundTask() {
            // Cancellation is checked only at the top of the loop, so a pass that is already
            // running finishes its steps before the task ends.
            _cancellationTokenSource.Cancel();
        }

        #endregion

        #region Modify Background-Behavior

        /// <summary>
        /// Only shortens the wait: the download still needs DownloadActive and an enabled GH, and
        /// before the first pass HandleDownloadService overwrites this value anyway.
        /// </summary>
        public void StartDownloadNow() {
            // Datum so setzen, dass Download-Wartezeit abgelaufen erscheint
            _lastDownload = DateTime.MinValue;
        }

        #endregion

        #region Properties

        public bool TaskActive {
            get {
                return this._isActive;
            }
            // The e-mail, import and KWP handlers set false in finally blocks that also run on
            // early return, so listeners are notified on every pass even when no work was done.
            set {
                this._isActive = value;
                TaskActiveChanged?.Invoke(this, EventArgs.Empty);
            }

        }

        #endregion

        #region SettingChanged

        void SettingChanged(object sender, SettingsChangedArgs e) {
            this.ReloadSettings();
        }

        /// <summary>
        /// Each numeric or boolean setting is parsed in its own try, so a bad value replaces only
        /// that one. An empty or non-numeric interval falls back to 30 (Convert.ToInt32 of ""
        /// throws), and an unparsable DownloadActive falls back to false.
        /// </summary>
        private void ReloadSettings() {

            try {
                _downloadIntervalFtp = Convert.ToInt32(_settingsService.GetValue(Setting.TransferKeys.DownloadIntervalInMinutes,""));
            }
            catch(Exception ) {
                _downloadIntervalFtp = LOOP_INTERVAL_SECONDS;
            }

            try {
                _downloadIntervalEmail = Convert.ToInt32(_settingsService.GetValue(Setting.TransferKeys.EmailDownloadIntervalInMinutes,""));
            }
            catch(Exception ) {
                _downloadIntervalEmail = LOOP_INTERVAL_SECONDS;
            }

            try {
                _downloadActive        = Convert.ToBoolean(_settingsService.GetValue(Setting.TransferKeys.DownloadActive,""));
            }
            catch(Exception ) {
                _downloadActive = false;
            }

            // These four share one try: if a read throws, fields assigned before it keep their new
            // values, the rest keep their previous ones, and the error is only logged.
            try {

                _isKwpUglHandlingActive = _settingsService.GetBoolValue(KwpKeys.KwpHandleUglOut);
                _kwpUglDir              = _settingsService.GetValue(KwpKeys.KwpUglOutDir,"");
                _mainDir                = _settingsService.GetValue(EmKeys.DatenVerzeichnis,"");
                _isImportActive         = _settingsService.GetBoolValue(EmKeys.FileImport);
            }
            catch (Exception eax) {
                Log.Error(eax,"Fehler beim Abruf der Settings.");
            }
        }

        #endregion

        #region GHsChanged

        private void GHsChanged(object sender, EinkaufsMonitor.BL.Interfaces.GHsChangedArgs e) {
            this.SetAnyActiveGhs();
        }

        #endregion

        #region Helper

        private void SetAnyActiveGhs() {
            this._anyActiveGhs = _ghService.EnabledGHs.Count > 0;
        }


        /// <summary>
        /// Formats seconds as plain seconds below a minute, mm:ss below an hour, and otherwise
        /// hh:mm:ss with total hours; for example 45.4 gives "45", 125 gives "02:05" and 3725 gives
        /// "01:02:05".
        /// </summary>
        private string GetDurationString(double durationInSeconds) {
            if (durationInSeconds <= 0)
                return "0";

            // Rounds to whole seconds first, so 59.6 becomes 60, fails the under-a-minute test and
            // yields "01:00".
            var timeSpan = TimeSpan.FromSeconds(Convert.ToInt32(durationInSeconds));

            if (timeSpan.TotalSeconds < 60)
                return $"{timeSpan.TotalSeconds:0}";

            if (durationInSeconds < 3600)
                return $"{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";


            return $"{Math.Floor(timeSpan.TotalHours):00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
        }


        #endregion

        #region Background-Task starten

        /// <summary>
        /// The task is neither stored nor awaited, so every exception has to be caught inside the
        /// loop. Each pass is throttled, then gated by lock, update and license, then runs the four
        /// steps.
        /// </summary>
        private void StartTask(CancellationToken cancellationToken) {
            Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested) {

                    try {
                        
                        // Returns true after a 500 ms sleep while less than 30 seconds have passed
                        // since the last pass, so the loop polls twice a second but does work at
                        // most every 30 seconds.
                        if (await NextIntervallNotReached ())
                            continue;

                    }
                    catch(Exception eax) {
                        // Any other error here is logged and falls through into the work block
                        // instead of skipping the pass.
                        if (eax is TaskCanceledException)
                            continue;

                        Log.Error(eax, "Fehler in BackgroudServiceTask.");
                    }

                    try {


                        // Prüfen, ob Transfer-Service bereits auf einem anderen Rechner aktiv ist.
                        if (this.BackgroundTaskAlreadyRunning())
                            continue;

                        // During an update the pass is skipped after a 100 ms delay; because
                        // _lastRun was already stamped, the next attempt waits another 30 seconds.
                        if (await UpdateIsActive ())
                            continue;

                        if (this.LicenseIsNotValid())
                            continue;

                        // HandleDownloadService does not catch its own exceptions, so they reach
                        // the catch below and skip the e-mail, import and KWP steps for this pass;
                        // the other three steps catch their own errors.
                        this.HandleDownloadService();
                        await this.HandleEMailTransfer();
                        this.HandleFileImportService();
                        this.HandleKWP_UGLfiles();
                        continue;
                    }
                    catch(Exception eax) {
                        if (eax is TaskCanceledException)
                            continue;
                        Log.Error(eax,"Fehler in BackgroudServiceTask.");
                        continue;
                    }
                    finally {
                        this._firstRun = false;
                    }
                }
            });
        }

        /// <summary>
        /// Runs the supplier assignment at most every five hours (5 * 60 minutes), stamping the
        /// time before the call, so a failing assignment is also retried only after five hours.
        /// </summary>
        private void HandleRechnungenWithoutLieferant() {
            try {
                if ((DateTime.Now - _lastLieferantenCheck).TotalMinutes < 5 * 60)
                    return;

                this._lastLieferantenCheck = DateTime.Now;
                this._importFileService.AssignRechnungWithoutLieferant();
            }
            catch(Exception eax) {
                _sysLogService.Error(TRANSFER,"Fehler beim Zuweisen von Lieferanten zu Rechnungen.",SolmeRo.Common.ExHelper.GetExtendedMessage("", eax));
            }
        }

        private void HandleKWP_UGLfiles() {
            try {
                if (!_isKwpUglHandlingActive)
                    return;

                var timeSpan = DateTime.Now - _lastKwpUgl;
                if (timeSpan.TotalMinutes < 30)
                    return;

                // Stamped before the directory checks, so an unset or missing directory is
                // rechecked only every 30 minutes.
                _lastKwpUgl = DateTime.Now;

                if (String.IsNullOrEmpty(this._kwpUglDir))
                    return;

                if (!Directory.Exists(this._kwpUglDir))
                    return;

                var destinationDir = Path.Combine(this._mainDir,"Belegeingang");
                // Only top-level files of the KWP directory are taken, and each is moved into the
                // Belegeingang folder under the data directory, keeping its file name.
                var files          = Directory.GetFiles(this._kwpUglDir,"*",SearchOption.TopDirectoryOnly).ToList();

                TaskActive = true;

                foreach(var fullFileName in files) {
                    // A try per file, so a failed move is logged and the remaining files are still
                    // moved.
                    try {
                        var fileName        = Path.GetFileName(fullFileName);
                        var destinationFile = Path.Combine(destinationDir,fileName);

                        FileEx.Move(fullFileName, destinationFile, true);

                        _sysLogService.Info(TRANSFER,$"Datei {fileName} von KWP in den Belegeingang verschoben.", "");
                    }
                    catch(Exception eax) {
                        _sysLogService.Error(TRANSFER, "Fehler beim Verschieben der Datei " + Path.GetFileName(fullFileName), SolmeRo.Common.ExHelper.GetExtendedMessage("", eax));
                    }

                }
            }
            catch (Exception eax) {
                _sysLogService.Error(TRANSFER,"Fehler beim KWP-UGL-Datei verarbeiten.",SolmeRo.Common.ExHelper.GetExtendedMessage("", eax));
            }
            finally {
                TaskActive = false;
            }
        }

        private void HandleFileImportService() {

            try {
                if (!this._isImportActive)
                    return;

                TaskActive = true;

                // Has no interval of its own and runs on every pass that gets past the lock,
                // update and license checks.
                _importFileService.ImportFiles();
            }
            catch(Exception eax) {
                _sysLogService.Error(TRANSFER,"Fehler beim Datei(en) einlesen vom BelegEingang.",SolmeRo.Common.ExHelper.GetExtendedMessage("", eax));
            }
            finally {
                TaskActive = false;
            }

        }

        private async Task HandleEMailTransfer() {

            try {

                // Back-dates the last check so that the first fetch falls due 10 seconds later, in
                // practice on the next 30-second pass. With a 15-minute interval this pass sees
                // 14:50 elapsed and returns; the next pass sees 15:20 and fetches.
                if (_firstRun) {
                    _lastPop3Check = DateTime.Now.AddMinutes(-1 * _downloadIntervalEmail).AddSeconds(10);
                }

                var timeSpan = DateTime.Now - _lastPop3Check;
                if (timeSpan.TotalMinutes < _downloadIntervalEmail)
                    return;

                TaskActive = true;

                await _emailService.HandleEMail();
                _lastPop3Check = DateTime.Now;
            }
            catch(Exception eax) {
                _sysLogService.Error(TRANSFER, "Fehler beim E-Mail Abruf.", SolmeRo.Common.ExHelper.GetExtendedMessage("", eax));

                // On failure the time is still stamped, so the next attempt waits the full e-mail
                // interval instead of retrying on every pass.
                _lastPop3Check = DateTime.Now;
            }
            finally {
                TaskActive = false;
            }

        }

        private bool LicenseIsNotValid() {
            return !this._licenseService.IsLicenseValid;
        }

        private async Task<bool> UpdateIsActive() {

            if (this._versionService.IsUpdateActive) {
                await Task.Delay(100);
                return true;
            }

            return false;
        }

        private void HandleDownloadService() {

            // Same back-dating as the e-mail step: with a 60-minute interval the first pass sees
            // 59:50 elapsed and waits, so the first download starts one loop pass later.
            if (_firstRun) {
                _lastDownload = DateTime.Now.AddMinutes(-1 * _downloadIntervalFtp).AddSeconds(10);
            }

            if (HandleNextDownload(_downloadIntervalFtp)) {
                try {
                    TaskActive = true;
                    _downloadService.HandleDownload();
                }
                finally {
                    // Stamped even when HandleDownload throws, so a failing download also waits a
                    // full interval before the next try.
                    _lastDownload = DateTime.Now;
                    TaskActive = false;
                }
            }
        }

        #region BackgroundTaskAlreadyRunning

        /// <summary>
        /// Returns true, meaning skip this pass, when this instance is not granted the
        /// TRANSFER_SERVICE lock or when the check throws; only a granted lock lets the steps run.
        /// </summary>
        private bool BackgroundTaskAlreadyRunning() {
            try {
                bool lockGranted = this._systemLockingDbService.SystemLockGranted("TRANSFER_SERVICE", TimeSpan.FromMinutes(5));
                string instanceId = this._systemLockingDbService.InstanceId.ToString();

                if (lockGranted != _lastLockGranted) {
                    if (lockGranted){
                        Log.Information("Der Transfer-Dienst wird auf dieser Instanz gestartet, nachfolgende Log-Meldung ignorieren.");
                        // The message shows only the first six and last six characters of the
                        // instance id, because the second Substring length reduces to 6; an id
                        // shorter than six characters throws, and the catch turns that into a
                        // skipped pass.
                        _sysLogService.Info(TRANSFER,$"Der Transfer-Dienst wird auf der Instanz {instanceId.Substring(0,6)}...{instanceId.Substring(instanceId.Length-6,instanceId.Length-(instanceId.Length-6))} gestartet.", "");
                    }
                    else {
                        Log.Information("Der Transfer-Dienst läuft bereits auf einer anderen Instanz.");
                    }
                }

                _lastLockGranted = lockGranted;

                return !lockGranted;
            }
            catch (Exception eax) {
                Log.Error(eax,"Fehler beim Prüfen ob der Hintergrunddienst schon irgendwo aktiv ist!");
            }

            // Reached only when the check throws: the pass is skipped and _lastLockGranted keeps
            // its previous value.
            return true;

        }

        #endregion

        private async Task<bool> NextIntervallNotReached() {

            // _lastRun is stamped at the start of a pass, so the 30 seconds run from one pass
            // start to the next, not from the end of a pass.
            if ((DateTime.Now - _lastRun).TotalSeconds < LOOP_INTERVAL_SECONDS ) {
                await Task.Delay(500);
                return true;
            }

            _lastRun = DateTime.Now;
            return false;
        }

        #endregion

        #region HandleNextDownload

        /// <summary>
        /// The download is due only when downloads are switched on, at least one GH is enabled and
        /// strictly more than downloadInterval minutes have elapsed; for a 60-minute interval,
        /// 60:30 elapsed is due and exactly 60:00 is not.
        /// </summary>
        private bool HandleNextDownload(int downloadInterval) {
            bool startNext = false;

            var gone = DateTime.Now - _lastDownload;
            var timeRemaining    = Math.Max(0D, (double) downloadInterval * 60.0 - gone.TotalSeconds);

            if (DownloadActive() == false)
                return false;

            if (!_anyActiveGhs)
                return false;

            if ( gone.TotalMinutes > downloadInterval )
                startNext = true;

            return startNext;

        }

        #endregion

        #region DownloadActive

        private bool DownloadActive() {
            return _downloadActive;
        }

        #endregion


    }
}
