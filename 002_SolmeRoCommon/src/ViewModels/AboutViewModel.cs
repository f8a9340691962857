/*
 * Backs an About screen that shows application, license, version and database details and lets the
 * user import a license, order one by mail, run an update, and view or mail log files. The
 * constructor reads the license, version, user and instance data into observable properties and
 * subscribes to service events, so later changes reach the view through the handlers. System log
 * rows are fetched once per reload into _fullSysLog, and SetFilteredSysLog builds the visible
 * SysLogList from that cache whenever the type or level filter changes. Mailing goes over SMTP
 * with MailKit. The log mail first writes two zip files into a per-day temp folder and attaches
 * them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.License;
using SolmeRo.Common.SysLog;
using SolmeRo.Common.Version;
using SolmeRo.Common.Version.Info;
using SolmeRo.Common.Views;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static SolmeRo.Common.Version.VersionService;

namespace SolmeRo.Common.ViewModels
{
    [ObservableObject]
    public partial class AboutViewModel : ViewModelBase
    {
        #region Membervariables

        /// <summary>
        /// License Service
        /// </summary>
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Version Service
        /// </summary>
        private readonly IVersionService _versionService;
        /// <summary>
        /// User Service
        /// </summary>
        private readonly IUserService _userService;
        /// <summary>
        /// System Log Service
        /// </summary>
        private readonly ISysLogService _sysLogService;
        /// <summary>
        /// SYstem Lock Service
        /// </summary>
        private readonly ISystemLockingDbService _systemLockingDbService;
        /// <summary>
        /// Settings Service
        /// </summary>
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Data Service
        /// </summary>
        private readonly IDataStorage _dataStorage;

        /// <summary>
        /// Application Name
        /// </summary>
        [ObservableProperty]
        private string appName;
        /// <summary>
        /// Copyright String
        /// </summary>
        [ObservableProperty]
        private string copyright;
        /// <summary>
        /// License Expiration Date
        /// </summary>
        [ObservableProperty]
        private string expiration;

        /// <summary>
        /// Flag if a task is active
        /// </summary>
        [ObservableProperty]
        private bool isTaskActive;
        /// <summary>
        /// flag if an update is active
        /// </summary>
        [ObservableProperty]
        private bool isUpdateActive;
        /// <summary>
        /// flag if an update is available
        /// </summary>
        [ObservableProperty]
        private bool isUpdateAvailable;
        /// <summary>
        /// Downloaded bytes
        /// </summary>
        [ObservableProperty]
        private string bytesread;
        /// <summary>
        /// downloaded File length
        /// </summary>
        [ObservableProperty]
        private string totalsize;

        /// <summary>
        /// Flag to set if local log is shown
        /// </summary>
        [ObservableProperty]
        private bool isShowLogActive;
        /// <summary>
        /// flag to set if system log is shown
        /// </summary>
        [ObservableProperty]
        private bool isShowLogInActive;
        /// <summary>
        /// Local log content
        /// </summary>
        [ObservableProperty]
        private string logFileContent;
        /// <summary>
        /// local log filename
        /// </summary>
        [ObservableProperty]
        private string logFileName;

        /// <summary>
        /// License company
        /// </summary>
        [ObservableProperty]
        private string licenseCompany;
        /// <summary>
        /// license email
        /// </summary>
        [ObservableProperty]
        private string licenseEMail;
        /// <summary>
        /// License name
        /// </summary>
        [ObservableProperty]
        private string licenseName;
        /// <summary>
        /// license features
        /// </summary>
        [ObservableProperty]
        private string features;
        /// <summary>
        /// license count
        /// </summary>
        [ObservableProperty]
        private int count;
        /// <summary>
        /// license status
        /// </summary>
        [ObservableProperty]
        private string licenseStatus;

        /// <summary>
        /// Flag if update not possible
        /// </summary>
        [ObservableProperty]
        private bool showUpdateNotPossible;
        /// <summary>
        /// Flag if user is admin
        /// </summary>
        [ObservableProperty]
        private bool isAdmin;
        /// <summary>
        /// Version string
        /// </summary>
        [ObservableProperty]
        private string versionInfo;
        /// <summary>
        /// Instance id string
        /// </summary>
        [ObservableProperty]
        private string shortInstanceId;

        /// <summary>
        /// System log list
        /// </summary>
        [ObservableProperty]
        private List<SystemLog> sysLogList;

        /// <summary>
        /// current system log
        /// </summary>
        [ObservableProperty]
        private SystemLog currentSysLog;

        /// <summary>
        /// Flag if admin tools can be shown
        /// </summary>
        [ObservableProperty]
        private bool canShowOrderDialog = false;

        /// <summary>
        /// show admin tools action
        /// </summary>
        public Func<Task>? AdminToolsAsync { get; set; }
        /// <summary>
        /// Show Order Dialog Func
        /// </summary>
        public Func<Task<OrderDialogResult>>? ShowOrderDialog
        {
            // Returns the backing delegate; DoShowOrderDialog invokes it without checking it
            // first.
            get => _showOrderDialog;
            set
            {
                // Stores the delegate before the flag is updated, so anything reacting to the
                // CanShowOrderDialog change already sees the new delegate.
                _showOrderDialog = value;
                // CanShowOrderDialog is recomputed on every assignment and is true exactly when a
                // delegate is present. Assigning null turns it back to false.
                CanShowOrderDialog = value != null;
            }
        }

        /// <summary>
        /// level list
        /// </summary>
        [ObservableProperty]
        private List<string> levelFilter = new() { "ERROR", "INFO", "DEBUG" };

        /// <summary>
        /// current level filter
        /// </summary>
        [ObservableProperty]
        private string currentLevelFilter;

        /// <summary>
        /// typ list
        /// </summary>
        [ObservableProperty]
        private List<string> typFilter = new() { "Alle" };


        /// <summary>
        /// current type filter
        /// </summary>
        [ObservableProperty]
        private string currentTypFilter;


        /// <summary>
        /// current szstem log text
        /// </summary>
        [ObservableProperty]
        private string currentDetailsText;

        /// <summary>
        /// database info
        /// </summary>
        [ObservableProperty]
        private string dB_info;

        /// <summary>
        /// flag if is sql server
        /// </summary>
        [ObservableProperty]
        bool isSqlServer;

        #endregion

        #region Membervariables

        /// <summary>
        /// Name of the copyright holder
        /// </summary>
        private const string CopyRightName = "vendor.example";
        /// <summary>
        /// Function to show the order dialog
        /// </summary>
        private Func<Task<OrderDialogResult>>? _showOrderDialog;

        /// <summary>
        /// System Log List
        /// </summary>
        private List<SystemLog> _fullSysLog;

        /// <summary>
        /// Flag if Log is loading
        /// </summary>
        private bool _systemLogLoading;

        #endregion

        #region Constructors

        /// <summary>
        /// Public constructor with license and version service
        /// </summary>
        /// <param name="licenseService"></param>
        /// <param name="versionService"></param>
        public AboutViewModel(ILicenseService licenseService, IVersionService versionService, IUserService userService, ISysLogService sysLogService, ISystemLockingDbService systemLockingDbService, ISettingsService settingsService, IDataStorage dataStorage)
        {
            // SetValuesFromLicenseService runs before the other services are stored. This works
            // because it only reads _licenseService.
            AppName = AppCommon.ApplicationName;
            _licenseService = licenseService;
            _licenseService.LicenseChanged += LicenseChanged;
            SetValuesFromLicenseService();

            _versionService = versionService;
            _versionService.UpdateAvailableChanged += UpdateAvailableChanged;
            _versionService.UpdateDownloadProgressChanged += UpdateDownloadProgressChanged;
            _userService = userService;
            _sysLogService = sysLogService;
            _systemLockingDbService = systemLockingDbService;
            _settingsService = settingsService;
            _dataStorage = dataStorage;
            // Every handler attached here is detached again in the finalizer.
            _userService.CurrentUserChanged += _userService_CurrentUserChanged;

            // No user may be logged in at construction. In that case IsAdmin keeps its default
            // false until CurrentUserChanged reports a non-null user.
            if (_userService.CurrentUser != null)
            {
                IsAdmin = _userService.CurrentUser.IsAdmin;
            }

            // Shortens the instance id to its first and last six characters. A 36-character id
            // gives n = 36 and l = 30, so x[30..36] is the tail and the result is 6 + 3 + 6 = 15
            // characters. Ids shorter than six characters make the range throw.
            var longInstanceId = _systemLockingDbService.InstanceId.ToString();
            var start = longInstanceId[..6];
            var middle = "...";
            var x = longInstanceId; int n = x.Length;
            var l = n - 6;
            var part3 = x[l..n];
            ShortInstanceId = start + middle + part3;

            // SetVersionInfo has to run before SetShowUpdateNotPossible, because the latter reads
            // IsUpdateAvailable, which SetVersionInfo sets.
            SetVersionInfo();
            SetDbInfo();
            SetShowUpdateNotPossible();
            // Index 0 of TypFilter is "Alle", which means no type filter. LevelFilter[1] is
            // "INFO", so errors and info rows are shown by default. Both assignments trigger
            // SetFilteredSysLog, which returns at once because _fullSysLog is still null.
            CurrentTypFilter = TypFilter[0];
            CurrentLevelFilter = LevelFilter[1];
        }

        /// <summary>
        /// Builds the database line for the view, e.g. "Server: S1; DB: D1". It also copies the SQL
        /// Server flag so the view can react to it.
        /// </summary>
        private void SetDbInfo()
        {
            IsSqlServer = AppCommon.UseSQLServer;
            DB_info = "Server: " + AppCommon.SQLServer + "; DB: " + _dataStorage.DB_Name;
        }

        #endregion

        #region helper functions
        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the last unit is reached, then formats
        /// it with one decimal. For example, 1536 gives 1.5 KB, 1023 gives 1023.0 B, and 5242880
        /// gives 5.0 MB.
        /// </summary>
        public static string FormatBytes(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            int unitIndex = 0;
            decimal size = bytes;
            // The unitIndex bound stops the loop at the last unit. Negative input never enters the
            // loop and stays in B.
            while (size >= 1024 && unitIndex < units.Length - 1)
            {
                size /= 1024;
                unitIndex++;
            }
            // The N1 format uses the current culture, so the decimal and group separators follow
            // the user's locale.
            return string.Format("{0:N1} {1}", size, units[unitIndex]);
        }
        #endregion

        #region UI Command and UI Updates
        /// <summary>
        /// destructor
        /// </summary>
        ~AboutViewModel()
        {
            _licenseService.LicenseChanged -= LicenseChanged;
            _versionService.UpdateAvailableChanged -= UpdateAvailableChanged;
            _versionService.UpdateDownloadProgressChanged -= UpdateDownloadProgressChanged;
            _userService.CurrentUserChanged -= _userService_CurrentUserChanged;
        }

        private void _userService_CurrentUserChanged(object sender, UserLoginArgs e)
        {
            // A null new user leaves IsAdmin at its previous value instead of clearing it.
            if (e.newUser == null)
            {
                return;
            }
            IsAdmin = e.newUser.IsAdmin;
        }

        /// <summary>
        /// Can Update Predicate
        /// </summary>
        /// <returns></returns>
        private bool CanUpdate()
        {
            // Only admins can run the Update command.
            return IsAdmin;
        }

        /// <summary>
        /// Do Show Order Dialog
        /// </summary>
        [RelayCommand]
        private async void DoShowOrderDialog()
        {
            // The method is async void, so the exception rethrown below does not go back to a
            // caller. It is raised on the captured synchronization context.
            try
            {
                // A null result means no order was submitted, and nothing is sent.
                var result = await ShowOrderDialog!();
                if (result == null)
                {
                    return;
                }

                // SendLicenseOrderMail catches its own errors and reports them as false, so a send
                // failure shows the error dialog instead of reaching the catch block here.
                var mailSent = SendLicenseOrderMail(result);
                if (mailSent)
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Versendet", "Die Nachricht wurde erfolgreich versendet.");
                    return;
                }
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Die Nachricht konnte nicht erfolgreich verschickt werden. Bitte wenden Sie sich an den zuständigen Administrator.");
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Send the order as a mail
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool SendLicenseOrderMail(OrderDialogResult result)
        {
            // Builds a plain-text order mail with a JSON license-creation request attached and
            // sends it synchronously. It returns true only after Send and Disconnect complete. Any
            // exception is logged and yields false.
            try
            {
                string subject = $"Lizenz-Anfrage '{result.Firma}' für SolmeRo '{result.AppName}'";
                string from = "logfile@vendor.example";
                string pwd = "<SMTP_PASSWORD>";

                var sendTo = string.Empty;

                var eMailToSellDepDefault = "sales@vendor.example";
                var noreply = "noreply@vendor.example";

                // The sales-address setting overrides the built-in default. An empty or null
                // setting falls back to the default address.
                var sendToSetting = _settingsService.GetValue(Setting.SettingDefinitions.VertriebMail, "");
                sendTo = string.IsNullOrEmpty(sendToSetting) ? eMailToSellDepDefault : sendToSetting;

                // The body lists the dialog fields one per line, with blank lines between the
                // address, contact, app and message blocks.
                string bodyText = "Firma: " + result.Firma + "\n";
                bodyText += "Name: " + result.Name + "\n";
                bodyText += "Strasse: " + result.Strasse + "\n";
                bodyText += "Ort: " + result.Ort + "\n";
                bodyText += "\n";
                bodyText += "E-Mail: " + result.Email + "\n";
                bodyText += "\n";
                bodyText += "App: " + result.AppName + "\n";
                bodyText += $"UserAnzahl: {result.UserCount}\n";
                bodyText += "\n";
                bodyText += "Nachricht: " + result.Nachricht + "\n";
                bodyText += "\n";
                bodyText += "Der Kunde hat diese Anfrage von der SolmeRo-App " + result.AppName + " verschickt.";

                // The attached request always asks for a Trial license valid for 730 days. It
                // carries the customer's name, company, mail, app and user count, plus the same
                // recipient the mail goes to.
                var createLic = new CreateLicenseParameter();
                createLic.Name = result.Name;
                createLic.Company = result.Firma;
                createLic.EMail = result.Email;
                createLic.Type = Standard.Licensing.LicenseType.Trial;
                createLic.ReceiverEMail = sendTo;
                createLic.AppName = result.AppName;
                createLic.Count = result.UserCount;
                // Features is a one-element array holding an empty string, not an empty array.
                createLic.Features = new string[] { "" };
                createLic.ValidDays = 730;

                // Indented formatting makes the attached JSON readable when opened from the mail.
                string createLicJson = JsonConvert.SerializeObject(createLic, Formatting.Indented);

                var licCreateMail = new MimeMessage();
                // The From header uses the no-reply address, while the SMTP login below uses a
                // different account. The default sales address always gets a Bcc copy, even when
                // the setting picks another recipient.
                licCreateMail.From.Add(new MailboxAddress(string.Empty, noreply));
                licCreateMail.To.Add(new MailboxAddress(string.Empty, sendTo));
                licCreateMail.Bcc.Add(new MailboxAddress(string.Empty, eMailToSellDepDefault));
                licCreateMail.Subject = subject;

                BodyBuilder builder = new BodyBuilder();
                builder.TextBody = bodyText;

                // The JSON is attached from a UTF-8 MemoryStream under a fixed file name, with
                // content type application/json.
                builder.Attachments.Add("LicenseJsonParameter.json", new MemoryStream(Encoding.UTF8.GetBytes(createLicJson)), new ContentType("application", "json"));

                licCreateMail.Body = builder.ToMessageBody();

                // The client is connected on port 587 and upgraded with STARTTLS before
                // authenticating. Disposing the client at the end of the using block closes the
                // connection.
                using (var client = new SmtpClient())
                {
                    client.Connect("smtp.strato.com", 587, SecureSocketOptions.StartTls);

                    client.Authenticate(from, pwd);

                    client.Send(licCreateMail);
                    client.Disconnect(true);

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Every failure, from building the message to sending it, ends here and returns
                // false.
                Log.Error(ex, "Fehler beim Senden der Lizenzanfrage-EMail.");
                return false;
            }
        }

        /// <summary>
        /// Perform an update
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanUpdate))]
        private async void Update()
        {
            // With no available version reported by the service, the command does nothing.
            VersionInfo? avaliableInfo = _versionService.AvailableVersion;
            if (avaliableInfo == null) { return; }

            var answer = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Update auf Version " + avaliableInfo.Version + " durchführen?");

            if (!answer.HasValue) { return; }

            try
            {
                // IsUpdateActive is set before the awaited update so the view can show progress
                // during the download. UpdateDownloadProgressChanged feeds Bytesread and Totalsize
                // in the meantime.
                IsUpdateActive = true;
                await _versionService.UpdateToAvailableVersionAsync();
                // After a successful update the app is ended, so IsUpdateActive is never reset on
                // this path.
                AppCommon.KillApp();
            }
            catch (Exception ex)
            {
                // On failure the flag is cleared before the error message is shown, so the view
                // leaves its busy state while the dialog is open.
                IsUpdateActive = false;
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", ex.Message);
                IsUpdateActive = false;
            }
        }

        /// <summary>
        /// Get License File
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        private async Task GetLicenseFile()
        {
            try
            {
                // An empty or null path from the file picker means the user cancelled.
                var file = await AppCommon.GetFile(".lic");
                if (string.IsNullOrEmpty(file)) { return; }
                var licData = File.ReadAllText(file);
                // The license text is checked before it is applied. Any error message aborts the
                // import and is logged and shown, joined with CRLF.
                var errors = _licenseService.CheckLicenseForErrors(licData);
                if (errors.Length > 0)
                {
                    var message = string.Join("\r\n", errors);
                    Log.Error("Fehler Lizenzdatei: " + message);
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler Lizenzdatei", message, "Schließen");
                    return;
                }
                // After the new license is stored, the displayed license fields are refreshed from
                // the service.
                _licenseService.SetNewLicense(licData);
                SetValuesFromLicenseService();
            }
            catch (Exception ex)
            {
                // Read and apply failures are only logged, with no dialog for the user.
                Log.Error(ex, "Fehler beim Einlesen der Lizenzdatei.");
            }
        }

        /// <summary>
        /// Show Log
        /// </summary>
        [RelayCommand]
        private void ShowLog()
        {
            // Shows the newest local .log file.
            LoadLogFile();
        }

        /// <summary>
        /// send log to service
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        private async Task SendLog()
        {
            // Only an explicit true from the dialog continues. Any other answer leaves the method
            // without sending.
            var yes = await ShowConfirmationDialog("Log-Dateien", "Sollen die aktuellen Log-Dateien zur zuständigen Service-Abteilung geschickt werden?", "Ja", "", "Nein");
            if (yes == true)
            {
                // The entered text is appended to the mail body as-is. Concatenating a null string
                // adds nothing.
                var userMessage = await ModalView.InputTextDialogAsync(AppCommon.MainRoot, "Nachricht eingeben");
                Log.Information("Aktuelle Log-Dateien werden per E-Mail verschickt!");
                // The send runs synchronously on the calling context, and its boolean picks which
                // of the two messages is shown.
                var success = SendEmailLogToService(userMessage);
                if (!success)
                {
                    await ShowMessage("Fehler", "Die aktuellen Log-Dateien konnten nicht versendet werden!", "Schließen");
                }
                else
                {
                    await ShowMessage("OK", "Die aktuellen Log-Dateien wurden versendet!", "Schließen");
                }
            }
        }

        /// <summary>
        /// Send a log e-mail to service
        /// </summary>
        /// <returns></returns>
        private bool SendEmailLogToService(string textMsg)
        {
            try
            {
                var zipFiles = new List<string>();

                // Zips are written to a folder per day under the temp path, e.g.
                // Temp/SolmeRo/20240115. Each zip name gets a timestamp.
                var startDir = Path.GetTempPath();
                var myTempDataPath = Path.Combine(startDir, "SolmeRo");
                var timeNow = DateTime.Now.ToString("yyyyMMdd");
                var myTempDataPathNow = Path.Combine(myTempDataPath, timeNow);

                var zipPath = Path.Combine(myTempDataPathNow, "LocalLog_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".zip");
                // CreateDirectory would also succeed if the folder already existed, so this check
                // only skips a redundant call.
                if (!Directory.Exists(myTempDataPathNow))
                {
                    Directory.CreateDirectory(myTempDataPathNow);
                }

                // Both compress methods catch their own errors. If a zip is not written, adding it
                // as an attachment fails inside SendServiceMail, which then returns false.
                CompressLocalLogsToZipFile(zipPath);
                zipFiles.Add(zipPath);

                zipPath = Path.Combine(myTempDataPathNow, "SystemLog_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".zip");
                CompressSystemLogsToZipFile(zipPath);
                zipFiles.Add(zipPath);

                // zipPath holds the system-log zip path at this point, so the next line deletes
                // that file after sending.
                var info = SendServiceMail(zipFiles.ToArray(), textMsg);

                File.Delete(zipPath);

                return info;
            }
            catch (Exception ex)
            {
                // Folder creation and path errors end here and produce false.
                Log.Error(ex, "Fehler beim Erzeugen/Senden der LogFile-EMail.");
                return false;
            }
        }

        /// <summary>
        /// Send an e-mail with attached zip file
        /// </summary>
        /// <param name="zipFilePathes"></param>
        /// <returns></returns>
        private bool SendServiceMail(string[] zipFilePathes, string textMsg)
        {
            try
            {
                string from = "logfile@vendor.example";
                // The sender address is also the default recipient. A non-empty support-mail
                // setting replaces it, and the sender always gets a Cc copy.
                string to = from;

                var serviceMail = _settingsService.GetValue(Setting.SettingDefinitions.SupportMail, "");
                if (!string.IsNullOrEmpty(serviceMail))
                {
                    to = serviceMail;
                }

                string pwd = "<SMTP_PASSWORD>";
                string subject = "Logfile " + AppName + " " + LicenseCompany;
                // The body identifies the install with the app, company, license holder, license
                // id and instance id, followed by the user's message on a new line.
                string body = $"Die aktuelle Log-Datei, App:{AppName}, Firma:{LicenseCompany}, Name:{LicenseName}, Lizenz-ID:{_licenseService.LicenseId}, Instanz-ID:{_licenseService.InstanceId}";
                body += Environment.NewLine;
                body += textMsg;

                var message = new MimeMessage();
                message.From.Add(new MailboxAddress(string.Empty, from));
                message.To.Add(new MailboxAddress(string.Empty, to));
                message.Cc.Add(new MailboxAddress(string.Empty, from));
                message.Subject = subject;

                BodyBuilder builder = new BodyBuilder();
                builder.TextBody = body;
                // Each path is attached by file name. A missing file throws, and the catch below
                // turns that into false.
                foreach (string file in zipFilePathes)
                {
                    builder.Attachments.Add(file);
                }

                message.Body = builder.ToMessageBody();

                using (var client = new SmtpClient())
                {
                    // Same SMTP sequence as the license order mail: port 587 with STARTTLS, then
                    // login, send and disconnect.
                    client.Connect("smtp.strato.com", 587, SecureSocketOptions.StartTls);

                    client.Authenticate(from, pwd);

                    client.Send(message);
                    client.Disconnect(true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Senden der LogFile-EMail.");
                return false;
            }

            // Reached only when the using block finished without an exception.
            return true;
        }

        /// <summary>
        /// Zips every .log file in the app data directory, oldest first by creation time. Each file
        /// becomes one entry named by its file name at the archive root.
        /// </summary>
        private static void CompressLocalLogsToZipFile(string zipFilePath)
        {
            try
            {
                var files = Directory.GetFiles(AppCommon.AppDataDirectory, "*.log").ToList()
                .OrderBy(f => File.GetCreationTime(f));

                // The archive is built in memory and written to disk in one step after the
                // ZipArchive is disposed. leaveOpen true keeps the MemoryStream usable after that
                // dispose, which writes the central directory. Calling ToArray earlier would
                // produce an incomplete zip.
                using (MemoryStream zipMemoryStream = new MemoryStream())
                {
                    using (ZipArchive zip = new ZipArchive(zipMemoryStream, ZipArchiveMode.Create, true))
                    {
                        foreach (var filePath in files)
                        {
                            var fileName = Path.GetFileName(filePath);
                            var zipArchiveEntry = zip.CreateEntry(fileName); // Name relative to ZIP root
                            // FileShare.ReadWrite lets a log file be read while another handle
                            // still has it open for writing.
                            using (var sourceFile = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (var reader = new StreamReader(sourceFile, Encoding.UTF8))
                            {
                                // Each file is decoded as UTF-8 and re-encoded as UTF-8, so the
                                // entry holds the text content rather than a raw byte copy.
                                var content = reader.ReadToEnd();
                                var contentBytes = Encoding.UTF8.GetBytes(content);

                                using (var entryStream = zipArchiveEntry.Open())
                                {
                                    entryStream.Write(contentBytes, 0, contentBytes.Length);
                                }
                            }
                        }
                    }
                    File.WriteAllBytes(zipFilePath, zipMemoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. The caller learns about them only when the
                // missing zip is attached.
                Log.Error(ex, "Fehler beim Erzeugen der LocalLog-Zip-Datei.");
            }
        }

        private void CompressSystemLogsToZipFile(string zipFilePath)
        {
            try
            {
                // The plain-text dump is written next to the zip and then zipped, using the same
                // in-memory archive pattern as the local logs.
                var extractPath = Path.GetDirectoryName(zipFilePath);
                var tempFilePath = Path.Combine(extractPath, $"SystemLog_{DateTime.Now:yyyyMMddhhmmss}.log");

                // The service is queried directly, so the dump does not depend on whether the view
                // has reloaded or filtered the log.
                var files = _sysLogService.GetLog();

                var sb = new StringBuilder();
                foreach (SystemLog file in files)
                {
                    // One line per entry, in the order the service returns them, with created
                    // time, level, type, message, app user, Windows user, acknowledged flag and
                    // details.
                    sb.AppendLine($"{file.Created} [{file.EventLevel}] Typ:{file.EventType}: {file.Message} AppUser:{file.AppUser} WinUser:{file.WindowsUser} ACK:{file.Acknowledged} Details:{file.Details}");
                }

                File.WriteAllText(tempFilePath, sb.ToString());

                using (MemoryStream zipMemoryStream = new MemoryStream())
                {
                    using (ZipArchive zip = new ZipArchive(zipMemoryStream, ZipArchiveMode.Create, true))
                    {
                        var fileName = Path.GetFileName(tempFilePath);
                        var zipArchiveEntry = zip.CreateEntry(fileName); // Name relative to ZIP root
                        using (var sourceFile = File.Open(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var reader = new StreamReader(sourceFile, Encoding.UTF8))
                        {
                            var content = reader.ReadToEnd();
                            var contentBytes = Encoding.UTF8.GetBytes(content);

                            using (var entryStream = zipArchiveEntry.Open())
                            {
                                entryStream.Write(contentBytes, 0, contentBytes.Length);
                            }
                        }
                    }
                    // ToArray is taken only after the ZipArchive is disposed, so the central
                    // directory is included.
                    File.WriteAllBytes(zipFilePath, zipMemoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Erzeugen der SystemLog-Zip-Datei.");
            }
        }

        private void LoadLogFile()
        {
            // Sorting by creation time makes Last the most recently created log file.
            var files = Directory.GetFiles(AppCommon.AppDataDirectory, "*.log").ToList()
               .OrderBy(f => File.GetCreationTime(f)).ToList();

            // If there are no .log files, Last throws, and the exception propagates out of the
            // ShowLog or ReloadLocalLog command.
            var file = files.Last();

            LogFileName = Path.GetFileName(file);

            // The file is opened with FileShare.ReadWrite so the current log can be read while it
            // is still being written.
            using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
            {
                LogFileContent = sr.ReadToEnd();
            }
        }
        /// <summary>
        /// show alocal log file content
        /// </summary>
        [RelayCommand]
        private void ReloadLocalLog()
        {
            LoadLogFile();
        }

        /// <summary>
        /// Show Reloaded System Log Files
        /// </summary>
        [RelayCommand]
        private void ReloadSystemLog()
        {
            // The flag makes SetFilteredSysLog return early while the type filter is rebuilt
            // below. Filtering then runs once after the finally block.
            _systemLogLoading = true;
            try
            {
                _fullSysLog = _sysLogService.GetLog();
                // The type list is rebuilt from the distinct EventType values in the fetched log,
                // behind the fixed "Alle" entry.
                var typesFound = _fullSysLog.Select((obj) => obj.EventType).Distinct().ToList();
                var firstFilter = CurrentTypFilter;

                List<string> nextList = new() { "Alle" };
                nextList.AddRange(typesFound);
                TypFilter = nextList;
                // The type selection is reset to "Alle" and then restored if the previous type
                // still exists. For example, a previous "Login" with new types {Backup, Login}
                // gives the list Alle, Backup, Login with Login selected again. If "Login" is
                // gone, the selection stays on Alle.
                CurrentTypFilter = TypFilter[0];
                if (!(string.IsNullOrEmpty(firstFilter) || firstFilter == TypFilter[0]))
                {
                    if (nextList.Contains(firstFilter))
                    {
                        CurrentTypFilter = firstFilter;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally { _systemLogLoading = false; }
            // Runs with _systemLogLoading already false, so the rebuilt filters take effect here.
            SetFilteredSysLog();
        }

        /// <summary>
        /// show admin tools
        /// </summary>
        [RelayCommand]
        private async Task ShowAdminTools()
        {
            // With no admin tools delegate assigned, the command does nothing.
            if (AdminToolsAsync == null) { return; }
            await AdminToolsAsync();
        }

        /// <summary>
        /// Sets ShowUpdateNotPossible property
        /// </summary>
        private void SetShowUpdateNotPossible()
        {
            // The warning is shown only when a task is running and an update is available at the
            // same time. It is recomputed where this method is called, which in this file is the
            // constructor and UpdateAvailableChanged.
            ShowUpdateNotPossible = IsTaskActive && IsUpdateAvailable;
        }

        /// <summary>
        /// The license changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LicenseChanged(object sender, EventArgs e)
        {
            // The license-change handler hands its property updates to ToUiThread instead of
            // running them inline.
            ToUiThread(() =>
            {
                SetValuesFromLicenseService();
            });
        }

        /// <summary>
        /// Set The Version Info
        /// </summary>
        private void SetVersionInfo()
        {
            // Builds e.g. "2.1.0 Beta-3 (Update verfügbar auf 2.2.0)". The beta suffix is added
            // only when the beta string is non-empty, and the update part only when an update is
            // flagged.
            string versionInfo = _versionService.CurrentAppVersion.ToString();

            if (!string.IsNullOrEmpty(AppCommon.ApplicationBeta))
            {
                versionInfo += " Beta-" + AppCommon.ApplicationBeta;
            }

            if (_versionService.IsUpdateAvailable)
            {
                versionInfo += " (Update verfügbar auf " + _versionService.AvailableVersion.Version + ")";
                IsUpdateAvailable = true;
                // The progress texts are cleared when an update is flagged, so no figures from an
                // earlier download remain.
                Totalsize = "";
                Bytesread = "";
            }
            else
            {
                IsUpdateAvailable = false;
            }

            VersionInfo = versionInfo;
        }

        /// <summary>
        /// The VersionService flagd a new update to aquire
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateAvailableChanged(object sender, EventArgs e)
        {
            // Both update-related properties are refreshed together through ToUiThread, with
            // version info first because the warning reads IsUpdateAvailable.
            ToUiThread(() =>
            {
                SetVersionInfo();
                SetShowUpdateNotPossible();
            });
        }

        /// <summary>
        /// The VersionServie notifies about the download progress
        /// </summary>
        /// <param name="bytesread"></param>
        /// <param name="totalsize"></param>
        private void UpdateDownloadProgressChanged(long bytesread, long? totalsize)
        {
            // Progress values are passed to ToUiThread and formatted there.
            ToUiThread(() =>
            {
                ShowDownloadProgress(bytesread, totalsize);
            });
        }

        /// <summary>
        /// Convert the notification values to UI strings
        /// </summary>
        /// <param name="bytesread"></param>
        /// <param name="totalsize"></param>
        private void ShowDownloadProgress(long bytesread, long? totalsize)
        {
            Bytesread = FormatBytes(bytesread);
            // A null total size means the total is unknown, and "n/a" is shown instead of a
            // formatted size.
            if (totalsize.HasValue)
            {
                Totalsize = FormatBytes(totalsize.Value);
            }
            else
            {
                Totalsize = "n/a";
            }
        }

        /// <summary>
        /// Set the License values from the service to the Ui
        /// </summary>
        private void SetValuesFromLicenseService()
        {
            try
            {
                // The expiration date is always shown as day.month.year, regardless of the user's
                // culture.
                Expiration = _licenseService.Expiration.ToString("dd.MM.yyyy");
                LicenseStatus = _licenseService.Type;
                LicenseName = _licenseService.User;
                LicenseEMail = _licenseService.EMail;
                LicenseCompany = _licenseService.Company;
                Copyright = $"© {DateTime.Now:yyyy} {CopyRightName}";
                // Features is only overwritten when the license lists at least one feature.
                // Otherwise the previously shown text stays.
                if (_licenseService.Features != null && _licenseService.Features.Length > 0)
                {
                    Features = string.Join(',', _licenseService.Features);
                }
                Count = _licenseService.Count;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Set The Visible Log Table
        /// </summary>
        private void SetFilteredSysLog()
        {
            try
            {
                // An empty or missing cache, or a reload in progress, leaves SysLogList unchanged.
                if (_fullSysLog == null || !_fullSysLog.Any() || _systemLogLoading) { return; }
                // The visible list is always sorted newest first before any filtering.
                List<SystemLog> sysLog = _fullSysLog
                    .OrderByDescending(sl => sl.Created)
                    .ToList();
                // The first TypFilter entry ("Alle") disables the type filter. Any other entry
                // keeps only rows whose EventType matches it exactly.
                if (CurrentTypFilter != TypFilter[0])
                {
                    sysLog = sysLog.Where(sl => sl.EventType == CurrentTypFilter).ToList();
                }
                // The levels are cumulative: ERROR keeps errors only, INFO keeps errors and info,
                // and DEBUG (or any other value) applies no level filter.
                if (CurrentLevelFilter == "ERROR")
                {
                    sysLog = sysLog.Where(sl => sl.EventLevel == "ERROR").ToList(); // Error
                }
                if (CurrentLevelFilter == "INFO")
                {
                    sysLog = sysLog.Where(sl => sl.EventLevel == "ERROR" || sl.EventLevel == "INFO").ToList(); // Info
                }
                // Assigning a new list object raises the property change, so the view rebinds.
                SysLogList = sysLog;
            }
            catch (Exception ex)
            {
                // Filtering errors are logged, and the previous list stays visible.
                Log.Error(ex, "Fehler beim filtern der SystemLog-Liste.");
            }
        }

        /// <summary>
        /// set current details text
        /// </summary>
        /// <param name="value"></param>
        partial void OnCurrentSysLogChanged(SystemLog value)
        {
            // Clearing the selection empties the details pane instead of leaving the last row's
            // text.
            if (value == null)
            {
                CurrentDetailsText = string.Empty;
                return;
            }

            CurrentDetailsText = value.Details;
        }

        /// <summary>
        /// level filter changed
        /// </summary>
        /// <param name="value"></param>
        partial void OnCurrentLevelFilterChanged(string? value)
        {
            // Reapplies both filters to the cached log, without fetching it again.
            SetFilteredSysLog();
        }

        /// <summary>
        /// type filter changed
        /// </summary>
        /// <param name="value"></param>
        partial void OnCurrentTypFilterChanged(string value)
        {
            // Also fires during ReloadSystemLog, where the loading flag makes SetFilteredSysLog
            // return early.
            SetFilteredSysLog();
        }

        /// <summary>
        /// Can Acknowledge Predicate
        /// </summary>
        /// <returns></returns>
        private bool CanAcknowledgeAllErrors()
        {
            // Only admins can acknowledge errors.
            return IsAdmin;
        }

        /// <summary>
        /// Acknowledge all Errors
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAcknowledgeAllErrors))]
        private async Task AcknowledgeAllErrors()
        {
            var answer = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Alle Fehler im System-Log quittieren?");

            if (!answer.HasValue) { return; }

            // After acknowledging, the log is fetched again so the list and the type filter
            // reflect the service's new state.
            _sysLogService.AcknowledgeAllErrors();
            ReloadSystemLog();
        }



        #endregion
    }
}
