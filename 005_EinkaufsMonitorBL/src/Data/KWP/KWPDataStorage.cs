/*
 * Wraps one SqlSugar connection to a SQL Server KWP database. Connect builds the connection string
 * from KWPServerInfo, which must be set beforehand, then creates and opens a SqlSugarScope. The
 * transaction methods and GetGenericAccess all work through that Scope, so they depend on Connect
 * having run. Every GenericKwpAccess created here gets the same Scope and the same lock object.
 * Errors in Connect and GetGenericAccess are logged and rethrown as DbException.
 */
using System;
using System.Linq.Expressions;

using Serilog;

using SqlSugar;

using SolmeRo.CommonBL.Data.SqlSugar;
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Connection;

namespace EinkaufsMonitorBL.Data.KWP
{
    public class KWPDataStorage
    {
        /// <summary>
        /// A single lock instance handed to every access object from this storage, so they all
        /// share it.
        /// </summary>
        private readonly object _dbLock = new object();

        /// <summary>
        /// Null until Connect and set back to null by a successful Disconnect.
        /// </summary>
        public SqlSugarScope Scope;

        public ConnectionConfig ConnectionConfig { get; set; }

        public KWPServerInfo KWPServerInfo { get; set; }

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
                // Connect Timeout=10 limits each connection attempt to ten seconds, and
                // Encrypt=False turns off transport encryption for it.
                var connection = $"Server={KWPServerInfo.Server}; " +
                                      $"Database={KWPServerInfo.DBName}; Connect Timeout=10;" +
                                      $"user id={KWPServerInfo.User}; pwd={KWPServerInfo.Password}; Encrypt=False";
                // IsAutoCloseConnection makes SqlSugar close the connection after each operation
                // instead of keeping it open.
                ConnectionConfig = new ConnectionConfig()
                {
                    ConnectionString = connection,
                    DbType = DbType.SqlServer,
                    IsAutoCloseConnection = true,
                    LanguageType = LanguageType.English
                };

                var testType = ConnectionConfig.DbType.ToString();
                Scope = new SqlSugarScope(ConnectionConfig);
                // Opening at once makes an unreachable server or rejected login fail inside
                // Connect, where it is wrapped as DbException.
                Scope.Open();
            }
            catch (Exception ex)
            {
                var exceptionMessage = $"Fehler bei DB-Init.";
                Log.Error(ex, exceptionMessage);
                throw new DbException(exceptionMessage, ex);
            }
        }

        public void Disconnect()
        {
            try
            {
                // The null check makes repeated calls, or a call before Connect, do nothing.
                if (Scope != null)
                {
                    Scope.Close();
                    Scope.Dispose();
                    Scope = null;
                }
            }
            catch (Exception ex)
            {
                // Only logged. If Close throws, Dispose and the reset to null are skipped, so
                // Scope keeps its old value.
                Log.Error(ex, "Error closing connection");
            }
        }

        public IKwpAccess<T> GetGenericAccess<T>(string tableName = "") where T : class, new()
        {
            try
            {
                // Uses reflection, so GenericKwpAccess<T> needs a constructor taking the Scope and
                // the lock object, in that order.
                var access = (GenericKwpAccess<T>)Activator.CreateInstance(typeof(GenericKwpAccess<T>), Scope, _dbLock);
                // An empty name leaves the access object's own table choice unchanged.
                if (!string.IsNullOrEmpty(tableName))
                {
                    access.SetTableName(tableName);
                }
                return access;
            }
            catch (Exception ex)
            {
                var exceptionMessage = $"Fehler bei GetGenericAccess.";
                Log.Error(ex, exceptionMessage);
                throw new DbException(exceptionMessage, ex);
            }
        }

        public void RollbackTransaction()
        {
            Scope.RollbackTran();
        }
    }
}
