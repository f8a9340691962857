/*
 * Builds the import services of the business layer for one test, on a temporary EM database with a
 * data folder beside it and a KWP database of its own, and offers helpers to drive them. The
 * constructor works in a fixed order: tables and default settings first, then the data folder and
 * KWP connection values, then the services that are given those settings. A test drops a file into
 * the inbox with Drop, runs a service from NewImportFileService, and then reads the result back
 * with Stored and LogText. Dispose closes the KWP scope before it removes the temporary storage.
 */
using System.Text;
using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Import;
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Transfer;
using EinkaufsMonitorBL.UGL.Processor;
using SolmeRo.CommonBL.Services;
using SqlSugar;

namespace EinkaufsMonitor.Tests.Import;

/// <summary>
/// The import services wired as the program wires them (001 App/BackgroundTransferService), on a
/// temporary EM database, a data folder beside it and a KWP database of its own (SqlSugar stand-in).
/// </summary>
internal sealed class ImportWorld : IDisposable
{
    /// <summary>
    /// Owns the temporary EM storage and its folder, and the data folder and the tenant files are
    /// placed inside it.
    /// </summary>
    private readonly TempStorage _db = new();

    public string DatenDir { get; }
    public string Inbox => Path.Combine(DatenDir, "Belegeingang");
    public SqlSugarScope Kwp { get; }
    public ISettingsService Settings { get; }
    public BelegDbService Belege { get; }
    public GHServiceLocalDb Ghs { get; }
    public SysLogService SysLog { get; }
    public KostentraegerAnalyserService Kostentraeger { get; }

    private readonly UserServiceDb _users;
    private readonly MandantenService _mandanten;
    private readonly KwpDataService _kwpData;

    public ImportWorld()
    {
        var storage = _db.Storage;
        // The tables must exist before any setting or service touches the storage.
        EmDbTables.Init(storage);

        Settings = new SettingServiceDb(storage);
        // Defaults are ensured first so the SetValue calls below overwrite them and are not
        // overwritten themselves.
        new EmSettingHandler(Settings).EnsureSettings();
        new KwpSettingHandler(Settings).EnsureSettings();
        DatenDir = Path.Combine(_db.Folder, "Daten");
        Settings.SetValue(EmKeys.DatenVerzeichnis, DatenDir);

        // A GUID in the name gives every instance its own KWP database, so tests running side by
        // side share no rows.
        var kwpName = "kwp_import_" + Guid.NewGuid().ToString("N");
        Settings.SetValue(KwpKeys.KwpDbServer, "localhost");
        Settings.SetValue(KwpKeys.KwpDbDatabase, kwpName);
        Kwp = new SqlSugarScope(new ConnectionConfig
        {
            DbType = DbType.SqlServer,
            ConnectionString = $"Server=localhost; Database={kwpName}",
            IsAutoCloseConnection = true
        });
        // Creates the database before its tables, and only the listed tables are made, which are
        // the KWP types the import reaches.
        Kwp.DbMaintenance.CreateDatabase();
        Kwp.CodeFirst.InitTables(typeof(Projekt), typeof(Regie), typeof(Bestellung),
            typeof(adrAdressen), typeof(adrKonditionen), typeof(KATALOG), typeof(adrOrte));

        _users = new UserServiceDb(storage);
        SysLog = new SysLogService(storage, _users);
        Belege = new BelegDbService(storage);
        Ghs = new GHServiceLocalDb(storage);
        var local = new LocalSettingServiceJson();
        local.SetDataDirectory(_db.Folder);
        // The tenant service reads its local settings from the temporary folder.
        _mandanten = new MandantenService(local, null);
        _kwpData = new KwpDataService(_mandanten, Settings);
        // Kostentraeger gets its own KwpErService and LieferantenService, separate from those that
        // NewImportFileService builds.
        var erService = NewKwpErService(NewLieferantenService());
        Kostentraeger = new KostentraegerAnalyserService(Settings, erService);
    }

    public LieferantenService NewLieferantenService() => new(_kwpData, Ghs, _mandanten);

    private KwpErService NewKwpErService(LieferantenService lieferanten) =>
        new(Settings, Belege, _users, SysLog, _kwpData, lieferanten);

    /// <summary>A fresh ImportFileService, as the container builds it at start.</summary>
    public ImportFileService NewImportFileService()
    {
        // One LieferantenService is passed both to the ER service and to the import service, so
        // the two share it.
        var lieferanten = NewLieferantenService();
        var erService = NewKwpErService(lieferanten);
        return new ImportFileService(Settings, Belege, Ghs, _users, new UglProcessService(), SysLog, erService,
            new KostentraegerAnalyserService(Settings, erService), lieferanten, _mandanten,
            new KwpBestellungAbgleichService(_kwpData));
    }

    /// <summary>
    /// Writes UTF-8 without a byte order mark, so the file starts directly with the content.
    /// </summary>
    public string Drop(string name, string content) => Drop(name, new UTF8Encoding(false).GetBytes(content));

    public string Drop(string name, byte[] content)
    {
        // Creates the inbox on the first drop, and later drops into the same inbox reuse it.
        Directory.CreateDirectory(Inbox);
        var path = Path.Combine(Inbox, name);
        File.WriteAllBytes(path, content);
        return path;
    }

    public Beleg Stored(Func<Beleg, bool> which)
    {
        // Single throws when no stored document or more than one matches, so a test fails on a
        // missing or doubled import.
        var beleg = Belege.GetAllBelege().Single(which);
        Belege.LoadPositionen(beleg);
        Belege.LoadDateien(beleg);
        return beleg;
    }

    public string LogText() => string.Join("\n", SysLog.GetLog().Select(l => l.EventLevel + " " + l.Message + " " + l.Details));

    public void Dispose()
    {
        // The KWP connection is released before the storage folder is deleted.
        Kwp.Dispose();
        _db.Dispose();
    }
}
