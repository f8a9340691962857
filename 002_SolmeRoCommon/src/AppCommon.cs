/*
 * Starts a WinUI desktop application in two phases and holds static state that the rest of the
 * program shares. Init runs in order: culture, per-user data directory, Serilog file logger, INI
 * settings, the storage object and the Autofac container, then a background wait. The wait ends
 * once OnLaunched has built the Shell and the navigation view reports loaded. It then queues
 * InitAfterStartUp on the UI dispatcher, which connects the database, applies the log level,
 * checks the license, runs the optional login and starts the background services. Setup must run
 * before Init, because the application name and version feed the data path and the first log line.
 */
using Autofac;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.SqlSugar;
using SolmeRo.Common.Data.Types.Setting;
using SolmeRo.Common.Emailer;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.License;
using SolmeRo.Common.Online;
using SolmeRo.Common.SysLog;
using SolmeRo.Common.Version;
using SolmeRo.Common.ViewModels;
using SolmeRo.Common.Views;
using IniParser;
using IniParser.Model;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;
using Application = Microsoft.UI.Xaml.Application;

namespace SolmeRo.Common;

public static class AppCommon
{
    #region Fields

    /// <summary>
    /// Used both to register the user page and to find it again by Content in HandleAdminMenuItems,
    /// so both uses depend on this same text.
    /// </summary>
    private static readonly string _menuTextUser = "Benutzer";
    /// <summary>
    /// Only matched against navigation item captions in HandleAdminMenuItems, so it must equal the
    /// visible caption of the settings entry for that item to be shown or hidden.
    /// </summary>
    private static readonly string _menuTextSettings = "Einstellungen";
    /// <summary>
    /// Set by Init to LocalApplicationData plus a fixed folder plus ApplicationName, so each
    /// Windows user has their own copy. It holds the log file and login.txt and is passed to the
    /// license service.
    /// </summary>
    public static string AppDataDirectory;

    public static IDataStorage DataStorage;
    public static bool DbInitFailed = false;
    private static bool _initFailed = false;

    private static AppInitParameter _parameter;

    /// <summary>
    /// Created in SetupLogger and controls the logger's minimum level. HandleLogLevel later changes
    /// it from the stored setting without rebuilding the logger.
    /// </summary>
    private static LoggingLevelSwitch? _logLevelSwitch;
    /// <summary>
    /// Child scope of Container. The version, license and background services are resolved from it.
    /// Because those registrations are SingleInstance, the scope and Container hand out the same
    /// instances.
    /// </summary>
    private static ILifetimeScope _scope;

    private static ILicenseService? _licenseService;
    /// <summary>
    /// Native handle of the Shell, set in OnLaunched. The pickers are parented to it, so they need
    /// OnLaunched to have run first.
    /// </summary>
    private static nint _hWnd;
    /// <summary>
    /// One of the four conditions the startup wait polls. It is set at the very end of OnLaunched.
    /// </summary>
    private static bool _launched;
    private static IUserService? _userService;

    private static IOnlineBackgroundService? _onlineBackgroudService;
    private static ILicenseBackgroundService? _licenseBackgroundService;
    private static ISysLogBackgroundService? _sysLogBackgroundService;
    private static ISettingsService? _settingsService;

    #endregion

    public static Shell Shell { get; private set; }

    public static string ApplicationName { get; set; }
    public static System.Version ApplicationVersion { get; set; }
    public static string ApplicationBeta { get; set; }
    public static IContainer Container { get; set; }
    public static FrameworkElement MainRoot { get; private set; }
    public static bool NavigationViewLoaded { get; set; }
    public static bool UserManagementEnabled { get; set; }
    public static bool DataTransferEnabled { get; set; }
    /// <summary>
    /// These defaults only survive if reading the INI file throws before the DB keys are read.
    /// Otherwise GetAppSettings overwrites both values.
    /// </summary>
    public static bool UseSQLite { get; set; } = true;
    public static bool UseSQLServer { get; set; } = false;

    /// <summary>
    /// Read from the INI only when UseSQLServer is on, and written back by SetAppSettings.
    /// </summary>
    public static string SQLServer { get; set; }
    public static string SQLServerUser { get; set; }
    public static string SQLServerPassword { get; set; }

    /// <summary>
    /// Kept as "C:" when the INI has no KwpDrive key.
    /// </summary>
    public static string KwpDriveLetter { get; set; } = "C:";

    /// <summary>
    /// Set during the first login when no users exist. It stops the silent login from login.txt for
    /// that run.
    /// </summary>
    public static bool NewAdminUserCreated { get; set; }
    public static AppWindow MainAppWindow { get; set; }

    /// <summary>
    /// Each event starts with an empty handler, so it is never null. This is why OnSetupContainer
    /// can be invoked without a null check.
    /// </summary>
    public static event EventHandler SetupUserRoles =  (a, b) => { };
    public static event EventHandler<OnSetupContainerEventArgs> OnSetupContainer = (a, b) => { };
    public static event EventHandler<OnSetupMenuItemsEventArgs> OnSetupMenuItems = (a, b) => { };
    public static event EventHandler<OnHandleAdminMenuItemsEventArgs> OnHandleAdminMenuItems = (a, b) => { };
    public static event EventHandler<AppWindowClosingEventArgs> OnAppWindowClosing = (a, b) => { };
    
    #region AfterDbStorageInit

    /// <summary>
    /// Awaited once the database connection and settings service are ready, before license and user
    /// checks.
    /// </summary>
    public static event Func<Task> AfterDbStorageInit;
    /// <summary>
    /// Supplies the database name that InitAfterStartUp passes to HandleSetupDbStorage.
    /// </summary>
    public static event Func<Task<string>> GetDatabaseName;

    #endregion

    #region AfterUserLogin

    /// <summary>
    /// Awaited near the end of startup, after the background services have started and the version
    /// entry has been logged.
    /// </summary>
    public static event Func<Task> AfterUserLogin;
    /// <summary>
    /// Awaited right after the login step, before unused settings are removed and background
    /// services start.
    /// </summary>
    public static event Func<Task> AfterUserLoginAsync;

    #endregion

    #region Load Directory or File per FileOpenPicker

    /// <summary>
    ///     Zeigt den FileBrowser-Dialog an um ein Verzeichnis auszuwählen.
    /// </summary>
    /// <param name="defaultDirectory">
    ///     Pfad der auf das aktuell verwendete Verzeichnis zeigt, falls benötigt.
    ///     Wird zurückgegeben wenn der Nutzer nichts auswählt.
    /// </param>
    public static async Task<string> GetDirectory(string defaultDirectory)
    {
        var picker = new FolderPicker();
        // Binds the picker to the main window handle. Before OnLaunched the handle is still zero.
        InitializeWithWindow.Initialize(picker, _hWnd);

        // Sets the picker's file type filter to "*" so it shows every type.
        picker.FileTypeFilter.Add("*");

        var result = await picker.PickSingleFolderAsync();
        // A cancelled dialog yields null, so the caller gets its own directory back unchanged.
        return result == null ? defaultDirectory : result.Path;
    }

    /// <summary>
    ///     Zeigt den FileBrowser-Dialog an um eine Datei auszuwählen.
    /// </summary>
    public static async Task<string> GetFile(string ext = "*")
    {
        var picker = new FileOpenPicker();
        InitializeWithWindow.Initialize(picker, _hWnd);

        // The picker accepts "*" or an extension with a leading dot, for example ".csv".
        picker.FileTypeFilter.Add(ext);

        var result = await picker.PickSingleFileAsync();
        // A cancelled dialog yields an empty string rather than null.
        return result == null ? string.Empty : result.Path;
    }

    #endregion

    #region SetParametersBox

    public static string GetSettingFilePath()
    {
        // The machine-wide folder is shared by all users, unlike AppDataDirectory. For example,
        // with ApplicationName "App" the path ends in "\App\Settings.ini" under ProgramData.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "SolmeRo",
            ApplicationName,
            "Settings.ini");
    }

    #endregion

    #region Init

    /// <summary>
    /// The order matters. Culture comes first so later parsing uses de-DE. The directory must exist
    /// before the logger builds its path, and DataStorage must exist before SetupContainer
    /// registers it. Any exception skips the remaining steps, including the startup wait, so
    /// InitAfterStartUp never runs.
    /// </summary>
    public static void Init()
    {
        try
        {
            // Makes legacy code page encodings available, which .NET does not provide by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            SetGermanCulture();
            SetAppLocalDataDirectory();
            SetupLogger();
            GetAppSettings();
            CreateDBStorage();
            SetupContainer();
            WaitForAppStartupToContinueInit();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Starten der Anwendung!");
            _initFailed = true;
        }
    }

    /// <summary>
    /// Ends the process at once, so no further startup steps, awaits or closing handlers run.
    /// </summary>
    public static void KillApp()
    {
        Process currentAppHost = System.Diagnostics.Process.GetCurrentProcess();
        currentAppHost.Kill();
    }

    public static void OnLaunched(LaunchActivatedEventArgs args)
    {
        // The Shell is created and activated first, because MainRoot and the window handle are
        // read from it below.
        Shell = new();
        Shell.Activate();

        Shell.Closed += _shell_Closed;
        Shell.Title = ApplicationName;

        // Blocks the calling thread for 200 ms before Content and the handle are read.
        Thread.Sleep(200);

        // Stays null if Content is not a FrameworkElement, and the startup wait keeps polling
        // while it is null.
        MainRoot = Shell.Content as FrameworkElement;
        _hWnd = WinRT.Interop.WindowNative.GetWindowHandle(Shell);
        var appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(_hWnd));
        if (appWindow != null)
        {
            appWindow.Closing += AppWindow_Closing;
            appWindow.SetIcon("Assets\\install\\logo32.ico");

            // A direct cast, so a presenter that is not an OverlappedPresenter throws here instead
            // of skipping the maximize.
            var presenter = (OverlappedPresenter)appWindow.Presenter;
            if (presenter != null)
            {
                presenter.Maximize();
            }

            MainAppWindow = appWindow;
        }

        // Set last, so when the wait sees this flag, MainRoot, _hWnd and MainAppWindow are already
        // assigned.
        _launched = true;
    }

    /// <summary>
    /// Writes only the SqlServer section back to Settings.ini. It returns 0 on success and -1 after
    /// logging any failure.
    /// </summary>
    public static int SetAppSettings()
    {
        try
        {
            var filePath = GetSettingFilePath();
            var parser = new FileIniDataParser();
            IniData data = parser.ReadFile(filePath);

            data["SqlServer"]["Server"] = SQLServer;
            data["SqlServer"]["User"] = SQLServerUser;
            data["SqlServer"]["Password"] = SQLServerPassword;
            parser.WriteFile(filePath, data);


            // Puts an empty line before the content the parser just wrote, matching the empty
            // first line that GetAppSettings maintains.
            var pathFileList = File.ReadAllLines(filePath).ToList();
            pathFileList.Insert(0, "");
            File.WriteAllLines(filePath, pathFileList);


            return 0;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Speichern der Parameter.");
            return -1;
        }
    }

    /// <summary>
    /// Must be called before Init: ApplicationName shapes both settings paths, and _parameter feeds
    /// the first log line and the license setup.
    /// </summary>
    public static void Setup(AppInitParameter parameter)
    {
        _parameter = parameter;
        ApplicationName = parameter.AppName;
    }

    /// <summary>
    /// Passes the SQL Server credentials and database name only when SQL Server is selected. Either
    /// way, failures are logged with the stack trace appended and rethrown as DbException.
    /// </summary>
    public static void SetupDbStorage(string dbName)
    {
        try
        {
            if (UseSQLServer)
                DataStorage.SetSqlServerConfig(SQLServer, SQLServerUser, SQLServerPassword, dbName);
            DataStorage.Init();
        }
        catch (Exception ex)
        {
            var msg = ExHelper.GetExtendedMessage("Fehler beim Init der DB:", ex);
            msg += ex.StackTrace;
            Log.Error(ex, msg);
            throw new DbException(msg, ex);
        }
    }

    /// <summary>
    /// Loops while the storage is not initialized. Any failure shows a dialog and then kills the
    /// process, so the loop never retries a second attempt.
    /// </summary>
    private static async Task HandleSetupDbStorage(string dbName)
    {
        while (!DataStorage.IsInitialized)
        {
            try
            {
                SetupDbStorage(dbName);
                // An Init call that returns without an initialized storage is turned into an
                // exception so it takes the same dialog-and-exit path.
                if (!DataStorage.IsInitialized) throw new ApplicationException("");
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Initialisieren der DB-Verbindung.");

                await ModalView.MessageDialogAsync(MainRoot, "Fehler",
                    "Die Datenverbindung kann nicht hergestellt werden!\r\n" +
                    "Bitte verständigen Sie den Administrator.\r\nDie Anwendung wird beendet.");
                KillApp();
            }
        }
    }

    /// <summary>
    /// Runs on the UI thread. The order follows the dependencies: the settings service must exist
    /// before HandleLogLevel, and SetupMiscServices creates the license and user services that
    /// CheckLicenseAsync and HandleUserLogin use. Any exception is only logged, and every later
    /// step is skipped.
    /// </summary>
    private static async Task InitAfterStartUp()
    {
        try
        {
            await HandleSetupDbStorage(await GetDatabaseName?.Invoke());
            SetupSetupService();
            HandleLogLevel();


            if (AfterDbStorageInit != null)
                await AfterDbStorageInit();

            SetupMiscServices();

            await CheckLicenseAsync();
            CreateViewModels();
            SetupMenuItems();

            await HandleUserLogin();

            if (AfterUserLoginAsync != null)
                await AfterUserLoginAsync();


            RemoveUnusedSettings();
            SetupBackgroundServices();
            SysLogAppInfo();

            if (AfterUserLogin != null)
                await AfterUserLogin();

            SetFirstStartAfterInstallFalse();
            SetMenuPaneStatus();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei InitAfterStartUp");
        }
    }



    private static void SetupSetupService()
    {
        _settingsService = Container.Resolve<ISettingsService>();
    }

    /// <summary>
    /// Restores the navigation pane state that AppWindow_Closing saved, defaulting to open.
    /// </summary>
    private static void SetMenuPaneStatus()
    {
        var ls = Container.Resolve<ILocalSettingsService>();


        // The stored text is lower-cased first, so "True" and "true" both open the pane. Any other
        // value, such as "False", closes it.
        var isPaneOpen = ls.GetValue("AppCommon_IsPaneOpen", "true").ToLower().Equals("true");

        Shell.SetPaneOpen(isPaneOpen);
    }

    /// <summary>
    /// Polls every 200 ms on a thread-pool thread until MainRoot, its dispatcher, OnLaunched and
    /// the navigation view are all ready. The continuation then queues InitAfterStartUp on the UI
    /// dispatcher, because that phase shows dialogs and changes the Shell. The surrounding try only
    /// covers starting the task.
    /// </summary>
    private static void WaitForAppStartupToContinueInit()
    {
        try
        {
            Task.Run(() =>
                {
                    while (MainRoot == null || MainRoot.DispatcherQueue == null || !_launched ||
                           !NavigationViewLoaded)
                    {
                        Log.Information($"Startup: Warten bis die Anwendung vollständig gestartet ist.");
                        Thread.Sleep(200);
                    }
                })
                .ContinueWith(x =>
                {
                    // TryEnqueue returns false when the dispatcher no longer accepts work. In that
                    // case startup cannot continue and the process is ended.
                    if (!MainRoot.DispatcherQueue.TryEnqueue(async () =>
                        {
                            try
                            {
                                await Task.Delay(200);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, "Fehler beim Verzögern des Startvorgangs...");
                            }

                            await InitAfterStartUp();
                        }))
                    {
                        Log.Error(
                            "Fehler WaitForAppStartupToContinueInit:MainRoot.DispatcherQueue.TryEnqueue fehlgeschlagen.");
                        KillApp();
                    }
                });
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler SecondInitPhaseWithUserInteraction");
            KillApp();
        }
    }

    /// <summary>
    /// The user page is registered only when user management is on. Afterwards, subscribers add
    /// their own items through OnSetupMenuItems.
    /// </summary>
    private static void SetupMenuItems()
    {
        try
        {
            if (UserManagementEnabled)
                Shell.RegisterMenuItemFromSymbol(_menuTextUser, "SolmeRo.Common.Views.User.UserPage",
                    Symbol.Contact, true);

            OnSetupMenuItems?.Invoke(null, new OnSetupMenuItemsEventArgs());
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei SetupMenuItems");
            throw;
        }
    }

    private static void HandleLogLevel()
    {
        // Turns the stored level name into a LogEventLevel, ignoring case. Enum.TryParse also
        // accepts numbers: "warning" gives Warning and "3" gives Error. An empty or unknown value
        // leaves the Debug level from SetupLogger.
        if (Enum.TryParse(typeof(LogEventLevel), _settingsService.GetValue(SettingDefinitions.LogLevel, "").ToCharArray(),
                ignoreCase: true, out var level))
            if (level != null)
                _logLevelSwitch!.MinimumLevel = (LogEventLevel)level;
    }

    /// <summary>
    /// Reads the feature flags, where only the exact text "1" means on. A missing key or a value
    /// like "yes" means off. Read errors are logged and the properties that were not yet assigned
    /// keep their current values.
    /// </summary>
    private static void GetAppSettings()
    {
        var filePath = GetSettingFilePath();
        try
        {
            var parser = new FileIniDataParser();
            IniData data = parser.ReadFile(filePath);

            var setting = data["User"]["UserManagement"];
            UserManagementEnabled = setting == "1";

            setting = data["Data"]["DataTransfer"];
            DataTransferEnabled = setting == "1";

            setting = data["Data"]["KwpDrive"];
            // A missing key yields null, and then the "C:" default stays.
            if (setting != null)
                KwpDriveLetter = setting;

            setting = data["DB"]["UseSQLite"];
            UseSQLite = setting == "1";

            setting = data["DB"]["UseSQLServer"];
            UseSQLServer = setting == "1";

            // The server, user and password are loaded only when SQL Server is selected, so they
            // stay unset otherwise.
            if (UseSQLServer)
            {
                setting = data["SqlServer"]["Server"];
                SQLServer = setting;

                setting = data["SqlServer"]["User"];
                SQLServerUser = setting;

                setting = data["SqlServer"]["Password"];
                SQLServerPassword = setting;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Fehler beim Lesen der Einstellungsdatei ({filePath})");
        }

        try
        {
            // Makes sure the file starts with an empty line. The file is only rewritten when its
            // first line has text, and an empty file is left alone.
            var pathFileList = File.ReadAllLines(filePath).ToList();
            if (pathFileList.Count > 0)
                if (pathFileList[0] != "")
                {
                    pathFileList.Insert(0, "");
                    File.WriteAllLines(filePath, pathFileList);
                }
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Fehler beim Überprüfen der Einstellungsdatei ({filePath})");
        }
    }

    /// <summary>
    /// Sets both the current thread and the defaults for new threads, so work on thread-pool
    /// threads also formats de-DE, for example 1234.5 as "1.234,5".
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
    /// Copies the version and beta text from the Setup parameter. The license service gets the
    /// application name, GUID and data directory before its Init runs, and CheckLicenseAsync relies
    /// on that Init.
    /// </summary>
    private static void SetupMiscServices()
    {
        try
        {
            _userService = Container.Resolve<IUserService>();
            var vs = _scope.Resolve<IVersionService>();
            vs.CurrentAppVersion = _parameter.AppVersion;

            ApplicationVersion = _parameter.AppVersion;
            ApplicationBeta = _parameter.AppBeta;
            _licenseService = _scope.Resolve<ILicenseService>();
            _licenseService.SetParameter(ApplicationName, _parameter.AppGuid, AppDataDirectory);
            _licenseService.Init();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei SetupMiscServices");
            throw;
        }
    }

    /// <summary>
    /// Failures are wrapped in DbException with the stack trace appended to the message, which
    /// makes Init mark startup as failed.
    /// </summary>
    private static void CreateDBStorage()
    {
        try
        {
            DataStorage = new DataStorageSqlSugar();
        }
        catch (Exception ex)
        {
            var msg = ExHelper.GetExtendedMessage("Fehler beim Erzeugen des DB-Objekts:", ex);
            msg += ex.StackTrace;
            Log.Error(ex, msg);
            throw new DbException(msg, ex);
        }
    }

    /// <summary>
    /// Writes one debug entry to the system log with the version, an optional beta suffix and the
    /// instance id. For example, version 1.2.0 with beta "3" reads "1.2.0 Beta-3".
    /// </summary>
    private static void SysLogAppInfo()
    {
        try
        {
            var logService = Container.Resolve<ISysLogService>();
            var systemLockingService = Container.Resolve<ISystemLockingDbService>();
            var versionService = Container.Resolve<IVersionService>();
            if (logService == null || systemLockingService == null || versionService == null) return;

            var vers = versionService.CurrentAppVersion;
            var betaInfo = string.Empty;
            if (!string.IsNullOrEmpty(ApplicationBeta))
                betaInfo = " Beta-" + ApplicationBeta;
            var instanceId = systemLockingService.InstanceId.ToString();
            logService.Debug("VERSION", $"EinkaufsMonitor Version:{vers}{betaInfo} gestartet auf Instanz:{instanceId}",
                "");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei SysLogAppInfo");
            throw;
        }
    }

    /// <summary>
    /// Called as the last service step of startup, so only the run that saw the install treats
    /// itself as the first start.
    /// </summary>
    private static void SetFirstStartAfterInstallFalse()
    {
        try
        {
            if (_settingsService == null) return;
            _settingsService.FirstStartAfterInstall = false;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei SetFirstStartAfterInstallFalse");
            throw;
        }
    }

    private static void RemoveUnusedSettings()
    {
        try
        {
            if (_settingsService == null) return;
            _settingsService.RemoveUnusedSettings();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei RemoveUnusedSettings");
            throw;
        }
    }

    /// <summary>
    /// Skipped when user management is off. With no users, a first admin is created and its name is
    /// prefilled in the dialog. A login.txt of exactly two lines (user, password) allows a silent
    /// login, where an empty error counts as success. If the dialog is cancelled or anything
    /// throws, the process is killed.
    /// </summary>
    private static async Task HandleUserLogin()
    {
        if (!UserManagementEnabled) return;
        try
        {
            Log.Information("HandleUserLogin: SetupUserRoles..");
            SetupUserRoles?.Invoke(null, EventArgs.Empty);
            Log.Information("HandleUserLogin: GetAllUser..");
            var allUser = _userService.GetAllUser();

            var autoUserName = string.Empty;
            if (allUser.Count <= 0)
            {
                Log.Information("HandleUserLogin: Show Msg (first time admin)..");
                await ModalView.MessageDialogAsync(MainRoot,"Hinweis",
                    "Bitte melden Sie sich mit dem Benutzer 'admin' an.\r\nVergeben Sie ein neues Passwort.");

                autoUserName = _userService.GetFirstTimeAdminUser().UserName;
                NewAdminUserCreated = true;
            }

            // Subscribed before any login attempt, so the first successful login already sets the
            // admin menu visibility.
            _userService.CurrentUserChanged += CurrentUserChanged;

            var isLoggedIn = false;
            var loginFile = Path.Combine(AppDataDirectory, "login.txt");
            if (File.Exists(loginFile) && !NewAdminUserCreated)
            {
                var lines = File.ReadAllLines(loginFile);
                if (lines.Length == 2)
                {
                    var user = lines[0];
                    var pwd = lines[1];
                    _userService.Login(user,pwd, out var loginError);
                    isLoggedIn = string.IsNullOrEmpty(loginError);
                }
            }

            if (!isLoggedIn)
            {
                Log.Information("HandleUserLogin: Show LoginDlg..");
                isLoggedIn = await ModalView.LoginDialogAsync(MainRoot,autoUserName);
            }

            if (!isLoggedIn)
            {
                Log.Information("Benutzeranmeldung abgebrochen, Anwendung wird geschlossen.");
                await ModalView.MessageDialogAsync(MainRoot,"Fehler", "Benutzeranmeldung abgebrochen, Anwendung wird geschlossen.");
                KillApp();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unerwarteter Fehler bei der Benutzeranmeldung, Anwendung wird geschlossen.");
            await ModalView.MessageDialogAsync(MainRoot, "Fehler", "Unerwarteter Fehler bei der Benutzeranmeldung, Anwendung wird geschlossen");
            KillApp();
        }
    }

    /// <summary>
    /// On the first login, oldUser is null and the menus are always updated. After that, they are
    /// updated only when admin status changes: admin to admin is ignored, while admin to a normal
    /// user hides the menus.
    /// </summary>
    private static void CurrentUserChanged(object sender, UserLoginArgs e)
    {
        if (e.oldUser != null && e.newUser.IsAdmin == e.oldUser.IsAdmin) return;

        HandleAdminMenuItems(e.newUser.IsAdmin);
    }

    private static void HandleAdminMenuItems(bool newUserIsAdmin)
    {
        // Items are found by caption, so renaming a menu text without changing the matching field
        // breaks this lookup.
        var menuUser = Shell.GetNavigationViewItems()
            .FirstOrDefault(i => i.Content.ToString() == _menuTextUser);
        if (menuUser != null) menuUser.Visibility = newUserIsAdmin ? Visibility.Visible : Visibility.Collapsed;

        var menuSettings = Shell.GetNavigationViewItems()
            .FirstOrDefault(i => i.Content.ToString() == _menuTextSettings);
        if (menuSettings != null) menuSettings.Visibility = newUserIsAdmin ? Visibility.Visible : Visibility.Collapsed;

        OnHandleAdminMenuItems?.Invoke(null, new OnHandleAdminMenuItemsEventArgs() {IsAdmin = newUserIsAdmin});

        // Clears the active page after the visibility change.
        Shell.SetNoPageActive();
    }


    private static void CreateViewModels()
    {
        try
        {
            // Resolving the view model creates the singleton now. The returned instance is not
            // kept here.
            Container.Resolve<AboutViewModel>();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei CreateViewModels");
            throw;
        }
    }

    private static async Task CheckLicenseAsync()
    {
        try
        {
            // After the dialog for an invalid license, execution continues with the user count
            // check below.
            if (!_licenseService.IsLicenseValid)
            {
                var x = "Die Lizenz für diese Anwendung ist ungültig/abgelaufen." + Environment.NewLine;
                x += "Kontaktieren Sie bitte Ihren zuständigen Vertriebspartner.";

                await ModalView.LicenseExpireDialogAsync(MainRoot, x);
            }
            else
            {
                var ts = _licenseService.Expiration - DateTime.Now;
                // Warns when less than 21 days remain. ts.Days truncates: 20 days and 5 hours
                // shows 20, and 12 hours shows 0.
                if (ts < TimeSpan.FromDays(21))
                {
                    var days = ts.Days;
                    var msg = $"Die Lizenz für diese Anwendung läuft in {days} Tagen ab." + Environment.NewLine
                               + "Kontaktieren Sie bitte Ihren zuständigen Vertriebspartner.";
                    await ModalView.LicenseExpireDialogAsync(MainRoot, msg);
                }
            }

            if (_licenseService.Type != "Trial")
            {
                //check license count
                var allowedUsers = _licenseService.Count;
                // Counts active users other than "admin", ignoring case. For example, 5 allowed
                // and 7 counted means 2 users are deactivated after the message.
                var currentUsers = _userService.GetAllUser().Where(u => u.Active && u.UserName.ToLower() != "admin").ToList().Count;
                if (currentUsers > allowedUsers)
                {
                    var msg = $"Ihre Lizenz erlaubt maximal {allowedUsers} Benutzer.\r\nVon den vorhandenen {currentUsers} aktiven Benutzern werden {currentUsers-allowedUsers} deaktiviert.";
                    await ModalView.MessageDialogAsync(MainRoot, "Achtung", msg);
                    _userService.DisableActiveUserCountToLimit(allowedUsers);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler  bei der Lizenzprüfung");
            throw;
        }
    }

    private static void SetAppLocalDataDirectory()
    {
        AppDataDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SolmeRo",
            ApplicationName
        );
    }

    /// <summary>
    /// Started only after login and settings cleanup, each resolved from _scope.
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

    private static void SetupContainer()
    {
        var builder = new ContainerBuilder();

        // DataStorage must already exist, because this registers that exact instance.
        builder.RegisterInstance(DataStorage).As<IDataStorage>().SingleInstance();
        builder.RegisterType<SettingServiceDb>().As<ISettingsService>().SingleInstance();
        builder.RegisterType<LocalSettingServiceJson>().As<ILocalSettingsService>().SingleInstance();
        builder.RegisterType<SystemLockingDbService>().As<ISystemLockingDbService>().SingleInstance();

        builder.RegisterType<LicenseService>().As<ILicenseService>().SingleInstance();
        builder.RegisterType<VersionService>().As<IVersionService>().SingleInstance();
        builder.RegisterType<UserServiceDb>().As<IUserService>().SingleInstance();
        builder.RegisterType<EmailerService>().As<IEmailerService>().SingleInstance();
        builder.RegisterType<SysLogService>().As<ISysLogService>().SingleInstance();

        builder.RegisterType<OnlineBackgroundService>().As<IOnlineBackgroundService>().SingleInstance();
        builder.RegisterType<LicenseBackgroundService>().As<ILicenseBackgroundService>().SingleInstance();
        builder.RegisterType<SysLogBackgroundService>().As<ISysLogBackgroundService>().SingleInstance();


        //ViewModel
        builder.RegisterType<ShellViewModel>().AsSelf().SingleInstance();
        builder.RegisterType<StatusBarViewModel>().AsSelf().SingleInstance();
        builder.RegisterType<AboutViewModel>().AsSelf().SingleInstance();
        // Not SingleInstance, so each resolve creates a new editor view model.
        builder.RegisterType<SettingsEditorViewModel>().AsSelf();
        builder.RegisterType<UserMasterDetailViewModel>().AsSelf().SingleInstance();

        // Subscribers can add their own registrations before the build. In Autofac, a later
        // registration for the same service overrides an earlier one.
        OnSetupContainer.Invoke(null, new OnSetupContainerEventArgs() { Builder = builder });
        Container = builder.Build();
        // Begun right after the build, so _scope exists before any phase-two code resolves from
        // it.
        _scope = Container.BeginLifetimeScope();
    }

    private static void SetupLogger()
    {
        // The switch starts at Information, but the initializer lowers it to Debug. Debug then
        // stays in effect until HandleLogLevel applies the stored setting.
        _logLevelSwitch = new(LogEventLevel.Information)
        {
            MinimumLevel = LogEventLevel.Debug
        };

        // Writes to AppDataDirectory\<ApplicationName>.log. The file rolls daily and again at
        // 100000 bytes. At most 31 files are kept and older than 30 days are removed. shared
        // allows several processes to write to the same file.
        var loggerConfiguration = new LoggerConfiguration().WriteTo.File(
            AppDataDirectory + "\\" + ApplicationName + ".log",
            shared: true,
            retainedFileCountLimit: 31,
            rollOnFileSizeLimit: true,
            restrictedToMinimumLevel: LogEventLevel.Verbose,
            fileSizeLimitBytes: 100000,
            rollingInterval: RollingInterval.Day,
            retainedFileTimeLimit: TimeSpan.FromDays(30),
            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"
        );

        Log.Logger = loggerConfiguration
            .MinimumLevel.ControlledBy(_logLevelSwitch)
            .CreateLogger();

        var logString = $"Programm gestartet, Version {_parameter.AppVersion}";
        if (!string.IsNullOrEmpty(_parameter.AppBeta)) logString += " Beta-" + _parameter.AppBeta;
        Log.Information(logString);
    }

    /// <summary>
    /// The subscriber runs first and may set Cancel. The pane state and window geometry are saved
    /// even when closing is cancelled.
    /// </summary>
    private static void AppWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        OnAppWindowClosing?.Invoke(null, args);

        var ls = Container.Resolve<ILocalSettingsService>();
        ls.SetBoolValue("AppCommon_IsPaneOpen", Shell.GetPaneOpen());

        if (MainAppWindow != null)
        {
            var x = MainAppWindow.Position.X;
            var y = MainAppWindow.Position.Y;
            var w = MainAppWindow.Size.Width;
            var h = MainAppWindow.Size.Height;
            if (MainAppWindow.Presenter is OverlappedPresenter presenter)
                if (presenter != null)
                {
                    // The presenter state is stored as its enum name, for example "Maximized".
                    var state = presenter.State;
                    ls.SetValue("MW_state", state.ToString());
                }

            ls.SetValue("MW_posX", x.ToString());
            ls.SetValue("MW_posY", y.ToString());
            ls.SetValue("MW_sizeX", w.ToString());
            ls.SetValue("MW_sizeY", h.ToString());
        }

        // Only a close that nobody cancelled is logged.
        if (!args.Cancel) Log.Information("Die Anwendung wird geschlossen");
    }

    private static void _shell_Closed(object sender, WindowEventArgs args)
    {
    }

    #endregion
}
