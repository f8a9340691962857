using System.Runtime.CompilerServices;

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
