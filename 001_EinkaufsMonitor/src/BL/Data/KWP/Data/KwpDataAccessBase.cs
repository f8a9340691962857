/*
 * Holds one SQL Server connection and hands out typed table accessors bound to it. Callers first
 * call Init(serverInfo, tableName), which stores both and runs the subclass Init that creates the
 * accessors. They then call Connect to open the SqlSugarScope that queries and transactions need.
 * Every accessor from GetGenericAccess receives this object and the same per-instance lock.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Connection;
using SolmeRo.Common.Data;
using Serilog;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.KWP.Data;

public abstract class KwpDataAccessBase : IKwpDataAccessBase
{
    #region -- Deklarationen --
    /// <summary>
    /// Static, so shared by all subclasses: only the first Connect in the process writes the debug
    /// line.
    /// </summary>
    protected static bool _oneTimeLog = true;
    private KWPServerInfo? _kwpServerInfo;
    protected string TableName;
    private readonly object _dbLock = new();
    #endregion

    protected KwpDataAccessBase()
    {
    }

    protected abstract void Init();

    public SqlSugarScope? Scope { get; set; }

    /// <summary>
    /// Must run before Connect, which dereferences the stored server info.
    /// </summary>
    public void Init(KWPServerInfo kwpServerInfo, string tableName)
    {
        _kwpServerInfo = kwpServerInfo;
        TableName = tableName;
        Init();
    }

    public void BeginTransaction()
    {
        // Throws if Connect has not run or Disconnect has cleared the scope.
        Scope!.BeginTran();
    }

    public void CommitTransaction()
    {
        Scope!.CommitTran();
    }

    public void RollbackTransaction()
    {
        Scope!.RollbackTran();
    }

    public bool IsConnected { get; private set; }

    public void Connect()
    {
        try
        {
            string connectionString =
                $"Server={_kwpServerInfo!.Server}; " +
                $"Database={_kwpServerInfo!.DBName}; Connect Timeout=10;" +
                $"user id={_kwpServerInfo!.User}; pwd={_kwpServerInfo!.Password}; Encrypt=False";

            var db = new ConnectionConfig
            {
                ConnectionString = connectionString,
                DbType = DbType.SqlServer,
                IsAutoCloseConnection = true,
                LanguageType = LanguageType.English
            };

            if (_oneTimeLog)
            {
                _oneTimeLog = false;
                Log.Debug($"Verbindungsaufbau KWP-DB mit " +
                                 $"Server={_kwpServerInfo!.Server};Database={_kwpServerInfo!.DBName};" +
                                 $"user={_kwpServerInfo!.User}");
            }

            Scope = new SqlSugarScope(db);
            Scope.Open();
            IsConnected = true;
        }
        catch (Exception ex)
        {
            // Any failure, whether building the config or opening, is logged and rethrown as
            // DbException with the original inside; IsConnected is then not set to true.
            var message = "Fehler bei DB-Init.";
            Log.Error(ex, message);
            throw new DbException(message, ex);
        }
    }

    public void Disconnect()
    {
        try
        {
            // Does nothing when no scope exists; errors while closing are only logged, so callers
            // never get an exception from here.
            if (Scope is not null)
            {
                Scope.Close();
                Scope.Dispose();
                Scope = null;
                IsConnected = false;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error closing connection");
        }
    }

    public IKwpAccess<T> GetGenericAccess<T>(string tableName = "") where T : class, new()
    {
        try
        {
            // The accessor gets this object and _dbLock as constructor arguments, so all accessors
            // of one instance share a lock; any failure is logged and rethrown as DbException.
            var genericAccess = Activator.
                CreateInstance(typeof(GenericKwpAccess2<T>), this, _dbLock) as GenericKwpAccess2<T>;

            if (!string.IsNullOrEmpty(tableName))
            {
                genericAccess!.SetTableName(tableName);
            }

            return genericAccess!;
        }
        catch (Exception ex)
        {
            var message = "Fehler bei GetGenericAccess.";
            Log.Error(ex,message);
            throw new DbException(message, ex);
        }
    }
}
