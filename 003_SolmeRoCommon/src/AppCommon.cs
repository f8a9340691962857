/*
 * Drives the startup and shutdown of a WinUI 3 desktop app from one static class whose fields hold
 * the shared state: settings, the database storage object, the Autofac container and the main
 * window. Setup stores the start parameters. Init then prepares culture, logging, settings,
 * storage and the container before the window exists, and OnLaunched creates and maximizes the
 * Shell window. A background poll waits until the window, its dispatcher and the navigation view
 * are ready, then queues InitAfterStartUp on the UI thread, which connects the database, checks
 * the license, builds the menu, logs the user in and starts background services. Global exception
 * handlers log failures and show them in a dialog once the window root exists, and many fatal
 * paths end the process through KillApp.
 */
using Autofac;
using SolmeRo.Common.Views;
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.SqlSugar;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Helper;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Services.License;
using SolmeRo.CommonBL.Services.Version;
using SolmeRo.CommonWinUI3.Services;
using SolmeRo.Common.License;
using SolmeRo.Common.Online;
using SolmeRo.Common.Setting;
using SolmeRo.Common.SysLog;
using SolmeRo.Common.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SolmeRo.Common
{
    public static class AppCommon
    {
        /// <summary>
        /// The default of true holds only until GetAppSettings overwrites it from the stored
        /// application settings.
        /// </summary>
        public static bool UseSQLite { get; set; } = true;
        /// <summary>
        /// Set by SetAppLocalDataDirectory during Init and null before that. The logger, the local
        /// setting services, the license service and the login file lookup all read it.
        /// </summary>
        public static string AppDataDirectory;

        /// <summary>
        /// Created in OnLaunched and null before. Any step that reads it must run after launch,
        /// which WaitForAppStartupToContinueInit ensures for the second init phase.
        /// </summary>
        public static Views.Shell? Shell { get; private set; }
        public static IDataStorage DataStorage;
        public static string ApplicationName { get; set; }
        public static Version ApplicationVersion { get; set; }
        public static string ApplicationBeta { get; set; }

        public static IContainer? Container { get; set; }
        /// <summary>
        /// The Shell window's content. It anchors every modal dialog and supplies the UI dispatcher
        /// queue used by the startup poll and ShowErrorToUser.
        /// </summary>
        public static FrameworkElement? MainRoot { get; private set; }

        /// <summary>
        /// Set from outside this class. The startup poll in WaitForAppStartupToContinueInit keeps
        /// waiting until it is true, so if it is never set the second phase never runs.
        /// </summary>
        public static bool NavigationViewLoaded { get; set; }
        public static bool UserManagementEnabled { get; set; }
        public static bool DataTransferEnabled { get; set; }
        /// <summary>
        /// Stays "C:" when the stored settings return null for the drive letter, see
        /// GetAppSettings.
        /// </summary>
        public static string KwpDriveLetter { get; set; } = $"C:";
        public static bool UseSQLServer { get; set; }
        public static string SQLServer { get; set; }
        public static string SQLServerUser { get; set; }
        public static string SQLServerPassword { get; set; }

        /// <summary>
        /// These events start with an empty delegate, so raising them needs no null check and works
        /// without subscribers. They are raised with a null sender because the class is static.
        /// </summary>
        public static event EventHandler SetupUserRoles = (_, _) => { };
        public static event EventHandler<OnSetupContainerEventArgs> OnSetupContainer = (_, _) => { };
        public static event EventHandler<OnSetupMenuItemsEventArgs> OnSetupMenuItems = (_, _) => { };
        public static event EventHandler<OnHandleAdminMenuItemsEventArgs> OnHandleAdminMenuItems = (_, _) => { };

        public static event EventHandler<AppWindowClosingEventArgs> OnAppWindowClosing = (_, _) => { };

        /// <summary>
        /// Unlike the events above, these may be null. InitAfterStartUp awaits the Task a
        /// subscriber returns. With several subscribers, a multicast invoke yields only the last
        /// one's Task, or for GetDatabaseName the last one's name.
        /// </summary>
        public static event Func<Task>? AfterDbStorageInit;
        public static event Func<Task<string>>? GetDatabaseName;
        public static event Func<Task>? AfterUserLogin;
        public static event Func<Task>? AfterUserLoginAsync;

        /// <summary>
        /// Used both as the menu label at registration and as the text HandleAdminMenuItems matches
        /// item content against, so the two uses must stay identical.
        /// </summary>
        static readonly string _menuTextUser = "Benutzer";
        static readonly string _menuTextSettings = "Einstellungen";

        /// <summary>
        /// Set when no user existed and the first-time admin was created. On that start it also
        /// keeps the login file from being used.
        /// </summary>
        public static bool NewAdminUserCreated { get; set; }

        static bool _initFailed;
        public static bool DbInitFailed = false;

        static AppInitParameter _parameter;
        /// <summary>
        /// Created in SetupLogger and kept so that HandleLogLevel can change the minimum level of
        /// the already built logger later.
        /// </summary>
        static Serilog.Core.LoggingLevelSwitch _logLevelSwitch;
        /// <summary>
        /// A lifetime scope begun once after the container is built. The version, license and
        /// background services are resolved from it.
        /// </summary>
        static ILifetimeScope? _scope;

        static ILicenseService _licenseService;
        /// <summary>
        /// The native window handle, set in OnLaunched. The file and folder pickers attach to the
        /// main window through it, so they must not be used before launch.
        /// </summary>
        static nint _hWnd;
        /// <summary>
        /// Set at the end of OnLaunched and polled by WaitForAppStartupToContinueInit.
        /// </summary>
        static bool _launched;

        static IUserService? _userService;
        static IOnlineBackgroundService? _onlineBackgroudService;
        static ILicenseBackgroundService? _licenseBackgroundService;
        static ISysLogBackgroundService? _sysLogBackgroundService;

        static ISettingsService? _settingsService;

        public static AppWindow? MainAppWindow { get; set; }

        /// <summary>
        /// Shows a folder picker owned by the main window and returns the chosen path. If the user
        /// cancels, defaultDirectory comes back unchanged.
        /// </summary>
        public static async Task<string> GetDirectory(string defaultDirectory)
        {
            var picker = new FolderPicker();
            WinRT.Interop.InitializeWithWindow.Initialize(picker, _hWnd);
            picker.FileTypeFilter.Add("*");

            var folder = await picker.PickSingleFolderAsync();
            var result = defaultDirectory;
            if (folder != null)
            {
                result = folder.Path;
            }
            return result;
        }

        /// <summary>
        /// Works like GetDirectory but for a single file. ext is one filter such as ".csv", and the
        /// default "*" allows all types. An empty string result means the user cancelled.
        /// </summary>
        public static async Task<string> GetFile(string ext = "*")
        {
            var picker = new FileOpenPicker();
            InitializeWithWindow.Initialize(picker, _hWnd);
            picker.FileTypeFilter.Add(ext);
            var file = await picker.PickSingleFileAsync();
            var result = string.Empty;
            if (file != null)
            {
                result = file.Path;
            }
            return result;

        }

        public static string GetSettingFilePath()
        {
            return SolmeRo.CommonBL.Helper.AppSettingsHelper.GetSettingFilePath();
        }

        /// <summary>
        /// First startup phase, run before the window exists. Setup must have been called first,
        /// because ApplicationName and _parameter are read here. The order matters.
        /// AppDataDirectory must be set before SetupLogger writes its file there. DataStorage must
        /// exist before SetupContainer registers it as an instance. The container must be built
        /// before the local setting services are resolved. Any exception sets _initFailed, is
        /// logged, and ends the process.
        /// </summary>
        public static void Init()
        {
            try
            {
                // .NET does not provide the legacy code page encodings by default. Registering the
                // provider lets Encoding.GetEncoding return code pages such as 1252 anywhere in
                // the app.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                SetGermanCulture();

                SetAppLocalDataDirectory();

                SetupLogger();

                SetupGlobalExceptionHandlers();

                GetAppSettings();

                CreateDBStorage();

                SetupContainer();

                SetupLocalSettingService();

                // Returns right after starting the background wait. The remaining init runs later
                // on the UI thread, after OnLaunched.
                WaitForAppStartupToContinueInit();

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Starten der Anwendung!");
                _initFailed = true;
                // Ends the process at once, so a failure in this phase never reaches window
                // creation.
                KillApp();
            }
        }

        /// <summary>
        /// Both services are pointed at the per-application data folder. Resolving them needs the
        /// container built by SetupContainer.
        /// </summary>
        private static void SetupLocalSettingService()
        {
            var ls = Container.Resolve<ILocalSettingsService>();
            ls.SetDataDirectory(AppDataDirectory);

            var sl = Container.Resolve<ISystemLockingDbService>();
            sl.SetDataDirectory(AppDataDirectory);
        }

        /// <summary>
        /// Process.Kill ends the process immediately. Window closing handlers do not run, so the
        /// window state saved in AppWindow_Closing is not written on this path.
        /// </summary>
        public static void KillApp()
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }


        /// <summary>
        /// Creates and shows the main window. It is called after Init, whose background poll waits
        /// for the MainRoot, dispatcher and _launched values set here.
        /// </summary>
        public static void OnLaunched(LaunchActivatedEventArgs args)
        {
            Shell = new();
            Shell.Activate();
            Shell.Closed += _shell_Closed;
            Shell.Title = AppCommon.ApplicationName;

            //Task delay is needed to make view visible in WWID normal mode!
            Thread.Sleep(200);
            MainRoot = Shell.Content as FrameworkElement;

            // The native handle links the WinUI window to its AppWindow, which gives access to the
            // closing event, the icon, the presenter and the position.
            _hWnd = WindowNative.GetWindowHandle(Shell);
            AppWindow appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(_hWnd));

            if (appWindow is not null)
            {
                appWindow.Closing += AppWindow_Closing;
                appWindow.SetIcon("Assets\\install\\logo32.ico");

                // Only an overlapped presenter can be maximized. Other presenter kinds leave the
                // window at its created size.
                if (appWindow.Presenter is OverlappedPresenter presenter)
                {
                    presenter.Maximize();
                }
                MainAppWindow = appWindow;
            }
            // Set last, so the startup poll continues only once the window, the handle and the
            // AppWindow are all in place.
            _launched = true;

        }

        private static void AppWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
        {
            // Subscribers run first and may set args.Cancel. The pane state and window geometry
            // below are saved either way; the closing log line is written only when no subscriber
            // cancelled.
            OnAppWindowClosing?.Invoke(null, args);
            var ls = Container.Resolve<ILocalSettingsService>();

            // SetMenuPaneStatus reads this back on the next start.
            ls.SetBoolValue("AppCommon_IsPaneOpen", Shell.GetPaneOpen());

            if (MainAppWindow is not null)
            {
                //save position
                var x = MainAppWindow.Position.X;
                var y = MainAppWindow.Position.Y;

                var cx = MainAppWindow.Size.Width;
                var cy = MainAppWindow.Size.Height;

                if (MainAppWindow.Presenter is OverlappedPresenter op)
                {
                    var state = op.State;
                    // Stored as the enum name, for example "Maximized" or "Restored".
                    ls.SetValue("MW_state", state.ToString());
                }

                // Position and size are whole numbers of pixels. A window at 100,50 with size
                // 1280x720 is stored as "100", "50", "1280" and "720".
                ls.SetValue("MW_posX", x.ToString());
                ls.SetValue("MW_posY", y.ToString());
                ls.SetValue("MW_sizeX", cx.ToString());
                ls.SetValue("MW_sizeY", cy.ToString());
            }

            if (!args.Cancel)
            {
                Serilog.Log.Information("Die Anwendung wird geschlossen");
            }
        }

        private static void _shell_Closed(object sender, WindowEventArgs args)
        {
            
        }

        /// <summary>
        /// Must be called before Init. Init reads ApplicationName for the data folder and log file
        /// name, and _parameter for the version written to the log.
        /// </summary>
        public static void Setup(AppInitParameter parameter)
        {
            _parameter = parameter;
            ApplicationName = parameter.AppName;
        }

        /// <summary>
        /// Applies the SQL Server connection values only when UseSQLServer is set; otherwise
        /// DataStorage.Init runs with the configuration the storage object already has. Any failure
        /// is logged with its extended message and stack trace, then rethrown as DbException.
        /// </summary>
        public static void SetupDbStorage(string dbName)
        {
            try
            {
                if (UseSQLServer)
                {
                    DataStorage.SetSqlServerConfig(SQLServer, SQLServerUser, SQLServerPassword, dbName);
                }
                DataStorage.Init();
            }
            catch (Exception ex)
            {
                string msg = ExHelper.GetExtendedMessage("Fehler beim Init der DB:", ex);
                msg += ex.StackTrace;
                Serilog.Log.Error(ex, msg);
                throw new DbException(msg, ex);
            }
        }

        /// <summary>
        /// Loops while storage reports not initialized. A failed attempt shows a dialog and ends
        /// the process, so the loop body runs at most once before storage is ready or the process
        /// is gone.
        /// </summary>
        static async Task HandleSetupDbStorage(string dbName)
        {

            while (DataStorage.IsInitialized == false)
            {
                try
                {
                    SetupDbStorage(dbName);
                    if (DataStorage.IsInitialized == false)
                    {
                        // Turns an Init that returns without initializing into an exception, so it
                        // reaches the same logging, dialog and exit as a thrown error.
                        throw new ApplicationException("");
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Fehler beim Initialisieren der DB-Verbindung.");
                    await ModalView.MessageDialogAsync(MainRoot, "Fehler", "Die Datenverbindung kann nicht hergestellt werden!\r\nBitte verständigen Sie den Administrator.\r\nDie Anwendung wird beendet.");
                    KillApp();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread because several steps show modal dialogs on MainRoot. Storage
        /// comes before the setting service, and the setting service before HandleLogLevel, which
        /// reads from it. SetupMiscServices comes before the license check, which uses the user
        /// service. Menu items are registered before login, because the login's user change event
        /// shows or hides them. An exception rethrown by any step is logged here and swallowed: the
        /// window stays open and the remaining steps are skipped.
        /// </summary>
        static async Task InitAfterStartUp()
        {
            try
            {
                await HandleSetupDbStorage(await GetDatabaseName?.Invoke());

                SetupSettingService();

                HandleLogLevel();

                await AfterDbStorageInit?.Invoke();

                SetupMiscServices();

                await CheckLicenseAsync();

                CreateViewModels();

                SetupMenuItems();

                await HandleUserLogin();

                if (AfterUserLoginAsync is not null)
                {
                    await AfterUserLoginAsync();
                }

                SetupBackgroundServices();

                SysLogAppInfo();

                await AfterUserLogin?.Invoke();

                // Runs after every other step, so any of them reading FirstStartAfterInstall still
                // gets the stored value for this start.
                SetFirstStartAfterInstallFalse();

                SetMenuPaneStatus();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler bei InitAfterStartUp");
            }
        }

        private static void SetupSettingService()
        {
            _settingsService = Container.Resolve<ISettingsService>();
        }

        /// <summary>
        /// Restores the pane state saved in AppWindow_Closing. A missing value defaults to open,
        /// and the lower-casing means "True" and "true" both open the pane.
        /// </summary>
        private static void SetMenuPaneStatus()
        {

            var ls = Container.Resolve<ILocalSettingsService>();
            var ps = ls.GetValue("AppCommon_IsPaneOpen", "true").ToLower().Equals("true");
            Shell.SetPaneOpen(ps);
        }

        /// <summary>
        /// Polls from a thread pool thread every 200 ms, logging each wait, until the window root,
        /// its dispatcher queue, _launched and NavigationViewLoaded are all present. The
        /// continuation then queues InitAfterStartUp onto the UI dispatcher after a further 200 ms
        /// delay, and ends the process if queueing fails. The catch below covers only starting the
        /// task, not errors inside the poll or the continuation.
        /// </summary>
        private static void WaitForAppStartupToContinueInit()
        {
            try
            {
                Task.Run(() =>
                {
                    while (MainRoot is null || MainRoot.DispatcherQueue is null || !_launched || !NavigationViewLoaded)
                    {
                        Serilog.Log.Information("Startup: Warten bis die Anwendung vollständig gestartet ist.");
                        Thread.Sleep(200);
                    }
                }).ContinueWith((x) =>
                {
                    if (!MainRoot.DispatcherQueue.TryEnqueue(async () =>
                        {
                            try
                            {
                                await Task.Delay(200);
                            }
                            catch (Exception ex)
                            {
                                Serilog.Log.Error(ex, "Fehler beim Verzögern des Startvorgangs...");
                            }
                            await InitAfterStartUp();
                        }))
                    {
                        Serilog.Log.Error("Fehler WaitForAppStartupToContinueInit:MainRoot.DispatcherQueue.TryEnqueue fehlgeschlagen.");
                        KillApp();
                    }
                });

            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler SecondInitPhaseWithUserInteraction");
                KillApp();
            }

        }


        /// <summary>
        /// UserPage is registered only when user management is enabled; the settings (shown to admins
        /// only, see HandleAdminMenuItems) and the about page always. Further items come from
        /// OnSetupMenuItems subscribers.
        /// </summary>
        static void SetupMenuItems()
        {
            try
            {
                if (UserManagementEnabled)
                {
                    Shell.RegisterMenuItemFromSymbol(_menuTextUser, "SolmeRo.Common.Views.User.UserPage", Symbol.Contact, true);
                }
                Shell.RegisterMenuItemFromSymbol(_menuTextSettings, "SolmeRo.Common.Views.Settings.SettingsPage", Symbol.Setting, true);
                Shell.RegisterMenuItemFromSymbol("Info", "SolmeRo.Common.Views.AboutPage", Symbol.Help, true);

                // Modules add their own menu items here. At this point no user is logged in yet,
                // so admin visibility is applied later by HandleAdminMenuItems.
                OnSetupMenuItems?.Invoke(null, new OnSetupMenuItemsEventArgs());
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler bei SetupMenuItems");
                throw;
            }
        }

        /// <summary>
        /// Parses the stored log level ignoring case, so "warning" becomes LogEventLevel.Warning.
        /// An empty or unknown value fails to parse and leaves the level at Debug, as set in
        /// SetupLogger.
        /// </summary>
        private static void HandleLogLevel()
        {

            if (Enum.TryParse(typeof(LogEventLevel), _settingsService.GetValue(SettingDefinitions.LogLevel, "").ToCharArray(), true, out var level))
            {
                if (level is not null)
                {
                    _logLevelSwitch.MinimumLevel = (LogEventLevel)level;
                }
            }
        }

        private static void GetAppSettings()
        {
            SolmeRo.CommonBL.Helper.AppSettingsHelper.ApplicationName = ApplicationName;
            SolmeRo.CommonBL.Helper.AppSettingsHelper.GetAppSettings();
            var setting = SolmeRo.CommonBL.Helper.AppSettingsHelper.Settings;
            UserManagementEnabled = setting.UserManagementEnabled;
            DataTransferEnabled = setting.DataTransferEnabled;
            // A null drive letter keeps the default "C:" instead of overwriting it.
            KwpDriveLetter = setting.KwpDriveLetter ?? KwpDriveLetter;
            UseSQLite = setting.UseSQLite;
            UseSQLServer = setting.UseSQLServer;
            SQLServer = setting.SQLServer;
            SQLServerUser = setting.SQLServerUser;
            SQLServerPassword = setting.SQLServerPassword;
        }

        /// <summary>
        /// Setting the default cultures as well covers threads that start later, such as the thread
        /// pool threads of the startup poll, which would otherwise use the system culture.
        /// </summary>
        private static void SetGermanCulture()
        {
            var culture = new CultureInfo("de-DE");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        /// <summary>
        /// The user service comes from the container, and the version and license services from
        /// _scope. All three are registered as single instances, so both sources return the same
        /// objects. The license service gets its name, id and data folder before its Init is
        /// called.
        /// </summary>
        private static void SetupMiscServices()
        {
            try
            {

                _userService = Container.Resolve<IUserService>();

                var vs = _scope.Resolve<IVersionService>();
                vs.CurrentAppVersion = _parameter.AppVersion;
                vs.ApplicationName = _parameter.AppName;
                // Taken from the start parameters, so ApplicationVersion and ApplicationBeta stay
                // null until this step runs.
                ApplicationVersion = _parameter.AppVersion;
                ApplicationBeta = _parameter.AppBeta;

                _licenseService = _scope.Resolve<ILicenseService>();
                _licenseService.SetParameter(ApplicationName, _parameter.AppGuid, AppDataDirectory);
                _licenseService.Init();

            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler bei SetupMiscServices");
                throw;
            }
        }

        /// <summary>
        /// Only creates the storage object. Connecting happens later in SetupDbStorage, after the
        /// window exists, so connection errors can be shown in a dialog.
        /// </summary>
        private static void CreateDBStorage()
        {
            try
            {
                DataStorage = new DataStorageSqlSugar();
            }
            catch (Exception ex)
            {
                string msg = ExHelper.GetExtendedMessage("Fehler beim Erzeugen des DB-Objekts:", ex);
                msg += ex.StackTrace;
                Serilog.Log.Error(ex, msg);
                throw new DbException(msg, ex);
            }

        }

        /// <summary>
        /// Writes one version entry to the system log. Version 2.1.0 with beta "3" gives "2.1.0
        /// Beta-3", followed by the instance id from the locking service. Returns without logging
        /// if any of the three services resolves to null.
        /// </summary>
        private static void SysLogAppInfo()
        {
            try
            {
                var log = Container.Resolve<ISysLogService>();
                var lock_ = Container.Resolve<ISystemLockingDbService>();
                var vs = Container.Resolve<IVersionService>();

                if (log == null || lock_ == null || vs == null)
                {
                    return;
                }

                var av = vs.CurrentAppVersion;
                var beta = string.Empty;
                if (!string.IsNullOrEmpty(ApplicationBeta))
                {
                    beta = " Beta-" + ApplicationBeta;
                }

                var instance = lock_.InstanceId.ToString();

                log.Debug("VERSION", $"EinkaufsMonitor Version:{av}{beta} gestartet auf Instanz:{instance}", "");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler bei SysLogAppInfo");
                throw;
            }

        }

        private static void SetFirstStartAfterInstallFalse()
        {
            try
            {
                if (_settingsService == null)
                {
                    return;
                }
                _settingsService.SetBoolValue(SettingDefinitions.FirstStartAfterInstall, false);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler bei SetFirstStartAfterInstallFalse");
                throw;
            }
        }

        /// <summary>
        /// Skipped entirely when user management is off. A login file in the data folder is tried
        /// first, then the login dialog, prefilled either with the first-time admin or with the
        /// last user and the stored password. If both fail or the user cancels, a message is shown
        /// and the process ends; unexpected errors end it the same way.
        /// </summary>
        private static async Task HandleUserLogin()
        {
            if (!UserManagementEnabled) return;

            try
            {
                Serilog.Log.Information("HandleUserLogin: SetupUserRoles..");
                // Subscribers set up roles before any user is read or logged in.
                SetupUserRoles?.Invoke(null, EventArgs.Empty);


                Serilog.Log.Information("HandleUserLogin: GetAllUser..");

                var allUser = _userService.GetAllUser();

                string lastUser = string.Empty;
                string lastPw = string.Empty;

                // No users are stored yet. The user service supplies the first-time admin, whose
                // name prefills the dialog with an empty password.
                if (allUser.Count <= 0)
                {
                    Serilog.Log.Information("HandleUserLogin: Show Msg (first time admin)..");
                    await ModalView.MessageDialogAsync(MainRoot, "Hinweis", "Bitte melden Sie sich mit dem Benutzer 'admin' an.\r\nVergeben Sie ein neues Passwort.");
                    lastUser = _userService.GetFirstTimeAdminUser().UserName;
                    NewAdminUserCreated = true;
                }
                else
                {
                    var ls = Container.Resolve<ILocalSettingsService>();
                    lastUser = ls.GetValue("login_last_user", "");
                    lastPw = ls.GetScambledValue("login_last_hash", "");
                }

                // Subscribed before any login, so the first successful login already updates the
                // admin menu items.
                _userService.CurrentUserChanged += CurrentUserChanged;

                var ok = false;

                var fn = Path.Combine(AppDataDirectory, "login.txt");

                // The login file is used only when it has exactly two lines, user name then
                // password, and not on the start that created the admin. A login error leaves ok
                // false and falls through to the dialog.
                if (File.Exists(fn) && NewAdminUserCreated == false)
                {
                    var ld = File.ReadAllLines(fn);
                    if (ld.Length == 2)
                    {
                        var login = ld[0];
                        var pw = ld[1];


                        _userService.Login(login, pw, out var error);
                        ok = string.IsNullOrEmpty(error);

                    }
                }



                if (!ok)
                {
                    Serilog.Log.Information("HandleUserLogin: Show LoginDlg..");
                    ok = await ModalView.LoginDialogAsync(MainRoot, lastUser, lastPw);
                }

                if (!ok)
                {
                    Serilog.Log.Information("Benutzeranmeldung abgebrochen, Anwendung wird geschlossen.");
                    await ModalView.MessageDialogAsync(MainRoot, "Fehler", "Benutzeranmeldung abgebrochen, Anwendung wird geschlossen.");
                    KillApp();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Unerwarteter Fehler bei der Benutzeranmeldung, Anwendung wird geschlossen.");
                await ModalView.MessageDialogAsync(MainRoot, "Fehler", "Unerwarteter Fehler bei der Benutzeranmeldung, Anwendung wird geschlossen");
                KillApp();
            }
        }

        /// <summary>
        /// On the first login oldUser is null, so the admin items are always updated. After that,
        /// only a change of the admin flag, such as from admin to non-admin, triggers an update.
        /// </summary>
        private static void CurrentUserChanged(object? sender, UserLoginArgs e)
        {
            if (e.oldUser is not null)
            {
                if (e.newUser.IsAdmin == e.oldUser.IsAdmin) return;
            }
            HandleAdminMenuItems(e.newUser.IsAdmin);
        }

        /// <summary>
        /// Items are found by their content text, the same text used when they were registered. A
        /// missing item is skipped without error.
        /// </summary>
        private static void HandleAdminMenuItems(bool newUserIsAdmin)
        {
            var umItem = Shell
                .GetNavigationViewItems()
                .FirstOrDefault(i => i.Content.ToString() == _menuTextUser);
            if (umItem is not null)
                umItem.Visibility = newUserIsAdmin ? Visibility.Visible : Visibility.Collapsed; //Admin

            var setItem = Shell
                .GetNavigationViewItems()
                .FirstOrDefault(i => i.Content.ToString() == _menuTextSettings);
            if (setItem is not null)
                setItem.Visibility = newUserIsAdmin ? Visibility.Visible : Visibility.Collapsed; //Admin

            // Notify other modules to sync their admin-dependent menu items
            OnHandleAdminMenuItems?.Invoke(null, new OnHandleAdminMenuItemsEventArgs { IsAdmin = newUserIsAdmin });

            // Clear active menu item to prevent phantom navigation after add/remove modules
            Shell.SetNoPageActive();
        }

        /// <summary>
        /// Resolving the about view model once creates its single instance at startup. The returned
        /// object is discarded.
        /// </summary>
        private static void CreateViewModels()
        {
            try
            {
                var _ = Container.Resolve<AboutViewModel>();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler bei CreateViewModels");
                throw;
            }
        }

        /// <summary>
        /// An invalid license shows the expiry dialog. A valid one expiring within 21 days shows
        /// the days left; r.Days drops the partial day, so 20 days and 23 hours shows 20. Except
        /// for "Trial" licenses, active users other than "admin" (in any case) are counted against
        /// the license count. With a count of 5 and 7 such users, the message names 2 to be
        /// deactivated and DisableActiveUserCountToLimit is called with 5.
        /// </summary>
        private static async Task CheckLicenseAsync()
        {
            try
            {
                if (!_licenseService.IsLicenseValid)
                {
                    var msg = "Die Lizenz für diese Anwendung ist ungültig/abgelaufen." + Environment.NewLine;
                    msg += "Kontaktieren Sie bitte Ihren zuständigen Vertriebspartner.";

                    await ModalView.LicenseExpireDialogAsync(MainRoot, msg);
                }
                else
                {
                    var r = _licenseService.Expiration - DateTime.Now;
                    if (r < TimeSpan.FromDays(21))
                    {
                        var d = r.Days;
                        var msg = $"Die Lizenz für diese Anwendung läuft in {d} Tagen ab." + Environment.NewLine;
                        msg += "Kontaktieren Sie bitte Ihren zuständigen Vertriebspartner.";

                        await ModalView.LicenseExpireDialogAsync(MainRoot, msg);
                    }
                }
                if (_licenseService.Type != "Trial")
                {
                    var allowedUsers = _licenseService.Count;
                    var users = _userService.GetAllUser().Where(u => u.Active && u.UserName.ToLower() != "admin").ToList();
                    var count = users.Count;
                    if (count > allowedUsers)
                    {
                        var msg = $"Ihre Lizenz erlaubt maximal {allowedUsers} Benutzer.\r\nVon den vorhandenen {count} aktiven Benutzern werden {count - allowedUsers} deaktiviert.";
                        await ModalView.MessageDialogAsync(MainRoot, "Achtung", msg);
                        _userService.DisableActiveUserCountToLimit(allowedUsers);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler  bei der Lizenzprüfung");
                throw;
            }
        }

        /// <summary>
        /// For example: %LOCALAPPDATA%\SolmeRo\&lt;ApplicationName&gt;. It depends on
        /// ApplicationName set by Setup.
        /// </summary>
        private static void SetAppLocalDataDirectory()
        {
            AppDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolmeRo", ApplicationName);
        }

        /// <summary>
        /// Started only after login and the license check. All three are resolved from _scope as
        /// single instances.
        /// </summary>
        private static void SetupBackgroundServices()
        {
            _onlineBackgroudService = _scope.Resolve<IOnlineBackgroundService>();
            _onlineBackgroudService.StartBackgroundTask();

            _licenseBackgroundService = _scope.Resolve<ILicenseBackgroundService>();
            _licenseBackgroundService.StartBackgroundTask();

            _sysLogBackgroundService = _scope.Resolve<ISysLogBackgroundService>();
            _sysLogBackgroundService.StartBackgroundTask();

        }


        /// <summary>
        /// Registers the storage instance, the core services and the view models. All are single
        /// instances except SettingsEditorViewModel, which gives a new object on each resolve.
        /// OnSetupContainer subscribers add their registrations to the same builder before Build,
        /// since a built Autofac container takes no further registrations.
        /// </summary>
        private static void SetupContainer()
        {
            var builder = new ContainerBuilder();

            builder.RegisterInstance(DataStorage).As<IDataStorage>().SingleInstance();
            builder.RegisterType<SettingServiceDb>().As<ISettingsService>().SingleInstance();
            builder.RegisterType<SystemSettingsHandler>().As<ISettingHandler>().SingleInstance();
            builder.RegisterType<LocalSettingServiceJson>().As<ILocalSettingsService>().SingleInstance();
            builder.RegisterType<SystemLockingDbService>().As<ISystemLockingDbService>().SingleInstance();
            builder.RegisterType<WinUI3UserNotificationService>().As<IUserNotificationService>().SingleInstance();
            builder.RegisterType<LicenseService>().As<ILicenseService>().SingleInstance();
            builder.RegisterType<VersionService>().As<IVersionService>().SingleInstance();
            builder.RegisterType<UserServiceDb>().As<IUserService>().SingleInstance();
            builder.RegisterType<SysLogService>().As<ISysLogService>().SingleInstance();
            builder.RegisterType<OnlineBackgroundService>().As<IOnlineBackgroundService>().SingleInstance();
            builder.RegisterType<LicenseBackgroundService>().As<ILicenseBackgroundService>().SingleInstance();
            builder.RegisterType<SysLogBackgroundService>().As<ISysLogBackgroundService>().SingleInstance();

            builder.RegisterType<ShellViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<StatusBarViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<AboutViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<SettingsEditorViewModel>().AsSelf();
            builder.RegisterType<UserMasterDetailViewModel>().AsSelf().SingleInstance();

            OnSetupContainer.Invoke(null, new OnSetupContainerEventArgs { Builder = builder });


            Container = builder.Build();
            _scope = Container.BeginLifetimeScope();
        }

        /// <summary>
        /// The switch starts at Debug, because the Information given to the constructor is replaced
        /// at once, until HandleLogLevel applies the stored level. The file sink writes
        /// AppDataDirectory\ApplicationName.log with the day added to the name. It starts a new
        /// file at about 100 KB, keeps at most 31 files and none older than 30 days, and uses
        /// shared mode so several processes can write to it.
        /// </summary>
        private static void SetupLogger()
        {
            _logLevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
            _logLevelSwitch.MinimumLevel = LogEventLevel.Debug;


            Log.Logger = new LoggerConfiguration()
                .WriteTo
                .File(
                    AppDataDirectory + "\\" + ApplicationName + ".log",
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    retainedFileTimeLimit: TimeSpan.FromDays(30),
                    fileSizeLimitBytes: 100000,
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 31, //neu für etwa einen Monat
                    shared: true)
                .MinimumLevel.ControlledBy(_logLevelSwitch)
                .CreateLogger();

            var logString = $"Programm gestartet, Version {_parameter.AppVersion}";
            if (!string.IsNullOrEmpty(_parameter.AppBeta))
            {
                logString += " Beta-" + _parameter.AppBeta;
            }
            Log.Information(logString);
        }

        /// <summary>
        /// Application.Current is null when Init runs before the WinUI Application object exists.
        /// In that case only the AppDomain and task handlers are registered.
        /// </summary>
        private static void SetupGlobalExceptionHandlers()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            
            // WinUI-spezifisch
            if (Microsoft.UI.Xaml.Application.Current != null)
            {
                Microsoft.UI.Xaml.Application.Current.UnhandledException += Application_UnhandledException;
            }
            else
            {
                Log.Warning("Application.Current ist null – WinUI UnhandledException-Handler konnte nicht registriert werden.");
            }

            Log.Information("Globale Exception-Handler wurden registriert.");
        }

        private static void Application_UnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            try
            {
                Log.Error(e.Exception, "Unbehandelte WinUI UI-Thread Exception: {Message}", e.Message);
                // Marking the exception handled keeps the app running after the dialog.
                e.Handled = true;

                ShowErrorToUser(e.Exception ?? new Exception(e.Message), "Anwendungsfehler");
            }
            catch (Exception logEx)
            {
                Log.Fatal(logEx, "Kritischer Fehler im WinUI Exception-Handler!");
            }
        }


        private static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception exception = e.ExceptionObject as Exception;
                Log.Fatal(exception, $"Unbehandelte AppDomain Exception (IsTerminating: {e.IsTerminating})");

                // A terminating exception ends the process anyway, so the dialog is queued only
                // when the runtime will continue.
                if (exception != null && !e.IsTerminating)
                {
                    ShowErrorToUser(exception, "Kritischer Anwendungsfehler");
                }
            }
            catch (Exception logEx)
            {
                Log.Fatal(logEx, "Kritischer Fehler im AppDomain Exception-Handler!");
            }
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                Log.Error(e.Exception, "Unbeobachtete Task Exception aufgetreten");
                e.SetObserved(); // Verhindert Anwendungsabsturz

                ShowErrorToUser(e.Exception, "Asynchroner Fehler");
            }
            catch (Exception logEx)
            {
                Log.Fatal(logEx, "Kritischer Fehler im Task Exception-Handler!");
            }
        }

        /// <summary>
        /// The handlers can run on any thread, so the dialog is queued onto the UI dispatcher;
        /// before OnLaunched sets MainRoot, only a warning is logged. The message holds the
        /// exception text, its type name and, if present, the inner exception's message. An
        /// InvalidOperationException wrapping an IOException therefore yields three paragraphs.
        /// </summary>
        private static void ShowErrorToUser(Exception exception, string title)
        {
            try
            {
                // Nur anzeigen, wenn MainRoot verfügbar ist
                if (MainRoot?.DispatcherQueue != null)
                {
                    MainRoot.DispatcherQueue.TryEnqueue(async () =>
                    {
                        try
                        {
                            string message = $"Es ist ein Fehler aufgetreten:\n\n{exception.Message}";

                            // Zusätzliche Infos für bessere Diagnose
                            message += $"\n\nTyp: {exception.GetType().Name}";
                            if (exception.InnerException != null)
                            {
                                message += $"\n\nInterner Fehler: {exception.InnerException.Message}";
                            }

                            await ModalView.MessageDialogAsync(MainRoot, title, message);
                        }
                        catch (Exception uiEx)
                        {
                            Log.Error(uiEx, "Fehler beim Anzeigen des Error-Dialogs");
                        }
                    });
                }
                else
                {
                    Log.Warning("Konnte Fehlermeldung nicht auf UI anzeigen - MainRoot nicht verfügbar");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler in ShowErrorToUser");
            }
        }
    }
}
