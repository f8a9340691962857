/*
 * Builds a throwaway SQLite-backed DataStorageSqlSugar in a fresh temp folder for each instance.
 * Dispose releases the pooled SQLite handles and then deletes that folder.
 */
using SolmeRo.CommonBL.Data.SqlSugar;
using SqlSugar;

namespace EinkaufsMonitor.Tests;

/// <summary>
/// A temporary folder with an initialised DataStorageSqlSugar on a SQLite file in it.
/// </summary>
public sealed class TempStorage : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("em-test-").FullName;

    public DataStorageSqlSugar Storage { get; }

    public TempStorage()
    {
        Storage = new DataStorageSqlSugar
        {
            ConnectionConfig = new ConnectionConfig
            {
                DbType = DbType.Sqlite,
                ConnectionString = $"DataSource={Path.Combine(Folder, "test.sqlite3")}",
                InitKeyType = InitKeyType.Attribute,
                IsAutoCloseConnection = true
            }
        };
        Storage.Init();
    }

    public void Dispose()
    {
        // Pooled connections can keep the SQLite file open, so they are cleared before the delete.
        // If the delete still fails with an IOException, the folder is simply left behind.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
