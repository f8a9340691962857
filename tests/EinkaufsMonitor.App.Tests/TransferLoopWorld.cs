/*
 * Sets up a test environment for the background transfer loop. A module initializer gives the run
 * one fresh folder for SQL Server databases and sends all Serilog output into one in-memory sink
 * shared by the whole process. TransferLoopWorld builds a temporary SQLite database with default
 * settings and a new KWP database, then creates the services in dependency order, each taking the
 * ones built before it. NewLoop wraps the licence service in a counter and builds the loop from
 * those services. Dispose clears SQLite connection pools before it deletes the world's folder.
 */
using System.Runtime.CompilerServices;
using EinkaufsMonitor.Services;
using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Import;
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Transfer;
using EinkaufsMonitorBL.Transfer.EMail;
using EinkaufsMonitorBL.Transfer.FTP;
using EinkaufsMonitorBL.UGL.Processor;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using SolmeRo.CommonBL.Data.SqlSugar;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Services.License;
using SolmeRo.CommonBL.Services.Version;
using SqlSugar;

namespace EinkaufsMonitor.App.Tests;

internal static class TestRun
{
    /// <summary>
    /// One folder per test run for the SQL Server databases of the SqlSugar stand-in (KWP), and the
    /// Serilog messages of the run, which the transfer loop writes besides the system log.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        // This is set process-wide before any test runs, so the folder named by SQLSUGAR_STUB_DIR
        // is new for each run and shared by every test in it.
        Environment.SetEnvironmentVariable("SQLSUGAR_STUB_DIR", Directory.CreateTempSubdirectory("em-app-sqlserver-").FullName);
        // Replaces the global logger for the whole process, at Debug level, so debug messages
        // reach the sink as well.
        Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(LogMessages).CreateLogger();
    }

    /// <summary>
    /// Static and never cleared, so Contains also finds messages that earlier tests in the same run
    /// logged.
    /// </summary>
    public static readonly MessageSink LogMessages = new();

    public sealed class MessageSink : ILogEventSink
    {
        private readonly List<string> _messages = new();
        /// <summary>
        /// RenderMessage fills the template's property values into the text. The lock covers the
        /// case where loop threads emit while a test is reading.
        /// </summary>
        public void Emit(LogEvent logEvent) { lock (_messages) _messages.Add(logEvent.RenderMessage()); }
        /// <summary>
        /// This is a substring match against any message captured so far.
        /// </summary>
        public bool Contains(string text) { lock (_messages) return _messages.Any(m => m.Contains(text)); }
    }
}

/// <summary>
/// The transfer loop and the services it calls, wired as App.OnSetupContainer registers them, on a
/// temporary database with the data folder (DatenVerzeichnis), KWP's UGL out-folder and a KWP database
/// of their own. The licence service is the program's own; its Init reads the Windows registry, so
/// here it stays as the program finds it without a licence: not valid.
/// </summary>
public sealed class TransferLoopWorld : IDisposable
{
    /// <summary>
    /// Created as a field initializer, before the constructor body runs, so the database path built
    /// in the constructor can already use it.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("em-app-test-").FullName;
    public DataStorageSqlSugar Storage { get; }
    public ISettingsService Settings { get; }
    public SysLogService SysLog { get; }
    public GHServiceLocalDb Ghs { get; }
    public BelegDbService Belege { get; }
    public LicenseService License { get; }
    public SystemLockingDbService Locks { get; }
    public DownloadService Download { get; }
    public ImportFileService Import { get; }
    /// <summary>
    /// Computed from Folder on each read. Nothing in this class creates the Daten, Belegeingang or
    /// bnwin\Online folders.
    /// </summary>
    public string DataDir => Path.Combine(Folder, "Daten");
    public string Inbox => Path.Combine(DataDir, "Belegeingang");
    public string KwpUglOut => Path.Combine(Folder, "bnwin", "Online");

    private readonly UserServiceDb _users;
    private readonly MandantenService _mandanten;
    private readonly KwpDataService _kwpData;
    private readonly EmailService _email;
    private readonly DailyMailNotificationService _dailyMail;

    public TransferLoopWorld()
    {
        Storage = new DataStorageSqlSugar
        {
            ConnectionConfig = new ConnectionConfig
            {
                DbType = DbType.Sqlite,
                ConnectionString = $"DataSource={Path.Combine(Folder, "em.sqlite3")}",
                InitKeyType = InitKeyType.Attribute,
                IsAutoCloseConnection = true
            }
        };
        // Storage is initialised before EmDbTables.Init creates the app's tables on it.
        Storage.Init();
        EmDbTables.Init(Storage);

        Settings = new SettingServiceDb(Storage);
        new Setting.TransferSettingHandler(Settings).EnsureSettings();
        new EmSettingHandler(Settings).EnsureSettings();
        new KwpSettingHandler(Settings).EnsureSettings();
        // Set after the three EnsureSettings calls, which points the data folder into this world's
        // Folder.
        Settings.SetValue(EmKeys.DatenVerzeichnis, DataDir);

        // The "N" format gives 32 hex digits without hyphens, so each world gets its own KWP
        // database name.
        var kwpName = "kwp_app_" + Guid.NewGuid().ToString("N");
        Settings.SetValue(KwpKeys.KwpDbServer, "localhost");
        Settings.SetValue(KwpKeys.KwpDbDatabase, kwpName);
        // This scope only creates the database and these seven tables and is then disposed. The
        // services reach the database through the KwpDbServer and KwpDbDatabase settings above.
        using (var kwp = new SqlSugarScope(new ConnectionConfig { DbType = DbType.SqlServer, ConnectionString = $"Server=localhost; Database={kwpName}", IsAutoCloseConnection = true }))
        {
            kwp.DbMaintenance.CreateDatabase();
            kwp.CodeFirst.InitTables(typeof(Projekt), typeof(Regie), typeof(Bestellung), typeof(adrAdressen), typeof(adrKonditionen), typeof(KATALOG), typeof(adrOrte));
        }

        _users = new UserServiceDb(Storage);
        SysLog = new SysLogService(Storage, _users);
        Belege = new BelegDbService(Storage);
        Ghs = new GHServiceLocalDb(Storage);
        var local = new LocalSettingServiceJson();
        local.SetDataDirectory(Folder);
        // MandantenService is given null for its second argument. DownloadService,
        // ImportFileService and the mail services all share this one instance.
        _mandanten = new MandantenService(local, null);
        _kwpData = new KwpDataService(_mandanten, Settings);
        var lieferanten = new LieferantenService(_kwpData, Ghs, _mandanten);
        var erService = new KwpErService(Settings, Belege, _users, SysLog, _kwpData, lieferanten);

        License = new LicenseService(Storage);
        Locks = new SystemLockingDbService(Storage);
        // CreateDirectory returns the created directory, so FullName hands Locks the absolute path
        // of its own "instanz" folder.
        Locks.SetDataDirectory(Directory.CreateDirectory(Path.Combine(Folder, "instanz")).FullName);
        Download = new DownloadService(new FTPService(), Ghs, Settings, Belege, SysLog, _mandanten);
        Import = new ImportFileService(Settings, Belege, Ghs, _users, new UglProcessService(), SysLog, erService,
            new KostentraegerAnalyserService(Settings, erService), lieferanten, _mandanten, new KwpBestellungAbgleichService(_kwpData));
        // One MicrosoftIdentityHandler is shared by EmailService and by the EmailSendService
        // inside the daily-mail service.
        var microsoft = new MicrosoftIdentityHandler(new MicrosoftIdentiyTokenCacheHelper(Settings));
        _email = new EmailService(Settings, SysLog, microsoft, null, _mandanten);
        _dailyMail = new DailyMailNotificationService(Belege, _users, new EmailSendService(Settings, microsoft, SysLog, null), Settings, SysLog, _mandanten);
    }

    /// <summary>The program's licence service as the loop sees it, counting how often the loop asks whether it is valid.</summary>
    public LicenseCheckCounter LicenseSeenByLoop { get; private set; }

    /// <summary>The loop as the container builds it; it reads the settings when it is created.</summary>
    public BackgroundTransferService NewLoop()
    {
        // A new counter on every call, so ValidityReads starts at zero for each loop built. The
        // property holds only the latest counter.
        LicenseSeenByLoop = new LicenseCheckCounter(License);
        // VersionService gets the uncounted License, so its licence reads do not show up in
        // ValidityReads.
        return new(Download, Import, _email, Settings, LicenseSeenByLoop, Ghs, new VersionService(License), Locks, SysLog, _dailyMail);
    }

    public string[] SysLogInfos => SysLog.GetLog().Where(l => l.EventLevel == EventLevel.INFO).Select(l => l.Message).ToArray();

    /// <summary>
    /// Each read queries the sys log again. Every error entry becomes its Message and Details
    /// joined by a space.
    /// </summary>
    public string[] SysLogErrors => SysLog.GetLog().Where(l => l.EventLevel == EventLevel.ERROR).Select(l => l.Message + " " + l.Details).ToArray();

    public void Dispose()
    {
        // Pooled SQLite connections can keep em.sqlite3 open, so the pools are cleared before the
        // folder is deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // An IOException is swallowed, and the folder then stays behind in the temp directory.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

/// <summary>
/// Hands every call on to the program's licence service unchanged and counts the reads of
/// IsLicenseValid, so a test can tell whether a pass got as far as the licence check.
/// </summary>
public sealed class LicenseCheckCounter(ILicenseService licenseService) : ILicenseService
{
    private int _validityReads;
    /// <summary>
    /// Volatile.Read lets a test thread see increments that Interlocked made on the loop's thread.
    /// </summary>
    public int ValidityReads => Volatile.Read(ref _validityReads);

    public bool IsLicenseValid
    {
        get
        {
            // The read is counted before it is forwarded, so it counts even when the inner getter
            // throws.
            Interlocked.Increment(ref _validityReads);
            return licenseService.IsLicenseValid;
        }
    }

    public Guid InstanceId => licenseService.InstanceId;
    public Guid LicenseId => licenseService.LicenseId;
    public string User => licenseService.User;
    public string EMail => licenseService.EMail;
    public string Company => licenseService.Company;
    public string Type => licenseService.Type;
    public DateTime Expiration => licenseService.Expiration;
    public int Count => licenseService.Count;
    public string[] Errors => licenseService.Errors;
    public string[] Features => licenseService.Features;

    public event EventHandler LicenseChanged
    {
        // Subscriptions go straight to the inner service, so it raises LicenseChanged to these
        // handlers itself, without the counter in between.
        add => licenseService.LicenseChanged += value;
        remove => licenseService.LicenseChanged -= value;
    }

    public void SetNewLicense(string xmlLicense, bool onlyFeature, Standard.Licensing.License license) => licenseService.SetNewLicense(xmlLicense, onlyFeature, license);
    public string[] CheckLicenseForErrors(string xmlLicense, out bool onlyFeature, out Standard.Licensing.License license) => licenseService.CheckLicenseForErrors(xmlLicense, out onlyFeature, out license);
    public void Init() => licenseService.Init();
    public void SetParameter(string appName, Guid appGuid, string appLicenseDirectory) => licenseService.SetParameter(appName, appGuid, appLicenseDirectory);
    public bool IsFeatureActive(string feature) => licenseService.IsFeatureActive(feature);
}
