using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Mandanten;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitor.Tests.Transfer;

/// <summary>
/// The program's own services on a temporary database, with the data folder (DatenVerzeichnis) in the temp folder.
/// </summary>
public abstract class TransferTestBase : IDisposable
{
    private readonly TempStorage _db = new();

    protected readonly ISettingsService Settings;
    protected readonly UserServiceDb Users;
    protected readonly SysLogService SysLog;
    protected readonly MandantenService Mandanten = new(null, null);
    protected readonly string DataDir;

    /// <summary>Unique per test, for remote folders and addresses that other tests must not see.</summary>
    protected readonly string Id = Guid.NewGuid().ToString("N")[..12];

    protected TransferTestBase()
    {
        EmDbTables.Init(_db.Storage);
        Settings = new SettingServiceDb(_db.Storage);
        Users = new UserServiceDb(_db.Storage);
        SysLog = new SysLogService(_db.Storage, Users);
        DataDir = Path.Combine(_db.Folder, "Daten");
        Settings.SetValue(EmKeys.DatenVerzeichnis, DataDir);
    }

    protected SolmeRo.CommonBL.Data.Interface.IDataStorage Storage => _db.Storage;

    protected string[] Errors => SysLog.GetLog().Where(l => l.EventLevel == EventLevel.ERROR).Select(l => l.Message).ToArray();

    protected string[] Infos => SysLog.GetLog().Where(l => l.EventLevel == EventLevel.INFO).Select(l => l.Message).ToArray();

    /// <summary>Names of the files directly in a folder below DatenVerzeichnis, sorted; empty when it is missing.</summary>
    protected string[] FilesIn(string subFolder)
    {
        var dir = Path.Combine(DataDir, subFolder);
        return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).Order().ToArray() : Array.Empty<string>();
    }

    public void Dispose() => _db.Dispose();
}
