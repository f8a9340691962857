using System.Net.Sockets;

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
