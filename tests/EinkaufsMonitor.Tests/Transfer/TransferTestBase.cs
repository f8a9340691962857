using System.Net.Sockets;
using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Mandanten;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitor.Tests.Transfer;

/// <summary>
/// The local servers that `.ci/servers.sh start` runs on 127.0.0.1; it writes what runs where
/// (ports, users, passwords, folders) into servers.env under EM_TEST_SERVERS_DIR (default /tmp/em-test-servers).
/// </summary>
internal static class TestServers
{
    public const string Host = "127.0.0.1";

    private static readonly Dictionary<string, string> Values = Load();

    private static Dictionary<string, string> Load()
    {
        var dir = Environment.GetEnvironmentVariable("EM_TEST_SERVERS_DIR");
        var file = Path.Combine(string.IsNullOrEmpty(dir) ? "/tmp/em-test-servers" : dir, "servers.env");
        return File.Exists(file)
            ? File.ReadAllLines(file).Where(l => l.Contains('=')).ToDictionary(l => l[..l.IndexOf('=')], l => l[(l.IndexOf('=') + 1)..])
            : new Dictionary<string, string>();
    }

    public static string Get(string key) => Values[key];

    /// <summary>Null when every named port (e.g. "EM_FTP_PORT") answers, else why the test is skipped.</summary>
    public static string SkipReason(string[] portKeys)
    {
        if (Values.Count == 0)
            return "test servers not running (start them with: bash .ci/servers.sh start)";
        foreach (var key in portKeys)
        {
            try
            {
                using var client = new TcpClient();
                if (client.ConnectAsync(Host, int.Parse(Values[key])).Wait(2000)) continue;
            }
            catch (AggregateException) { }
            return $"test server for {key} does not answer on {Host}:{Values[key]}";
        }
        return null;
    }
}

/// <summary>A test that needs the local servers; skipped with the reason when they are not running.</summary>
public sealed class ServerFactAttribute : FactAttribute
{
    public ServerFactAttribute(params string[] portKeys)
    {
        Skip = TestServers.SkipReason(portKeys);
    }
}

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
