/*
 * Connects the purchasing application to the shared AppCommon framework. The constructor
 * subscribes handlers to AppCommon's startup, login, menu and window events, then calls Setup and
 * Init. The handlers share state through private fields and depend on one another's order.
 * GetDatabaseName stores the tenant service, AfterDbStorageInit fills the settings, user and
 * license services, and the menu, role and login handlers use those fields afterwards.
 * AfterUserLogin then runs the per-session work: the single-instance check, the background
 * transfer, the supplier import, path fixes and the update check.
 */
using Autofac;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitor.BL.Transfer;
using EinkaufsMonitorBL.Transfer.EMail;
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitor.Misc;
using EinkaufsMonitor.ViewModels;
using EinkaufsMonitor.Views;
using EinkaufsMonitor.Views.Controls;
using EinkaufsMonitor.Views.Dialog;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.Common.Data;
using SolmeRo.CommonBL.Services.License;
using SolmeRo.CommonBL.Helper;
using SolmeRo.Common.Updater;
using SolmeRo.Common.ViewModels;
using SolmeRo.Common.Views;
using IniParser;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EinkaufsMonitor
{

    public partial class App : Microsoft.UI.Xaml.Application
    {
        /// <summary>
        /// Role names are stored in each user's UserRoles as one semicolon-separated string. They
        /// are checked with substring Contains, so a role matches wherever it appears in that
        /// string. Sachbearbeiter, Projektleiter and Buchhaltung are old names that SetupUserRoles
        /// rewrites to their replacements.
        /// </summary>
        public const string UR_SACHBEARBEITER = "Sachbearbeiter";
        public const string UR_SACHBEARBEITUNG = "Sachbearbeitung";
        public const string UR_PROJEKTLEITER = "Projektleiter";
        public const string UR_PROJEKTLEITUNG = "Projektleitung";
        public const string UR_BUCHHALTUNG = "Buchhaltung";
        public const string UR_ABTLEITUNG = "Abteilungsleitung";
        public const string UR_GESCHAEFTSFUEHRUNG = "Geschäftsführung";
        public const string UR_RECHNUNGSEINGANG = "Rechnungseingang";
        public const string UR_LS_ERFASSUNG = "Lieferscheinerfassung";
        /// <summary>
        /// Filled at different points: _mandantenService in GetDatabaseName, _settingService in
        /// EnsureSettings, _userService and _licenseService at the end of AfterDbStorageInit, and
        /// _transferBackgroudService in SetupBackgroundServices. Handlers that read a field before
        /// its setter has run will find null.
        /// </summary>
        private ISettingsService _settingService;
        private IBackgroundTransferService _transferBackgroudService;
        private IUserService _userService;
        private IMandantenService _mandantenService;
        private ILicenseService _licenseService;
        /// <summary>
        /// Database name used when no tenant directory exists, so no tenant dialog is shown.
        /// </summary>
        private const string EM_DEFAULT_DBNAME = "EinkaufsMonitor";
        /// <summary>
        /// Named mutex that keeps one instance per machine. CheckSingleInstance tries to take it
        /// without waiting, and shell_Closed releases it.
        /// </summary>
        private static readonly Mutex mutex = new(true, "{8C125607-E9D5-4DC0-9D08-116C5EE6A221}");
        /// <summary>
        /// Menu texts are used twice: to register the items and to find them again by their Content
        /// string for visibility changes. Both uses must keep the same text or the lookup finds
        /// nothing.
        /// </summary>
        private static readonly string _menuTextLieferanten = "Lieferanten";
        private const string MENU_TEXT_LS_ERFASSUNG = "Lieferschein-Erfassung";
        private const string MENU_TEXT_RECHNUNGSEINGANG = "Rechnungseingang";
        private const string MENU_TEXT_RECHNUNGSPRUEFUNG = "Rechnungsprüfung";
        /// <summary>
        /// Feature names passed to the license service. FEATURE_MATERIALBUCHUNG also serves as the
        /// menu text of its page.
        /// </summary>
        private const string FEATURE_LS_ERFASSUNG = "LieferscheinErfassung";
        private const string FEATURE_MATERIALBUCHUNG = "Materialbuchung";

        /// <summary>
        /// Handlers are attached before AppCommon.Setup and Init so the framework can raise them
        /// during its own startup.
        /// </summary>
        public App()
        {
            AppInitParameter initParameter = new AppInitParameter();
            initParameter.AppName = AppInfo.AppName;
            initParameter.AppVersion = new Version(AppInfo.AppVersion);
            initParameter.AppGuid = new Guid(AppInfo.AppGuid);
            initParameter.AppBeta = AppInfo.AppBeta;
            AppCommon.AfterDbStorageInit += AfterDbStorageInit;
            AppCommon.GetDatabaseName += GetDatabaseName;
            AppCommon.AfterUserLogin += AfterUserLogin;
            AppCommon.AfterUserLoginAsync += AfterUserLoginAsync;
            AppCommon.OnSetupContainer += OnSetupContainer;
            AppCommon.OnAppWindowClosing += OnAppWindowClosing;
            AppCommon.SetupUserRoles += SetupUserRoles;
            AppCommon.OnSetupMenuItems += SetupMenuItems;
            AppCommon.OnHandleAdminMenuItems += OnHandleAdminMenuItems;
            AppCommon.Setup(initParameter);
            AppCommon.Init();

            // The WebView2 environment variables must be set before any WebView2 control is
            // created, so this runs ahead of InitializeComponent and before any page loads.
            InitWebView2();
            this.InitializeComponent();
        }

        /// <summary>
        /// Launch handling is left entirely to AppCommon, which then raises the events subscribed
        /// in the constructor.
        /// </summary>
        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            AppCommon.OnLaunched(args);
        }

        /// <summary>
        /// Resolves the tenant service and keeps it in the field that AfterDbStorageInit,
        /// CheckForKwpDbConnectionSetupAsync and HandleUpdateFromSharedFolder read later. Without a
        /// tenant directory the fixed default name is returned. Otherwise the tenant dialog is
        /// awaited first, and the name is then taken from the service, so it reflects the tenant
        /// chosen there.
        /// </summary>
        private async Task<string> GetDatabaseName()
        {
            _mandantenService = AppCommon.Container.Resolve<IMandantenService>();
            var hasMandanten = await _mandantenService.MandantenDirectoryExists();
            if (!hasMandanten)
            {
                return EM_DEFAULT_DBNAME;
            }
            await _mandantenService.ShowMandantenDialog();
            return _mandantenService.GetEmDatabaseName();
        }

        /// <summary>
        /// Contains no await, so the admin role assignment runs synchronously within the returned
        /// task.
        /// </summary>
        private async Task AfterUserLoginAsync()
        {
            // First Admin User
            HandleFirstAdminUserCreated();
        }

        /// <summary>
        /// Shows the supplier menu item only to admins. If the item is not registered,
        /// FirstOrDefault returns null and nothing changes.
        /// </summary>
        private void OnHandleAdminMenuItems(object sender, OnHandleAdminMenuItemsEventArgs e)
        {
            var lieferantView = AppCommon.Shell.GetNavigationViewItems()
                .FirstOrDefault(i => i.Content.ToString() == _menuTextLieferanten);
            if (lieferantView != null)
            {
                lieferantView.Visibility = e.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses _licenseService, so AfterDbStorageInit must already have run.
        /// Lieferschein-Erfassung depends only on its feature flag, while Materialbuchung also
        /// needs a valid license. Preiskontrolle can come from the license or from the INI file.
        /// The remaining pages are always registered.
        /// </summary>
        private void SetupMenuItems(object sender, OnSetupMenuItemsEventArgs e)
        {
            AppCommon.Shell.RegisterMenuItemFromSymbol("Daten", $"{AppInfo.AppNamespace}.Views.BelegDataPage", Symbol.Calendar, false);
            if (_licenseService.IsFeatureActive(FEATURE_LS_ERFASSUNG))
            {
                AppCommon.Shell.RegisterMenuItemFromSymbol(MENU_TEXT_LS_ERFASSUNG, $"{AppInfo.AppNamespace}.Views.LieferscheinErfassungPage", Symbol.Document, false);
            }
            AppCommon.Shell.RegisterMenuItemFromSymbol("Beleg-Erfassung", $"{AppInfo.AppNamespace}.Views.BelegErfassungPage", Symbol.Scan, false);
            AppCommon.Shell.RegisterMenuItemFromSymbol(MENU_TEXT_RECHNUNGSEINGANG, $"{AppInfo.AppNamespace}.Views.RechnungsEingangPage", Symbol.Add, false);
            AppCommon.Shell.RegisterMenuItemFromSymbol(MENU_TEXT_RECHNUNGSPRUEFUNG, $"{AppInfo.AppNamespace}.Views.InvoiceControlPage", Symbol.Accept, false);
            if (GetPreiskontrolleEnabled())
            {
                AppCommon.Shell.RegisterMenuItemFromSymbol("Preiskontrolle", $"{AppInfo.AppNamespace}.Views.PreiskontrollePage", Symbol.Shop, false);
            }
            var isMaterialbuchungFeatureActive = _licenseService.IsFeatureActive(FEATURE_MATERIALBUCHUNG);
            if (_licenseService.IsLicenseValid && isMaterialbuchungFeatureActive)
            {
                AppCommon.Shell.RegisterMenuItemFromSymbol(FEATURE_MATERIALBUCHUNG, $"{AppInfo.AppNamespace}.Views.MaterialbuchungPage", Symbol.Paste, false);
            }
            // The supplier item is the only one registered with the last argument true.
            // OnHandleAdminMenuItems later finds it by _menuTextLieferanten.
            AppCommon.Shell.RegisterMenuItemFromSymbol(_menuTextLieferanten, $"{AppInfo.AppNamespace}.Views.GhMasterDetailPage", Symbol.Street, true);
        }

        /// <summary>
        /// The license path needs two things: some feature name that contains "Preiskontrolle" as a
        /// substring, and a valid license. Otherwise the INI setting file is consulted. Only the
        /// exact value "1" under [Features] Preiskontrolle enables the page, so "true" or "yes" do
        /// not. Any exception while reading, for example a missing file, yields false instead of
        /// stopping menu setup.
        /// </summary>
        private bool GetPreiskontrolleEnabled()
        {
            if (_licenseService.Features != null && _licenseService.Features.Any(f => f.Contains("Preiskontrolle")) && _licenseService.IsLicenseValid)
            {
                return true;
            }

            var settingFile = AppCommon.GetSettingFilePath();
            var parser = new FileIniDataParser();
            try
            {
                var iniData = parser.ReadFile(settingFile);
                return iniData["Features"]["Preiskontrolle"] == "1";
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a role migration over every user, then registers the list of available roles with
        /// the user service.
        /// </summary>
        private void SetupUserRoles(object sender, EventArgs e)
        {
            var userAccess = AppCommon.DataStorage.GetGenericAccess<User>();
            var allUser = userAccess.GetWhere(u => true);
            var licenseService = AppCommon.Container.Resolve<ILicenseService>();

            // Ersetzen der alten Rollen
            var licenseCount = licenseService.Count;
            foreach (var user in allUser)
            {
                // With fewer than 3 licenses, every user gets Rechnungseingang appended if it is
                // not already present. Splitting an empty string yields one empty entry, so ""
                // becomes ";Rechnungseingang". "Sachbearbeiter" becomes
                // "Sachbearbeiter;Rechnungseingang", and the rename below then gives
                // "Sachbearbeitung;Rechnungseingang".
                if (licenseCount < 3)
                {
                    if (user.UserRoles == null)
                    {
                        user.UserRoles = string.Empty;
                    }
                    if (!user.UserRoles.Contains(UR_RECHNUNGSEINGANG))
                    {
                        var roles = user.UserRoles.Split(';').ToList();
                        roles.Add(UR_RECHNUNGSEINGANG);

                        user.UserRoles = string.Join(";", roles);
                        userAccess.Save(user);
                    }
                }
                // Ersetzen der alten Rollennamen
                if (!string.IsNullOrEmpty(user.UserRoles))
                {
                    user.UserRoles = user.UserRoles.Replace(UR_BUCHHALTUNG, UR_ABTLEITUNG);
                    user.UserRoles = user.UserRoles.Replace(UR_PROJEKTLEITER, UR_PROJEKTLEITUNG);
                    user.UserRoles = user.UserRoles.Replace(UR_SACHBEARBEITER, UR_SACHBEARBEITUNG);
                    userAccess.Save(user);
                }
            }
            var userService = AppCommon.Container.Resolve<IUserService>();
            // The order of this list is the order handed to InitUserRoles. When the Lieferschein
            // feature is active, its role is inserted at position 0 ahead of the rest.
            List<string> allRoles = new List<string>() { UR_RECHNUNGSEINGANG, UR_SACHBEARBEITUNG, UR_PROJEKTLEITUNG, UR_ABTLEITUNG, UR_GESCHAEFTSFUEHRUNG };
            if (licenseService.IsFeatureActive(FEATURE_LS_ERFASSUNG))
            {
                allRoles.Insert(0, UR_LS_ERFASSUNG);
            }
            userService.InitUserRoles(allRoles);
        }

        /// <summary>
        /// While a background import or export is running, closing is cancelled and a status text
        /// is shown. A subscription to TaskActiveChanged clears that text once the task ends, and
        /// the user must close again. With no active task, the background task is stopped and
        /// closing proceeds. If login never resolved the service, the window simply closes.
        /// </summary>
        private void OnAppWindowClosing(object sender, Microsoft.UI.Windowing.AppWindowClosingEventArgs args)
        {
            if (_transferBackgroudService is not null)
            {
                if (_transferBackgroudService.TaskActive)
                {
                    var infoService = AppCommon.Container.Resolve<ExtraStatusBarViewModel>();
                    infoService.InfoText = "Anwendung wird nicht geschlossen, Import/Export aktiv!";
                    _transferBackgroudService.TaskActiveChanged += StatusInfoTaskActiveChanged;
                    args.Cancel = true;
                    return;
                }
                _transferBackgroudService.StopBackgroundTask();
            }
            args.Cancel = false;
        }

        /// <summary>
        /// Points WebView2 at a runtime shipped in a "FixedRuntime" folder beside the executable.
        /// Browser data goes to a WebViewUserData folder under the application data directory,
        /// which is created if missing.
        /// </summary>
        private void InitWebView2()
        {
            // WebView2 Runtime Directory ermitteln
            var runtimeDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixedRuntime");

            // WebView2 User Data Directory auf ein persistentes, menschenlesbares Verzeichnis legen
            var userDataDir = Path.Combine(AppCommon.AppDataDirectory, "WebViewUserData");
            if (!Directory.Exists(userDataDir))
            {
                Directory.CreateDirectory(userDataDir);
            }
            Log.Information("WebView2 Runtime Verzeichnis [" + runtimeDir + "]");

            Environment.SetEnvironmentVariable("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER", runtimeDir);
            Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", userDataDir);
        }

        /// <summary>
        /// Unsubscribes first so the handler runs only once per cancelled close. The event may
        /// arrive on a background thread, so the status text is cleared through the main window's
        /// DispatcherQueue.
        /// </summary>
        private void StatusInfoTaskActiveChanged(object sender, EventArgs args)
        {
            // Jetzt wurde der Transfer-Task beendet
            _transferBackgroudService.TaskActiveChanged -= StatusInfoTaskActiveChanged;
            // Enstzprechender Thread!
            AppCommon.MainRoot.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
            {
                var infoService = AppCommon.Container.Resolve<ExtraStatusBarViewModel>();
                infoService.InfoText = string.Empty;
            });
        }

        /// <summary>
        /// Every registration is SingleInstance, so every Resolve of a type returns the same
        /// object. For example, the ExtraStatusBarViewModel that OnAppWindowClosing writes to is
        /// the one that StatusInfoTaskActiveChanged clears.
        /// </summary>
        private void OnSetupContainer(object sender, OnSetupContainerEventArgs e)
        {
            var builder = e.Builder;
            builder.RegisterType<EinkaufsMonitorBL.Services.GHServiceLocalDb>().As<EinkaufsMonitorBL.Services.IGHService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Data.KWP.Data.KwpDataService>().As<EinkaufsMonitorBL.Data.KWP.Data.IKwpDataService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Services.BelegDbService>().As<EinkaufsMonitorBL.Services.IBelegDbService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitor.Services.BackgroundTransferService>().As<EinkaufsMonitor.BL.Transfer.IBackgroundTransferService>().SingleInstance();
            // The tenant dialog is handed in with the drive letter and the exit, before the first use (GetDatabaseName).
            builder.RegisterType<EinkaufsMonitorBL.Mandanten.MandantenService>().As<EinkaufsMonitorBL.Mandanten.IMandantenService>()
                .OnActivated(a => a.Instance.SetApplicationContext(AppCommon.KwpDriveLetter, AppCommon.KillApp,
                    (mandanten, letzterIndex) => AppCommon.MainRoot.ShowMandantenDialogAsync(mandanten, letzterIndex)))
                .SingleInstance();
            builder.RegisterType<KwpErService>().As<IKwpErService>().SingleInstance();
            builder.RegisterType<KwpDataToBstLager>().As<IKwpDataToBstLager>().SingleInstance();
            builder.RegisterType<KwpBestellungAbgleichService>().As<IKwpBestellungAbgleichService>().SingleInstance();
            builder.RegisterType<KwpLieferungBuchungService>().As<IKwpLieferungBuchungService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Services.FeatureGate.FeatureGateService>().As<EinkaufsMonitorBL.Services.FeatureGate.IFeatureGateService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Services.LieferantenService>().As<EinkaufsMonitorBL.Services.ILieferantenService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Transfer.ImportFileService>().As<EinkaufsMonitorBL.Transfer.IImportFileService>().SingleInstance();
            builder.RegisterType<EmailService>().As<IEmailService>().SingleInstance();
            builder.RegisterType<EmailSendService>().As<IEmailSendService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Transfer.DailyMailNotificationService>().As<EinkaufsMonitorBL.Transfer.IDailyMailNotificationService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Transfer.FTP.FTPService>().As<EinkaufsMonitorBL.Transfer.FTP.IFTPService>().SingleInstance();
            // Registered AsSelf, so it is resolved by its concrete type rather than an interface.
            builder.RegisterType<EinkaufsMonitorBL.Transfer.DownloadService>().AsSelf().SingleInstance();
            builder.RegisterType<MicrosoftIdentityHandler>().As<IMicrosoftIdentityHandler>().SingleInstance();
            builder.RegisterType<MicrosoftIdentiyTokenCacheHelper>().As<IMicrosoftIdentiyTokenCacheHelper>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.UGL.Processor.UglProcessService>().As<EinkaufsMonitorBL.UGL.Processor.IUglProcessService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Import.KostentraegerAnalyserService>().As<EinkaufsMonitorBL.Import.IKostentraegerAnalyserService>().SingleInstance();
            builder.RegisterType<EmailPrepareService>().As<IEmailPrepareService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitor.Services.BestellungErzeugenService>().As<EinkaufsMonitor.Services.IBestellungErzeugenService>().SingleInstance();
            builder.RegisterType<EinkaufsMonitor.Services.BelegVersandService>().As<EinkaufsMonitor.Services.IBelegVersandService>().SingleInstance();
            // Settings
            builder.RegisterType<EinkaufsMonitor.Setting.TransferSettingHandler>().As<ISettingHandler>().SingleInstance();
            // All four setting handlers share the ISettingHandler service. EnsureSettings resolves
            // IEnumerable<ISettingHandler> to receive each of them.
            builder.RegisterType<EinkaufsMonitor.Setting.BelegErfassung.BelegErfassungSettingsHandler>().As<ISettingHandler>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Data.KWP.Settings.KwpSettingHandler>().As<ISettingHandler>().SingleInstance();
            builder.RegisterType<EinkaufsMonitorBL.Data.HT.EmSettingHandler>().As<ISettingHandler>().SingleInstance();
            // Views
            builder.RegisterType<GhMasterDetailViewModel>().AsSelf().SingleInstance();
            // View models are singletons too, so a page keeps its view model state when navigated
            // away from and back.
            builder.RegisterType<BelegDataViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<PreiskontrolleViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<MaterialbuchungViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<BelegErfassungViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<InvoiceControlViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<RechnungsEingangViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<LieferscheinErfassungViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<RechnungsPruefungViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<LieferscheinPruefungViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<ExtraStatusBarViewModel>().AsSelf().SingleInstance();
        }

        /// <summary>
        /// The single-instance check comes first because it may end the app before any service
        /// starts. CheckForPossibleAppPathAsync must run before EnsureBelegDirectoryAsync and
        /// HandleUpdateFromSharedFolder, since both read the data directory it may re-root.
        /// Registering shell_Closed ties the release of the mutex to the main window's closing.
        /// </summary>
        private async Task AfterUserLogin()
        {
            await CheckSingleInstance();
            // Background-Service
            SetupBackgroundServices();

            SetupLieferanten();

            SetupAboutPageExtraFunctions();
            await CheckForPossibleAppPathAsync();
            await EnsureBelegDirectoryAsync();
            AppCommon.Shell.AddExtraStatusBarControl(new ExtraStatusBarUserControl());
            AppCommon.Shell.Closed += shell_Closed;
            await HandleUpdateFromSharedFolder();

            // Lieferanten
            LoadLieferantenInfos();
        }

        /// <summary>
        /// Runs on the thread pool without being awaited, so login finishes before the supplier
        /// infos arrive. Exceptions are only logged.
        /// </summary>
        private static void LoadLieferantenInfos()
        {
            Task.Run(() =>
            {
                try
                {
                    SelectLieferanten.GetLieferantenInfos();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Fehler beim Lieferantenabruf (App-Start)");
                }
            });
        }

        /// <summary>
        /// With a tenant, the data directory setting points inside the tenant's folder, so its
        /// parent is used. For example, "P:\Daten\MandantA" becomes "P:\Daten". Any failure,
        /// including an empty setting, is logged and startup continues.
        /// </summary>
        private async Task HandleUpdateFromSharedFolder()
        {
            try
            {
                var settingKey = EinkaufsMonitorBL.Data.HT.EmKeys.DatenVerzeichnis;
                var datenVerzeichnis = _settingService.GetValue(settingKey, "");
                if (_mandantenService.CurrentMandant != null)
                {
                    var di = new DirectoryInfo(Path.GetDirectoryName(datenVerzeichnis));
                    datenVerzeichnis = di.FullName;
                }
                await LocalUpdateHandler.Handle(datenVerzeichnis);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Fehler bei der Prüfung auf lokales Update.");
            }
        }

        /// <summary>
        /// Falls als einziger Benutzer der Admin angelegt wird (Initialisierung),
        /// diesem die Rechte für die Geschäftsführung einräumen.
        /// </summary>
        private void HandleFirstAdminUserCreated()
        {
            // Resolves the user service lazily because this can run before AfterDbStorageInit has
            // set the field. The role assignment overwrites any existing roles rather than
            // appending to them.
            try
            {
                if (_userService == null)
                {
                    _userService = AppCommon.Container.Resolve<IUserService>();
                }
                if (AppCommon.NewAdminUserCreated)
                {
                    // FirstOrDefault(u => true) takes whichever user the service returns first.
                    // That is the admin only because it is the sole user at this point.
                    var adminUser = _userService.GetAllUser().FirstOrDefault(u => true);
                    // Die Admin-Rechte mitgeben:
                    if (adminUser != null)
                    {
                        adminUser.UserRoles = App.UR_GESCHAEFTSFUEHRUNG + ";" + UR_RECHNUNGSEINGANG;
                        _userService.Save(adminUser);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler bei der Einstellung des Administrator-Users.");
            }
        }

        /// <summary>
        /// sicherstellen dass die Verzeichnisse für die Ablage der Erfassungsdaten vorhanden sind.
        /// </summary>
        private async Task EnsureBelegDirectoryAsync()
        {
            // Starts as an empty string so the error message can still be built when
            // GetBelegErfassungDirectory itself throws. A failure shows a modal dialog but does
            // not stop the login sequence.
            var directory = string.Empty;
            try
            {
                directory = GetBelegErfassungDirectory();
                FileEx.EnsureDirectoryExists(directory);
            }
            catch (System.Exception ex)
            {
                _ = ex;
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler",
                       $"Das Verzeichnis für die Belegerfassung {directory} kann nicht erstellt werden, "
                      + "Einstellungen prüfen!");
            }
        }

        /// <summary>
        /// Verzeichnisnamen der Belegerfassung "Erfassung" wird aus dem Setting für FolderMonitoring-Verzeichnis abgeleitet.
        /// </summary>
        /// <returns>Wenn keine Einstellung für FolderMonitoring abgelegt wurde, gibt es auch keinen Vorschlag für den Verzeichnispfad</returns>
        private string GetBelegErfassungDirectory()
        {
            // For example, "P:\EM" gives "P:\EM\Erfassung". An empty setting gives just
            // "Erfassung", a path relative to the current directory.
            return Path.Combine(_settingService.GetValue(EinkaufsMonitorBL.Data.HT.EmKeys.DatenVerzeichnis, ""), "Erfassung");
        }

        /// <summary>
        /// Display-Setting für Lieferschein-Erfassung in Shell einstellen.
        /// </summary>
        private void CurrentUserChanged(object sender, UserLoginArgs e)
        {
            // Subscribed in AfterDbStorageInit. A null new user, as on logout, leaves the menu
            // unchanged.
            try
            {
                if (e.newUser == null)
                {
                    return;
                }

                var lsErfassungMenuItem = AppCommon.Shell.GetNavigationViewItems()
                    .FirstOrDefault(i => i.Content.ToString() == MENU_TEXT_LS_ERFASSUNG);
                if (lsErfassungMenuItem != null)
                {
                    // Admins always see the item. Other users need the role text as a substring of
                    // their UserRoles, and empty or null roles hide it.
                    var isVisible = e.newUser.IsAdmin || (!string.IsNullOrEmpty(e.newUser.UserRoles) && e.newUser.UserRoles.Contains(UR_LS_ERFASSUNG));
                    lsErfassungMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                }
                var rechnungsEingangMenuItem = AppCommon.Shell.GetNavigationViewItems()
                    .FirstOrDefault(i => i.Content.ToString() == MENU_TEXT_RECHNUNGSEINGANG);
                if (rechnungsEingangMenuItem != null)
                {
                    var isVisible = e.newUser.IsAdmin ||
                        (!string.IsNullOrEmpty(e.newUser.UserRoles) && e.newUser.UserRoles.Contains(UR_RECHNUNGSEINGANG));
                    rechnungsEingangMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                }

                var rechnungsPruefungMenuItem = AppCommon.Shell.GetNavigationViewItems()
                    .FirstOrDefault(i => i.Content.ToString() == MENU_TEXT_RECHNUNGSPRUEFUNG);
                if (rechnungsPruefungMenuItem != null)
                {
                    // Rechnungsprüfung is visible to admins and to users with Projektleitung,
                    // Abteilungsleitung or Geschäftsführung. Rechnungseingang alone does not grant
                    // it.
                    var isVisible = e.newUser.IsAdmin ||
                        (!string.IsNullOrEmpty(e.newUser.UserRoles) &&
                         (e.newUser.UserRoles.Contains(UR_PROJEKTLEITUNG) || e.newUser.UserRoles.Contains(UR_ABTLEITUNG) || e.newUser.UserRoles.Contains(UR_GESCHAEFTSFUEHRUNG)));
                    rechnungsPruefungMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                }

                // After visibility changes, no page is selected, so the new user starts from a
                // neutral state.
                AppCommon.Shell.SetNoPageActive();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler in CurrentUserChanged.");
            }
        }

        /// <summary>
        /// Admin-Tool - Dialog-Aufruf einstellen
        /// </summary>
        private void SetupAboutPageExtraFunctions()
        {
            // Hooks this app's admin tools and license order dialog into the shared About view
            // model, which calls these delegates.
            var aboutVm = AppCommon.Container.Resolve<AboutViewModel>();
            aboutVm.AdminToolsAsync = StartAdminToolsAsync;
            aboutVm.ShowOrderDialog = ShowOrderDialogAsync;
        }

        /// <summary>
        /// Returns null when the order dialog is cancelled. Otherwise it copies the values that
        /// OrderLicense holds after the dialog into a result, adding the application name.
        /// </summary>
        private async Task<OrderDialogResult> ShowOrderDialogAsync()
        {
            var dialogResult = await OrderLicense.ShowOrderLicenseDialogAsync(AppCommon.MainRoot);
            if (!dialogResult)
            {
                return null;
            }
            var orderResult = new OrderDialogResult
            {
                Firma = OrderLicense.Firma,
                Name = OrderLicense.UserName,
                Email = OrderLicense.Email,
                Strasse = OrderLicense.Strasse,
                Ort = OrderLicense.Ort,
                Nachricht = OrderLicense.Nachricht,
                UserCount = OrderLicense.UserCount,
                AppName = AppCommon.ApplicationName,
            };
            return orderResult;
        }

        /// <summary>
        /// Opens the tools window without waiting for it to close. The short delay only gives the
        /// caller an awaitable task.
        /// </summary>
        private Task StartAdminToolsAsync()
        {
            var window = new AdminToolsWindow() { Title = "Admin-Tools" };
            window.Activate();
            return Task.Delay(10);
        }

        /// <summary>
        /// Bei der Nutzung des Admin-Centers oder bei dem Setup durch ein MSI.
        /// Übernahme der Daten für die gewünschte Datenbank.
        /// </summary>
        private async Task CheckForKwpDbConnectionSetupAsync()
        {
            // Acts only on the first start after installation, so later manual changes to the KWP
            // connection are not overwritten. It defaults to AppCommon's SQL server values and the
            // database "BNWINS". With a tenant, each of server, database, user and password takes
            // the tenant's value when non-empty, otherwise the default. The password is stored
            // encoded by PasswordHelper in both branches.
            if (!_settingService.FirstStartAfterInstall)
            {
                return;
            }
            var server = AppCommon.SQLServer;
            var user = AppCommon.SQLServerUser;
            var password = AppCommon.SQLServerPassword;
            var database = "BNWINS";
            if (_mandantenService.CurrentMandant != null)
            {
                var s = _mandantenService.CurrentMandant.KwpSqlServer;
                if (string.IsNullOrEmpty(s))
                {
                    s = server;
                }
                _settingService.SetValue(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpDbServer, s, "Standard");
                var d = _mandantenService.CurrentMandant.KwpDbName;
                if (string.IsNullOrEmpty(d))
                {
                    d = database;
                }
                _settingService.SetValue(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpDbDatabase, d, "Standard");
                var u = _mandantenService.CurrentMandant.KwpDbUser;
                if (string.IsNullOrEmpty(u))
                {
                    u = user;
                }
                _settingService.SetValue(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpDbUser, u, "Standard");
                var p = _mandantenService.CurrentMandant.KwpDbPassword;
                if (string.IsNullOrEmpty(p))
                {
                    p = password;
                }
                _settingService.SetValue(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpDbPassword, PasswordHelper.Encode(p), "Standard");
                return;
            }
            _settingService.SetValue(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpDbServer, server, "Standard");
            _settingService.SetValue(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpDbDatabase, database, "Standard");
            _settingService.SetValue(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpDbUser, user, "Standard");
            _settingService.SetValue(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpDbPassword, PasswordHelper.Encode(password), "Standard");
        }

        /// <summary>
        /// Falls durch eine Installation der Software Unterordner (Applikationsdaten) abgeleitet
        /// wurden welche keine bekannten Verzeichnisse im Zielsystem sind, hier diese anpassen.
        ///
        /// Beispiel:
        /// - P: Netzwerk-Laufwerk
        /// - C: Im Programm hinterlegtes Verzeichnis
        /// </summary>
        private async Task CheckForPossibleAppPathAsync()
        {
            // Also only on the first start after installation. Combining the drive value with a
            // placeholder name and taking its root keeps only the root form of the drive. Each
            // directory setting is then moved onto that root.
            if (!_settingService.FirstStartAfterInstall)
            {
                return;
            }
            var root = Path.GetPathRoot(Path.Combine(AppCommon.KwpDriveLetter, "Dummy"));
            ChangeDirectoryRoot(EinkaufsMonitorBL.Data.HT.EmKeys.DatenVerzeichnis, root);
            ChangeDirectoryRoot(EinkaufsMonitorBL.Data.HT.EmKeys.RechnungsVerzeichnis, root);
            ChangeDirectoryRoot(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpArchivPdfDirectory, root);
            ChangeDirectoryRoot(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpUglOutDir, root);
            ChangeDirectoryRoot(EinkaufsMonitorBL.Data.KWP.Settings.KwpKeys.KwpeRechnungskontrolleDir, root);
        }

        /// <summary>
        /// Keeps the path below the root and swaps the root. For example, "C:\EM\Daten" with new
        /// root "P:\" gives "P:\EM\Daten". Empty settings, or settings already on the new root, are
        /// left alone. Errors are logged per key, so one bad value does not stop the other keys.
        /// </summary>
        private void ChangeDirectoryRoot(string settingsKey, string newRoot)
        {
            try
            {
                var value = _settingService.GetValue(settingsKey, "");
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                var oldRoot = Path.GetPathRoot(value);
                if (oldRoot == newRoot)
                {
                    return;
                }
                var path = value.Replace(oldRoot, "");
                var newDir = Path.Combine(newRoot, path);
                _settingService.SetValue(settingsKey, newDir, "Standard");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Setzen des neuen Wurzelverzeichnis!");
            }
        }

        /// <summary>
        /// Releasing the mutex lets another instance pass CheckSingleInstance once this window has
        /// closed.
        /// </summary>
        private void shell_Closed(object sender, WindowEventArgs args)
        {
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// The resolved singleton is kept so OnAppWindowClosing can check whether a transfer is
        /// active and stop it.
        /// </summary>
        private void SetupBackgroundServices()
        {
            _transferBackgroudService = AppCommon.Container.Resolve<IBackgroundTransferService>();
            _transferBackgroudService.StartBackgroundTask();
        }

        /// <summary>
        /// Tables are created first and settings are ensured next, because the KWP setup below
        /// writes through _settingService. It also reads _mandantenService, so GetDatabaseName must
        /// have run before.
        /// </summary>
        private async Task AfterDbStorageInit()
        {
            InitDbTables();
            EnsureSettings();

            await CheckForKwpDbConnectionSetupAsync();
            // With a tenant, the data directory is set from the tenant's main directory on every
            // start. The invoice directory is derived only on the first start after installation,
            // so later changes to it survive. For example, "P:\Daten\A" gives
            // "P:\Daten\A\Rechnungen".
            if (_mandantenService.CurrentMandant != null)
            {
                var md = _mandantenService.GetMainDirectory();
                if (!string.IsNullOrEmpty(md))
                {
                    _settingService.SetValue(EinkaufsMonitorBL.Data.HT.EmKeys.DatenVerzeichnis, md, "Standard");
                    if (_settingService.FirstStartAfterInstall)
                    {
                        string rechungsverzeichnis = Path.Combine(md, "Rechnungen");
                        _settingService.SetValue(EinkaufsMonitorBL.Data.HT.EmKeys.RechnungsVerzeichnis, rechungsverzeichnis, "Standard");
                    }
                }
            }
            // KWP connections are checked only after the KWP settings above may have been written.
            IKwpDataService kwpService = AppCommon.Container.Resolve<IKwpDataService>();
            await kwpService.CheckConnections();

            _userService = AppCommon.Container.Resolve<IUserService>();
            _userService.CurrentUserChanged += CurrentUserChanged;
            _licenseService = AppCommon.Container.Resolve<ILicenseService>();
        }

        /// <summary>
        /// Each registered handler first ensures its defaults. On the first start after
        /// installation, values from the JSON settings file are written afterwards, so they win
        /// over those defaults. Entries in the "Hidden" group are skipped, and a failure while
        /// importing is only logged.
        /// </summary>
        private void EnsureSettings()
        {
            _settingService = AppCommon.Container.Resolve<ISettingsService>();
            var settingHandlers = AppCommon.Container.Resolve<IEnumerable<ISettingHandler>>();
            foreach (var handler in settingHandlers.ToList())
            {
                handler.EnsureSettings();
            }
            // Einstellungen aus Json-Datei nachtragen, falls vorhanden.
            try
            {
                if (_settingService.FirstStartAfterInstall && SettingServiceJson.GetSettingsFromJson(out var settings)
                  && settings.Any())
                {
                    foreach (var setting in settings)
                    {
                        if (setting.Group == "Hidden")
                        {
                            continue;
                        }
                        _settingService.SetValue(setting.Key, setting.Value, "Standard");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Fehler bei dem Versuch der Übernahme der Settings aus der Json-Datei.");
            }
        }

        /// <summary>
        /// Prepares the storage tables for suppliers, documents, document positions and files
        /// before any service reads them.
        /// </summary>
        private static void InitDbTables()
        {
            AppCommon.DataStorage.InitTable(typeof(EinkaufsMonitorBL.Data.Types.Grosshaendler));
            AppCommon.DataStorage.InitTable(typeof(EinkaufsMonitorBL.Data.Types.HT.Beleg));
            AppCommon.DataStorage.InitTable(typeof(EinkaufsMonitorBL.Data.Types.HT.BelegPosition));
            AppCommon.DataStorage.InitTable(typeof(EinkaufsMonitorBL.Data.Types.HT.Datei));
        }

        /// <summary>
        /// WaitOne with a zero timeout does not block. If the mutex is held, the error is logged
        /// and shown, and the app is ended.
        /// </summary>
        private async Task CheckSingleInstance()
        {
            string message = "Die Anwendung wurde bereits gestartet. Es darf nur eine Instanz der Anwendung laufen, diese Instanz wird beendet.";
            // mutual exclusion!
            if (!mutex.WaitOne(TimeSpan.Zero, true))
            {
                Log.Error(message);
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", message);
                AppCommon.KillApp();
            }

            // erst kurz vor der Login-Prüfung das System-Lock vergeben.
            ILicenseService licenseService = AppCommon.Container.Resolve<ILicenseService>();
            var lizenztyp = licenseService.Type;
            var anzahl = licenseService.Count;
            // For a single-user license of any type other than Trial, a one-minute system lock
            // named "INSTANCE" is also requested through the locking service. A denial is treated
            // like a held mutex. Trial licenses and counts other than 1 skip this check.
            if (lizenztyp != "Trial" && anzahl == 1)
            {
                ISystemLockingDbService lockingService = AppCommon.Container.Resolve<ISystemLockingDbService>();

                if (!lockingService.SystemLockGranted("INSTANCE", TimeSpan.FromMinutes(1)))
                {
                    Log.Error(message);
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", message);
                    AppCommon.KillApp();
                }
            }
        }

        /// <summary>
        /// Neue bzw Initiale Anlage der Lieferanten in der neuen Datenbank.
        /// </summary>
        private void SetupLieferanten()
        {
            // Lieferanten.json in the app data directory is the pending import file. Once
            // imported, it is renamed to Lieferanten_Importiert.json. The default file from the
            // install directory is copied only when neither the pending nor the imported file
            // exists, so it is imported once.
            string filepath = Path.Combine(AppCommon.AppDataDirectory, "Lieferanten.json");
            string importedfilepath = Path.Combine(AppCommon.AppDataDirectory, "Lieferanten_Importiert.json");
            string exportfilepath = Path.Combine(AppCommon.AppDataDirectory, "Lieferanten_Exportiert.json");
            var basedirfile = Path.Combine(AppContext.BaseDirectory, "Lieferanten.json");
            try
            {
                if (!File.Exists(filepath) && !File.Exists(importedfilepath) && File.Exists(basedirfile))
                {
                    FileEx.Copy(basedirfile, filepath, true);
                    Serilog.Log.Information($"Die Standard-Lieferanten.json wurde von {basedirfile} nach {filepath} kopiert");
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Fehler beim Kopieren der Lieferanten.json von " + basedirfile + " : " + ex.Message);
            }
            try
            {
                var ghService = AppCommon.Container.Resolve<EinkaufsMonitorBL.Services.IGHService>();
                // The export of the current suppliers is rewritten on every login, before any
                // import, as a backup of the state before changes.
                var al = ghService.GetAllGhs();
                // Als "Grundlage" eine Sicherungsdatei anlegen
                File.WriteAllText(exportfilepath, Newtonsoft.Json.JsonConvert.SerializeObject(al, Newtonsoft.Json.Formatting.Indented));

                if (File.Exists(filepath))
                {
                    var searchlist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EinkaufsMonitorBL.Data.Types.Grosshaendler>>(File.ReadAllText(filepath)).ToList();
                    foreach (var item in searchlist)
                    {
                        // Only suppliers whose AdrKuerzel is not yet in the database are saved, so
                        // existing entries are never overwritten. The comparison uses the list
                        // loaded before the loop.
                        var found = al.FirstOrDefault(g => g.AdrKuerzel == item.AdrKuerzel);
                        if (found == null)
                        {
                            ghService.SaveGh(item);
                            Log.Information($"Der Lieferant {item.AdrKuerzel} wurde in die Datenbank importiert.");
                        }
                    }
                    // Datei umbenennen, damit es kein erneuter Import ausgeführt wird
                    FileEx.Move(filepath, importedfilepath, true);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Fehler beim Import der Lieferanten.json: " + ex.Message);
            }
        }
    }
}
