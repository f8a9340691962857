using System.Runtime.CompilerServices;

// The services keep process-wide state (LieferantenService's supplier list, the KWP archive
// connection), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EinkaufsMonitor.Tests;

internal static class StubDirectory
{
    /// <summary>
    /// The SqlSugar stand-in keeps each SQL Server database (the app's own and KWP) as a SQLite
    /// file in SQLSUGAR_STUB_DIR: one fresh folder for the whole test run.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("SQLSUGAR_STUB_DIR", Directory.CreateTempSubdirectory("em-sqlserver-").FullName);
    }
}
