/*
 * Wraps a SqlSugar SqlSugarScope for a SQL Server database described by KWPServerInfo.
 * KWPServerInfo must be set before Connect, which builds the connection string and then creates
 * and opens the scope. The transaction methods and GetGenericAccess work through that scope.
 * Disconnect closes, disposes and clears it. Every access object receives the same scope and the
 * single _dbLock instance.
 */
using System;
using SolmeRo.Common.Data;
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Connection;
using SqlSugar;
using Serilog;

namespace EinkaufsMonitor.BL.Data.KWP;

/// <summary>
/// This is the central Class handling database and entitys
/// </summary>
public class KWPDataStorage
{
    
    /// <summary>
    /// Handed to every GenericKwpAccess, so all of them share this one lock object.
    /// </summary>
    private readonly object _dbLock = new ();

    /// <summary>
    /// Connection Configuration
    /// </summary>
    public ConnectionConfig? ConnectionConfig { get; set; }

    public KWPServerInfo? KWPServerInfo {get; set; }

    /// <summary>
    /// Null until Connect succeeds and again after Disconnect.
    /// </summary>
    public SqlSugarScope? Scope;

    /// <summary>
    /// Transaction calls go straight to Scope, so they belong between Connect and Disconnect.
    /// </summary>
    public void BeginTransaction()
    {
        Scope.BeginTran();
    }

    public void CommitTransaction()
    {
        Scope.CommitTran();
    }

    public void Connect()
    {
        try
        {
            // Connect Timeout=10 bounds the login wait to ten seconds.
            string connectionString = $"Server={KWPServerInfo.Server}; " + 
                                      $"Database={KWPServerInfo.DBName}; Connect Timeout=10;" +
                                      $"user id={KWPServerInfo.User}; pwd={KWPServerInfo.Password}; Encrypt=False";

            ConnectionConfig = new ConnectionConfig()
            { 
                    ConnectionString = connectionString,
                    DbType = DbType.SqlServer,
                    IsAutoCloseConnection = true,
                    LanguageType = LanguageType.English
                     
            };

            var information = ConnectionConfig.DbType.ToString();

            Scope = new SqlSugarScope(ConnectionConfig);
            // Opening here makes connection errors surface inside Connect, where they get wrapped
            // below.
            Scope.Open();
        }
        catch (Exception e)
        {
            var msg = $"Fehler bei DB-Init.";
            Log.Error(e, msg);
            // Callers see only DbException, with the original exception as its inner exception.
            throw new DbException(msg, e);
        }
    }

    public void Disconnect()
    {
        try
        {
            // A second call finds Scope null and does nothing; errors while closing are logged,
            // not thrown.
            if (Scope != null)
            {
                Scope.Close();
                Scope.Dispose();
                Scope = null;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error closing connection");
        }
    }

    public IKwpAccess<T> GetGenericAccess<T>(string tableName = "") where T : class, new()
    {
        try
        {
            // Activator passes Scope and then the lock, so GenericKwpAccess<T> needs a constructor
            // taking them in that order; any failure becomes a DbException.
            object[] param = { Scope, _dbLock };
            var job = Activator.CreateInstance(typeof(GenericKwpAccess<T>), param);
            var dataAccess = (GenericKwpAccess<T>)job;
            if (!string.IsNullOrEmpty(tableName))
            {
                dataAccess.SetTableName(tableName);
            }

            return dataAccess;
        }
        catch (Exception e)
        {
            var msg = $"Fehler bei GetGenericAccess.";
            Log.Error(e, msg);
            throw new DbException(msg, e);
        }
    }

    public void RollbackTransaction()
    {
        Scope.RollbackTran();
    }
}
