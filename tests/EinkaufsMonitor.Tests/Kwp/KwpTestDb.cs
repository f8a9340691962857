using System.Reflection;
using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitorBL.Services;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using SqlSugar;

namespace EinkaufsMonitor.Tests.Kwp;

/// <summary>
/// The app's services as App.OnSetupContainer joins them, on a temporary EM database with the app's
/// default settings (KWP and EM setting handlers), with the KWP
/// ERP database as a SQL Server database of the SqlSugar stand-in (its tables made from 005's KWP
/// types) that the KWP settings point at.
/// </summary>
internal sealed class KwpTestDb : IDisposable
{
    private readonly TempStorage _em = new();

    public string KwpDbName { get; } = "kwp_" + Guid.NewGuid().ToString("N");
    public SqlSugarScope Kwp { get; }
    public string Folder => _em.Folder;
    public ISettingsService Settings { get; }
    public UserServiceDb Users { get; }
    public SysLogService SysLog { get; }
    public BelegDbService Belege { get; }
    public GHServiceLocalDb Ghs { get; }
    public LocalSettingServiceJson LocalSettings { get; } = new();
    public RecordingNotifications Notifications { get; } = new();
    public MandantenService Mandanten { get; }

    public KwpTestDb()
    {
        EmDbTables.Init(_em.Storage);
        Settings = new SettingServiceDb(_em.Storage);
        new KwpSettingHandler(Settings).EnsureSettings();
        new EmSettingHandler(Settings).EnsureSettings();
        Settings.SetValue(KwpKeys.KwpDbServer, "localhost");
        Settings.SetValue(KwpKeys.KwpDbDatabase, KwpDbName);
        Settings.SetValue(KwpKeys.KwpDbUser, "kwp");
        Settings.SetValue(KwpKeys.KwpDbPassword, PasswordHelper.Encode("geheim"));
        // The default folders (C:\bnwin\...) become folders in the temporary directory.
        Settings.SetValue(KwpKeys.KwpArchivPdfDirectory, Path.Combine(_em.Folder, "Scans"));
        Settings.SetValue(KwpKeys.KwpUglOutDir, Path.Combine(_em.Folder, "Online"));
        Settings.SetValue(KwpKeys.KwpeRechnungskontrolleDir, Path.Combine(_em.Folder, "ZuGFerd"));
        // KwpArchivDb keeps its connection in a static field, so only the tests that run alone
        // (KwpProcessWideTests) use the archive database; the others export the archive file.
        Settings.SetValue(KwpKeys.KwpArchivOption, KwpKeys.Archiv_Option1);
        Users = new UserServiceDb(_em.Storage);
        SysLog = new SysLogService(_em.Storage, Users);
        Belege = new BelegDbService(_em.Storage);
        Ghs = new GHServiceLocalDb(_em.Storage);
        LocalSettings.SetDataDirectory(_em.Folder);
        Mandanten = new MandantenService(LocalSettings, Notifications);
        Kwp = CreateKwpDatabase(KwpDbName);
    }

    /// <summary>A SQL Server database of the stand-in with every table of 005's KWP types.</summary>
    public static SqlSugarScope CreateKwpDatabase(string name)
    {
        var scope = new SqlSugarScope(new ConnectionConfig
        {
            ConnectionString = $"Server=localhost;Database={name};user id=kwp;pwd=geheim",
            DbType = DbType.SqlServer,
            IsAutoCloseConnection = true
        });
        scope.DbMaintenance.CreateDatabase();
        scope.CodeFirst.InitTables(typeof(rebEinRechnung).Assembly.GetTypes()
            .Where(t => t.Namespace == typeof(rebEinRechnung).Namespace && t.GetCustomAttribute<SugarTable>() != null)
            .ToArray());
        return scope;
    }

    /// <summary>A KwpDataService as the container makes it: connection from the KWP settings or the chosen tenant.</summary>
    public KwpDataService NewKwpDataService() => new(Mandanten, Settings);

    /// <summary>KwpErService as the program builds it, on a KWP data service of its own.</summary>
    public KwpErService NewErService()
    {
        var kwp = NewKwpDataService();
        return new KwpErService(Settings, Belege, Users, SysLog, kwp, new LieferantenService(kwp, Ghs, Mandanten));
    }

    public void Seed<T>(params T[] rows) where T : class, new()
    {
        foreach (var row in rows)
            Kwp.Insertable(row).ExecuteCommand();
    }

    public List<T> Rows<T>() where T : class, new() => Kwp.Queryable<T>().ToList();

    /// <summary>Logs a user in, as the app does before any job runs.</summary>
    public User Login(string abbreviation)
    {
        var user = new User { UserName = abbreviation, Abbreviation = abbreviation, Active = true };
        Users.SetPassword(user, "pw");
        Assert.True(Users.Login(abbreviation, "pw", out _));
        return user;
    }

    public static Beleg Rechnung(string nummer, string projekt = "", string bestellung = "") => new()
    {
        BelegArt = BelegArtHandler.FromBelegArt(BelegArt.Rechnung),
        BelegNummer = nummer,
        BelegDatum = new DateTime(2025, 3, 14),
        LieferDatum = new DateTime(2025, 3, 12),
        FaelligkeitsDatum = new DateTime(2025, 4, 13),
        ProjektNummer = projekt,
        BestellNummer = bestellung,
        LieferantAdressKuerzel = "GC",
        LieferantKatalogName = "GC",
        LieferantenNummer = "70010",
        NettoGesamtBetrag = 100m,
        MwStGesamtBetrag = 19m,
        BruttoGesamtBetrag = 119m,
        KundenauftragsText = "Bad EG",
        Kommision = "",
        Besteller = "",
        VorgangsNummer = "V-" + nummer,
        KundenauftragsNummer = ""
    };

    public static BelegPosition Position(Beleg beleg, int nummer, string artikel, decimal menge, decimal netto,
        PositionsArt art = PositionsArt.Normal) => new()
    {
        BelegId = beleg.ID,
        PositionsArt = art,
        PositionsNummerLieferant = nummer,
        ArtikelNummerLieferant = artikel,
        ArtikelName = "Artikel " + artikel,
        Menge = menge,
        Mengeneinheit = "ST",
        PreiseinheitMenge = 1,
        NettoBetragGesamt = netto,
        NettoBetragEinzelpreisJePE = menge == 0 ? 0 : netto / menge
    };

    public void Dispose()
    {
        Kwp.Dispose();
        _em.Dispose();
        try { File.Delete(SqlSugarScopeFile(KwpDbName)); } catch (IOException) { }
    }

    public static string SqlSugarScopeFile(string name) =>
        Path.Combine(Environment.GetEnvironmentVariable("SQLSUGAR_STUB_DIR") ?? "", name + ".db");
}

/// <summary>IUserNotificationService with fixed answers that records what the job told the user.</summary>
internal sealed class RecordingNotifications : IUserNotificationService
{
    public List<(NotificationLevel Level, string Message)> Messages { get; } = new();
    public bool Confirm { get; set; } = true;
    public bool? ConfirmThreeWay { get; set; } = false;

    public Task NotifyAsync(NotificationLevel level, string title, string message)
    {
        Messages.Add((level, message));
        return Task.CompletedTask;
    }

    public Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(Confirm);

    public Task<bool?> ConfirmAsync(string title, string message, string yesButtonText, string noButtonText, string cancelButtonText) =>
        Task.FromResult(ConfirmThreeWay);
}
