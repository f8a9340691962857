/*
 * Backs an about page that shows the application name, version, database and license data, loads a
 * new license file, starts an update, and shows the newest local log and a filtered system log.
 * The constructor subscribes to events from the license, version and user services, and each
 * handler refreshes the bound properties through ToUiThread. Sending logs runs SendLog, then its
 * dialog, then GetZipFilesPathes with its two compress methods, then SendServiceMail once per
 * address, then DeleteZipFiles. ReloadSystemLog fills _fullSysLog and the type filter list, and
 * SetFilteredSysLog derives SysLogList from them, re-run by the filter change hooks unless the
 * _systemLogLoading flag is set.
 */
using SolmeRo.CommonBL.Data.Types;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Services.License;
using SolmeRo.CommonBL.Services.Version;
using SolmeRo.CommonBL.Services.Version.Info;
using SolmeRo.Common.Setting;
using SolmeRo.Common.Views;
using SolmeRo.Common.Views.Dialogs;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.UI.Xaml.Controls;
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

namespace SolmeRo.Common.ViewModels
{
    [ObservableObject]
    public partial class AboutViewModel : ViewModelBase
    {
        private readonly ILicenseService _licenseService;
        private readonly IVersionService _versionService;
        private readonly IUserService _userService;
        private readonly ISysLogService _sysLogService;
        private readonly ISystemLockingDbService _systemLockingDbService;
        private readonly ISettingsService _settingsService;
        private readonly IDataStorage _dataStorage;
        private readonly ILocalSettingsService _localSettingsService;

        /// <summary>
        /// Local setting keys under which SendLog stores whether each support address was ticked;
        /// GetValue and SetBoolValue must use the same keys so the dialog comes back with the last
        /// choice.
        /// </summary>
        private const string SendLogEmail1Setting = "SendLogEmail1Setting";
        private const string SendLogEmail2Setting = "SendLogEmail2Setting";

        [ObservableProperty]
        private string appName;

        [ObservableProperty]
        private string copyright;

        [ObservableProperty]
        private string expiration;

        [ObservableProperty]
        private bool isTaskActive;

        [ObservableProperty]
        private bool isUpdateActive;

        [ObservableProperty]
        private bool isUpdateAvailable;

        [ObservableProperty]
        private string bytesread;

        [ObservableProperty]
        private string totalsize;

        [ObservableProperty]
        private bool isShowLogActive;

        [ObservableProperty]
        private bool isShowLogInActive;

        [ObservableProperty]
        private string logFileContent;

        [ObservableProperty]
        private string logFileName;

        [ObservableProperty]
        private string licenseCompany;

        [ObservableProperty]
        private string licenseEMail;

        [ObservableProperty]
        private string licenseName;

        [ObservableProperty]
        private string features;

        [ObservableProperty]
        private int count;

        [ObservableProperty]
        private string licenseStatus;

        [ObservableProperty]
        private bool showUpdateNotPossible;

        [ObservableProperty]
        private bool isAdmin;

        [ObservableProperty]
        private string versionInfo;

        [ObservableProperty]
        private string shortInstanceId;

        [ObservableProperty]
        private List<SystemLog> sysLogList;

        [ObservableProperty]
        private SystemLog currentSysLog;

        /// <summary>
        /// The order matters: the constructor selects index 1, so the level filter starts at
        /// "INFO", and SetFilteredSysLog gives each of the three entries its own meaning.
        /// </summary>
        [ObservableProperty]
        private List<string> levelFilter = new List<string> { "ERROR", "INFO", "DEBUG" };

        [ObservableProperty]
        private string currentLevelFilter;

        /// <summary>
        /// Index 0 ("Alle") is the no-filter entry: SetFilteredSysLog compares CurrentTypFilter
        /// with TypFilter[0], and ReloadSystemLog always rebuilds the list with "Alle" first.
        /// </summary>
        [ObservableProperty]
        private List<string> typFilter = new List<string> { "Alle" };

        [ObservableProperty]
        private string currentTypFilter;

        [ObservableProperty]
        private string currentDetailsText;

        [ObservableProperty]
        private string dB_info;

        [ObservableProperty]
        private bool isSqlServer;

        [ObservableProperty]
        private bool canShowOrderDialog;

        private Func<Task<OrderDialogResult>>? _showOrderDialog;

        public Func<Task> AdminToolsAsync { get; set; }

        /// <summary>
        /// Setting the delegate also sets CanShowOrderDialog, so the order button follows whether a
        /// host has supplied a dialog; DoShowOrderDialog invokes it without a null check.
        /// </summary>
        public Func<Task<OrderDialogResult>>? ShowOrderDialog
        {
            get => _showOrderDialog;
            set
            {
                _showOrderDialog = value;
                CanShowOrderDialog = value != null;
            }
        }

        /// <summary>
        /// Wires the services and fills every bound value once at startup; later changes arrive
        /// only through the subscribed events, which the finalizer removes again.
        /// </summary>
        public AboutViewModel(ILicenseService licenseService, IVersionService versionService, IUserService userService, ISysLogService sysLogService, ISystemLockingDbService systemLockingDbService, ISettingsService settingsService, IDataStorage dataStorage, ILocalSettingsService localSettingsService)
        {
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
            _localSettingsService = localSettingsService;
            _userService.CurrentUserChanged += _userService_CurrentUserChanged;
            if (_userService.CurrentUser != null)
            {
                IsAdmin = _userService.CurrentUser.IsAdmin;
            }

            var instanceId = _systemLockingDbService.InstanceId.ToString();
            // Keeps the first and last six characters around "...", e.g. a 36-character id becomes
            // a 15-character string; an id shorter than six characters would make Substring throw.
            ShortInstanceId = instanceId.Substring(0, 6) + "..." + instanceId.Substring(instanceId.Length - 6);

            SetVersionInfo();
            SetDbInfo();

            SetShowUpdateNotPossible();

            // _fullSysLog is still null here, so the change hooks fired by these two assignments
            // return early in SetFilteredSysLog and no list is built until ReloadSystemLog runs.
            CurrentTypFilter = TypFilter[0];
            CurrentLevelFilter = LevelFilter[1];
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the largest suffix is reached, then
        /// prints one decimal in the current culture; e.g. 1536 gives 1.5 with "KB", 1048576 gives
        /// 1.0 with "MB", and 500 stays "500.0 B".
        /// </summary>
        public static string FormatBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            int i = 0;
            decimal dblSByte = bytes;
            while (dblSByte >= 1024 && i < Suffix.Length - 1)
            {
                dblSByte /= 1024;
                i++;
            }

            return string.Format("{0:N1} {1}", dblSByte, Suffix[i]);
        }

        /// <summary>
        /// DB_info always names the configured SQL server; IsSqlServer lets the view decide whether
        /// that text applies.
        /// </summary>
        private void SetDbInfo()
        {
            IsSqlServer = AppCommon.UseSQLServer;
            DB_info = "Server: " + AppCommon.SQLServer + "; DB: " + _dataStorage.DB_Name;
        }

        /// <summary>
        /// Removes the four handlers added in the constructor so the services no longer call into
        /// this instance.
        /// </summary>
        ~AboutViewModel()
        {
            _licenseService.LicenseChanged -= LicenseChanged;
            _versionService.UpdateAvailableChanged -= UpdateAvailableChanged;
            _versionService.UpdateDownloadProgressChanged -= UpdateDownloadProgressChanged;
            _userService.CurrentUserChanged -= _userService_CurrentUserChanged;
        }

        /// <summary>
        /// A null new user, e.g. on logout, leaves IsAdmin at its previous value.
        /// </summary>
        private void _userService_CurrentUserChanged(object sender, UserLoginArgs e)
        {
            if (e.newUser == null)
            {
                return;
            }
            IsAdmin = e.newUser.IsAdmin;
        }

        /// <summary>
        /// Being async void, the command returns no Task, so an exception rethrown below is raised
        /// on the UI synchronization context instead of being observed by a caller.
        /// </summary>
        [RelayCommand]
        private async void DoShowOrderDialog()
        {
            try
            {
                var result = await ShowOrderDialog();

                // A null result means the order dialog was closed without a request, so no mail is
                // sent.
                if (result == null)
                {
                    return;
                }

                if (SendLicenseOrderMail(result))
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Versendet", "Die Nachricht wurde erfolgreich versendet.");
                }
                else
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Die Nachricht konnte nicht erfolgreich verschickt werden. Bitte wenden Sie sich an den zuständigen Administrator.");
                }
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1);
                throw;
            }
        }

        /// <summary>
        /// Builds a plain-text request plus a JSON attachment with the parameters for creating a
        /// license, and sends it over SMTP with STARTTLS on port 587; any exception is logged and
        /// reported as false instead of being thrown.
        /// </summary>
        private bool SendLicenseOrderMail(OrderDialogResult result)
        {
            try
            {
                var betreff = $"Lizenz-Anfrage '{result.Firma}' für SolmeRo '{result.AppName}'";
                var sender = "logfile@SolmeRo.example";
                var receiver = string.Empty;
                var defReceiver = "sales@SolmeRo.example";
                var absender = "noreply@SolmeRo.example";

                var receiverFromSetting = _settingsService.GetValue(SettingDefinitions.VertriebMail, "");
                // An empty or missing sales mail setting falls back to the default receiver.
                receiver = receiverFromSetting is { Length: > 0 } ? receiverFromSetting : defReceiver;

                string textMsg = "Firma: " + result.Firma + "\n";
                textMsg += "Name: " + result.Name + "\n";
                textMsg += "Strasse: " + result.Strasse + "\n";
                textMsg += "Ort: " + result.Ort + "\n\n";

                textMsg += "E-Mail: " + result.Email + "\n\n";

                textMsg += "App: " + result.AppName + "\n";
                textMsg += $"UserAnzahl: {result.UserCount}\n\n";
                textMsg += "Nachricht: " + result.Nachricht + "\n\n";

                textMsg += "Der Kunde hat diese Anfrage von der SolmeRo-App " + result.AppName + " verschickt.";

                // The attachment carries a standard license for the requested user count, valid
                // for 730 days, with a single empty feature entry.
                var jsonObj = new CreateLicenseParameter
                {
                    Name = result.Name,
                    Company = result.Firma,
                    EMail = result.Email,
                    Type = Standard.Licensing.LicenseType.Standard,
                    ReceiverEMail = receiver,
                    AppName = result.AppName,
                    Count = result.UserCount,
                    Features = new[] { "" },
                    ValidDays = 730
                };

                var jsonString = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);

                var message = new MimeMessage();

                message.From.Add(new MailboxAddress("", absender));
                message.To.Add(new MailboxAddress("", receiver));
                // The default receiver always gets a blind copy, so it also sees requests sent to
                // a configured sales address; without a setting it is both To and Bcc.
                message.Bcc.Add(new MailboxAddress("", defReceiver));

                message.Subject = betreff;

                var builder = new BodyBuilder();
                builder.TextBody = textMsg;

                builder.Attachments.Add(
                    "LicenseJsonParameter.json",
                    new MemoryStream(Encoding.UTF8.GetBytes(jsonString)),
                    new ContentType("application", "json"));

                message.Body = builder.ToMessageBody();

                using var client = new SmtpClient();
                client.Connect("smtp.strato.com", 587, SecureSocketOptions.StartTls);
                client.Authenticate(sender, "<SMTP_PASSWORD>");
                client.Send(message);
                client.Disconnect(true);

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Senden der Lizenzanfrage-EMail.");
                return false;
            }
        }

        /// <summary>
        /// CanExecute reads IsAdmin through CanUpdate, so only administrators can start an update.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanUpdate))]
        private async void Update()
        {
            if (_versionService.AvailableVersion is not { } version)
            {
                return;
            }

            // A result without a value means the confirmation was cancelled.
            var result1 = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Update auf Version " + version.Version + " durchführen?");
            if (!result1.HasValue)
            {
                return;
            }

            try
            {
                IsUpdateActive = true;
                // Once the update call completes, the process is ended with KillApp; a failure
                // instead clears the busy flag and shows the exception message.
                await _versionService.UpdateToAvailableVersionAsync();
                AppCommon.KillApp();
            }
            catch (Exception e)
            {
                IsUpdateActive = false;
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", e.Message);
                IsUpdateActive = false;
            }
        }

        private bool CanUpdate()
        {
            return IsAdmin;
        }

        /// <summary>
        /// Lets the user pick a .lic file, validates its text with the license service, and
        /// installs it only when no error strings come back; a cancelled pick returns an empty path
        /// and does nothing.
        /// </summary>
        [RelayCommand]
        private async Task GetLicenseFile()
        {
            try
            {
                var licFile = await AppCommon.GetFile(".lic");
                if (!String.IsNullOrEmpty(licFile))
                {
                    var content = File.ReadAllText(licFile);
                    // The returned array lists error messages, so an empty array means the file is
                    // valid; the two out values are handed back unchanged to SetNewLicense.
                    var ok = _licenseService.CheckLicenseForErrors(content, out var expandLicense, out var license);
                    if (ok.Length > 0)
                    {
                        var err = String.Join("\\n\\r", ok);
                        Log.Error("Fehler Lizenzdatei: " + err);
                        await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler Lizenzdatei", err, "Schließen");
                        return;
                    }

                    _licenseService.SetNewLicense(content, expandLicense, license);
                    // Refreshes the displayed license values at once, although the message still
                    // asks for a restart.
                    SetValuesFromLicenseService();
                    const string msg = "Die neue Lizenzdatei wurde erfolgreich eingelesen. \r\nBitte die Anwendung neu starten.";
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Lizenzdatei eingelesen", msg, "Schließen");
                }
            }
            catch (Exception e1)
            {
                Log.Error(e1, "Fehler beim Einlesen der Lizenzdatei.");
            }
        }

        [RelayCommand]
        private void ShowLog()
        {
            LoadLogFile();
        }

        /// <summary>
        /// Shows the send dialog preset with both support addresses and the last selection, stores
        /// the new selection, zips the local and system logs, mails them to each selected address,
        /// and deletes the zip files afterwards; any exception is logged only.
        /// </summary>
        [RelayCommand]
        private async Task SendLog()
        {
            try
            {
                var eMail1 = _settingsService.GetValue(SettingDefinitions.SupportMail, "");
                var eMail2 = _settingsService.GetValue(SettingDefinitions.SupportMail2, "");

                // Stored as strings, so the defaults select the first address and not the second;
                // the comparison below ignores case.
                var eMail1Selected = _localSettingsService.GetValue(SendLogEmail1Setting, "true");
                var eMail2Selected = _localSettingsService.GetValue(SendLogEmail2Setting, "false");

                SendLogFilesDialog.EMail1 = eMail1;
                SendLogFilesDialog.EMail2 = eMail2;
                SendLogFilesDialog.EMail1Selected = eMail1Selected.ToLower() == "true";
                SendLogFilesDialog.EMail2Selected = eMail2Selected.ToLower() == "true";
                SendLogFilesDialog.Betreff = $"Log-Dateien {AppName} {LicenseCompany} {DateTime.Now:yyyy_MM_dd}";

                if (!await SendLogFilesDialog.ShowSendLogFilesDialog(AppCommon.MainRoot))
                {
                    return;
                }

                _localSettingsService.SetBoolValue(SendLogEmail1Setting, SendLogFilesDialog.EMail1Selected);
                _localSettingsService.SetBoolValue(SendLogEmail2Setting, SendLogFilesDialog.EMail2Selected);

                // An unselected address is cleared, and SendServiceMail treats an empty address as
                // success without sending, so an unselected address never shows an error message.
                if (!SendLogFilesDialog.EMail1Selected)
                {
                    eMail1 = string.Empty;
                }

                if (!SendLogFilesDialog.EMail2Selected)
                {
                    eMail2 = string.Empty;
                }

                Log.Information("Aktuelle Log-Dateien werden per E-Mail verschickt!");

                // If building the zips fails, the list is empty and the mails go out without
                // attachments.
                var zipFilePathes = GetZipFilesPathes();
                var success = true;

                if (!SendServiceMail(zipFilePathes.ToArray(), eMail1, SendLogFilesDialog.Betreff, SendLogFilesDialog.Text))
                {
                    await ShowMessage("Fehler", "Die aktuellen Log-Dateien konnten nicht an " + eMail1 + " versendet werden!", "Schließen");
                    success = false;
                }

                if (!SendServiceMail(zipFilePathes.ToArray(), eMail2, SendLogFilesDialog.Betreff, SendLogFilesDialog.Text))
                {
                    await ShowMessage("Fehler", "Die aktuellen Log-Dateien konnten nicht an " + eMail2 + " versendet werden!", "Schließen");
                    success = false;
                }

                if (success)
                {
                    await ShowMessage("Versendet", "Die aktuellen Log-Dateien wurden erfolgreich versendet.", "Schließen");
                }

                // Only the zip paths are deleted here; a failed send does not skip this step.
                DeleteZipFiles(zipFilePathes);
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Versenden der Log-Dateien.");
            }
        }

        private void DeleteZipFiles(List<string> zipFilePathes)
        {
            foreach (var path in zipFilePathes)
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Writes two zip files, one of the local .log files and one of the system log, into a
        /// per-day folder under the temp path, e.g.
        /// ...\SolmeRo\20240131\LocalLog_20240131093015.zip, and returns their paths in that order.
        /// </summary>
        private List<string> GetZipFilesPathes()
        {
            try
            {
                var retVal = new List<string>();

                var tmpPath = Path.Combine(Path.GetTempPath(), "SolmeRo", DateTime.Now.ToString("yyyyMMdd"));
                var zipFileName = Path.Combine(tmpPath,
                    $"{"LocalLog_"}{DateTime.Now.ToString("yyyyMMddhhmmss")}.zip");

                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                }

                CompressLocalLogsToZipFile(zipFileName);
                retVal.Add(zipFileName);

                zipFileName = Path.Combine(tmpPath,
                    $"{"SystemLog_"}{DateTime.Now.ToString("yyyyMMddhhmmss")}.zip");

                CompressSystemLogsToZipFile(zipFileName);
                retVal.Add(zipFileName);

                return retVal;
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Erzeugen der LogFile-Dateien.");
                // An error while creating the folder or zips yields an empty list, which SendLog
                // still mails and deletes.
                return new List<string>();
            }
        }

        /// <summary>
        /// Returns true when the address is empty so callers can pass a deselected address
        /// unchecked; otherwise it sends the attachments and returns false, after logging, on any
        /// failure.
        /// </summary>
        private bool SendServiceMail(string[] zipFilePathes, string email, string betreff, string textMsg)
        {
            try
            {
                if (String.IsNullOrEmpty(email))
                {
                    return true;
                }
                var sender = "logfile@SolmeRo.example";
                var receiver = email;
                var betreffMail = betreff;
                // The body starts with app, company, user, license id and instance id so the
                // support side can match the logs, followed by the text typed in the dialog.
                var textMsgMail =
                    $"Die aktuelle Log-Datei, App:{AppName}, Firma:{LicenseCompany}, Name:{LicenseName}, Lizenz-ID:{_licenseService.LicenseId}, Instanz-ID:{_licenseService.InstanceId}";
                textMsgMail += Environment.NewLine;
                textMsgMail += textMsg;

                var message = new MimeMessage();

                message.From.Add(new MailboxAddress("", sender));
                message.To.Add(new MailboxAddress("", receiver));
                // The sending address gets a copy of each mail.
                message.Cc.Add(new MailboxAddress("", sender));

                message.Subject = betreffMail;

                var builder = new BodyBuilder();
                builder.TextBody = textMsgMail;

                foreach (var path in zipFilePathes)
                {
                    builder.Attachments.Add(path);
                }

                message.Body = builder.ToMessageBody();

                using var client = new SmtpClient();
                client.Connect("smtp.strato.com", 587, SecureSocketOptions.StartTls);
                client.Authenticate(sender, "<SMTP_PASSWORD>");
                client.Send(message);
                client.Disconnect(true);

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Senden der LogFile-EMail.");
                return false;
            }
        }

        /// <summary>
        /// Zips every .log file in the app data directory, oldest creation time first, one entry
        /// per file; errors are logged and leave no zip written.
        /// </summary>
        private static void CompressLocalLogsToZipFile(string zipFilePath)
        {
            try
            {
                var logList = Directory.GetFiles(AppCommon.AppDataDirectory, "*.log").ToList()
                    .OrderBy(f => File.GetCreationTime(f));

                using var compressedStream = new MemoryStream();
                // The archive leaves the memory stream open and is disposed in its own block so
                // its directory is written before ToArray reads the finished bytes below.
                using (var archive = new ZipArchive(compressedStream, ZipArchiveMode.Create, true))
                {
                    foreach (var logPath in logList)
                    {
                        var entry = archive.CreateEntry(Path.GetFileName(logPath));
                        // FileShare.ReadWrite lets the file be read while the logger still has it
                        // open for writing.
                        using var fileStream = File.Open(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        using var streamReader = new StreamReader(fileStream, Encoding.UTF8);
                        var sourceFileContent = streamReader.ReadToEnd();
                        var targetdata = Encoding.UTF8.GetBytes(sourceFileContent);
                        using var zipStream = entry.Open();
                        zipStream.Write(targetdata, 0, targetdata.Length);
                    }
                }

                File.WriteAllBytes(zipFilePath, compressedStream.ToArray());
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Erzeugen der LocalLog-Zip-Datei.");
            }
        }

        /// <summary>
        /// Writes the system log entries as one text line each into a .log file next to the zip,
        /// then zips that file the same way as the local logs.
        /// </summary>
        private void CompressSystemLogsToZipFile(string zipFilePath)
        {
            try
            {
                var fileLog = Path.Combine(Path.GetDirectoryName(zipFilePath),
                    $"{"SystemLog_"}{DateTime.Now:yyyyMMddhhmmss}.log");

                var systemLog = _sysLogService.GetLog();
                var stbLog = new StringBuilder();
                foreach (var sysLog in systemLog)
                {
                    stbLog.AppendLine(
                        $"{sysLog.Created} [{sysLog.EventLevel}] Typ:{sysLog.EventType}: {sysLog.Message} AppUser:{sysLog.AppUser} WinUser:{sysLog.WindowsUser} ACK:{sysLog.Acknowledged} Details:{sysLog.Details}");
                }

                File.WriteAllText(fileLog, stbLog.ToString());

                using var compressedStream = new MemoryStream();
                using (var archive = new ZipArchive(compressedStream, ZipArchiveMode.Create, true))
                {
                    var entry = archive.CreateEntry(Path.GetFileName(fileLog));

                    using var fileStream = File.Open(fileLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using var streamReader = new StreamReader(fileStream, Encoding.UTF8);
                    var sourceFileContent = streamReader.ReadToEnd();
                    var targetdata = Encoding.UTF8.GetBytes(sourceFileContent);

                    using var zipStream = entry.Open();
                    zipStream.Write(targetdata, 0, targetdata.Length);
                }

                File.WriteAllBytes(zipFilePath, compressedStream.ToArray());
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Erzeugen der SystemLog-Zip-Datei.");
            }
        }

        /// <summary>
        /// Shows the log file with the newest creation time; if the directory holds no .log file,
        /// Last() throws and the calling commands do not catch it.
        /// </summary>
        private void LoadLogFile()
        {
            var logFile = Directory.GetFiles(AppCommon.AppDataDirectory, "*.log").ToList().OrderBy(f => File.GetCreationTime(f)).Last();
            LogFileName = Path.GetFileName(logFile);
            using var fileStream = File.Open(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var streamReader = new StreamReader(fileStream, Encoding.UTF8);
            LogFileContent = streamReader.ReadToEnd();
        }

        [RelayCommand]
        private void ReloadLocalLog()
        {
            LoadLogFile();
        }

        /// <summary>
        /// Set while ReloadSystemLog replaces the filter lists, so the change hooks it triggers do
        /// not rebuild SysLogList with a half-updated filter.
        /// </summary>
        private bool _systemLogLoading;

        [RelayCommand]
        private void ReloadSystemLog()
        {
            _systemLogLoading = true;
            try
            {
                _fullSysLog = _sysLogService.GetLog();

                var eventTypes = _fullSysLog.Select(obj => obj.EventType).Distinct().ToList();

                var currentTypFilter = CurrentTypFilter;
                var newTypFilter = new List<string> { "Alle" };
                newTypFilter.AddRange(eventTypes);

                // Replacing the list and resetting to "Alle" first means a type that vanished from
                // the log falls back to no filter; e.g. a chosen "Login" is restored only if some
                // entry still has that type.
                TypFilter = newTypFilter;
                CurrentTypFilter = TypFilter[0];
                if (!string.IsNullOrEmpty(currentTypFilter) && currentTypFilter != TypFilter[0] &&
                    newTypFilter.Contains(currentTypFilter))
                {
                    CurrentTypFilter = currentTypFilter;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _systemLogLoading = false;
            }

            SetFilteredSysLog();
        }

        [RelayCommand]
        private async Task ShowAdminTools()
        {
            if (AdminToolsAsync == null)
            {
                return;
            }
            await AdminToolsAsync();
        }

        /// <summary>
        /// True only while a task is running and an update is offered; recomputed when the version
        /// service reports a change.
        /// </summary>
        private void SetShowUpdateNotPossible()
        {
            ShowUpdateNotPossible = IsTaskActive && IsUpdateAvailable;
        }

        /// <summary>
        /// Event handlers are routed through ToUiThread before setting bound properties.
        /// </summary>
        private void LicenseChanged(object sender, EventArgs e)
        {
            ToUiThread(() =>
            {
                SetValuesFromLicenseService();

            });
        }

        /// <summary>
        /// Builds the displayed version, e.g. "1.2.3 Beta-2 (Update verfügbar auf 1.3.0)", and
        /// clears the download progress texts when an update is offered so old progress is not
        /// shown.
        /// </summary>
        private void SetVersionInfo()
        {
            var version = _versionService.CurrentAppVersion.ToString();
            if (!String.IsNullOrEmpty(AppCommon.ApplicationBeta))
            {
                version += " Beta-" + AppCommon.ApplicationBeta;
            }

            if (_versionService.IsUpdateAvailable)
            {
                version = version + " (Update verfügbar auf " + _versionService.AvailableVersion!.Version + ")";
                IsUpdateAvailable = true;
                Totalsize = "";
                Bytesread = "";
            }
            else
            {
                IsUpdateAvailable = false;
            }

            VersionInfo = version;
        }

        private void UpdateAvailableChanged(object sender, EventArgs e)
        {
            ToUiThread(() =>
            {
                SetVersionInfo();
                SetShowUpdateNotPossible();
            });
        }

        /// <summary>
        /// Receives raw byte counts from the version service during the download; a null total
        /// means the size is unknown and is shown as "n/a".
        /// </summary>
        private void UpdateDownloadProgressChanged(long bytesread, long? totalsize)
        {
            ToUiThread(() =>
            {
                ShowDownloadProgress(bytesread, totalsize);
            });
        }

        private void ShowDownloadProgress(long bytesread, long? totalsize)
        {
            Bytesread = FormatBytes(bytesread);
            if (totalsize != null)
            {
                Totalsize = FormatBytes(totalsize.Value);
            }
            else
            {
                Totalsize = "n/a";
            }
        }

        /// <summary>
        /// Copies all license fields into bound properties; Features keeps its old text when the
        /// license has none, and any exception is swallowed, which can leave later fields
        /// unchanged.
        /// </summary>
        private void SetValuesFromLicenseService()
        {
            try
            {
                Expiration = _licenseService.Expiration.ToString("dd.MM.yyyy");
                LicenseStatus = _licenseService.Type;
                LicenseName = _licenseService.User;
                LicenseEMail = _licenseService.EMail;
                LicenseCompany = _licenseService.Company;
                Copyright = $"© {DateTime.Now:yyyy} {CopyRightName}";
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

        private const string CopyRightName = "SolmeRo.example";

        /// <summary>
        /// The unfiltered system log from the last reload; SetFilteredSysLog always reads from here
        /// and never queries the service.
        /// </summary>
        private List<SystemLog> _fullSysLog;

        /// <summary>
        /// Called by the generated property setter; shows the details of the selected entry or
        /// clears them when nothing is selected.
        /// </summary>
        partial void OnCurrentSysLogChanged(SystemLog? value)
        {
            if (value == null)
            {
                CurrentDetailsText = string.Empty;
                return;
            }

            CurrentDetailsText = value.Details;
        }

        partial void OnCurrentLevelFilterChanged(string value)
        {
            SetFilteredSysLog();
        }

        partial void OnCurrentTypFilterChanged(string value)
        {
            SetFilteredSysLog();
        }

        /// <summary>
        /// Sorts newest first, then applies the type filter and a level threshold: "ERROR" keeps
        /// errors only, "INFO" keeps errors and infos, and "DEBUG" keeps everything.
        /// </summary>
        private void SetFilteredSysLog()
        {
            try
            {
                // Does nothing before the first reload, on an empty log, or while ReloadSystemLog
                // is swapping the filter lists.
                if (_fullSysLog == null || _fullSysLog.Count < 1 || _systemLogLoading)
                {
                    return;
                }

                var retVal = _fullSysLog.OrderByDescending(sl => sl.Created).ToList();

                if (CurrentTypFilter != TypFilter[0])
                {
                    retVal = retVal.Where(sl => sl.EventType == CurrentTypFilter).ToList();
                }

                if (CurrentLevelFilter == "ERROR")
                {
                    retVal = retVal.Where(sl => sl.EventLevel == "ERROR").ToList();
                }

                if (CurrentLevelFilter == "INFO")
                {
                    retVal = retVal.Where(sl => sl.EventLevel == "ERROR" || sl.EventLevel == "INFO").ToList();
                }

                SysLogList = retVal;
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim filtern der SystemLog-Liste.");
            }
        }

        /// <summary>
        /// Administrator only; after confirmation it marks all errors acknowledged in the service
        /// and reloads so the list shows the new acknowledged state.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAcknowledgeAllErrors))]
        private async Task AcknowledgeAllErrors()
        {
            var result1 = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Alle Fehler im System-Log quittieren?");
            if (!result1.HasValue)
            {
                return;
            }
            _sysLogService.AcknowledgeAllErrors();
            ReloadSystemLog();
        }

        private bool CanAcknowledgeAllErrors()
        {
            return IsAdmin;
        }
    }
}
