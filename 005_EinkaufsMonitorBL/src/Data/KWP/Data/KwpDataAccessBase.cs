/*
 * Base for each KWP data-access group: Init(serverInfo, tableName) stores the connection data and
 * table name and then runs the subclass Init, which creates table accesses through
 * GetGenericAccess. Connect opens a SqlSugarScope built from the stored server info and Disconnect
 * closes and releases it. The transaction methods act on that scope, so they need Connect first.
 */
using System;
using SolmeRo.CommonBL.Data.SqlSugar;
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Connection;
using Serilog;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Data
{
    public abstract class KwpDataAccessBase : IKwpDataAccessBase
    {
        /// <summary>
        /// One lock per instance, passed to every access this instance creates.
        /// </summary>
        private readonly object _dbLock = new object();

        protected string TableName;

        public SqlSugarScope Scope { get; set; }

        private KWPServerInfo _kwpServerInfo;

        protected KwpDataAccessBase()
        {

        }

        protected abstract void Init();

        public void Init(KWPServerInfo kwpServerInfo, string tableName)
        {
            _kwpServerInfo = kwpServerInfo;
            // TableName is set before the subclass Init runs, so that Init can pass it on.
            TableName = tableName;

            Init();
        }

        public void BeginTransaction()
        {
            Scope.BeginTran();
        }

        public void CommitTransaction()
        {
            Scope.CommitTran();
        }

        public void RollbackTransaction()
        {
            Scope.RollbackTran();
        }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            try
            {
                // Connect Timeout is 10 seconds; any failure, including a null server info when
                // Init was never called, is logged, rethrown as DbException and leaves IsConnected
                // unchanged.
                var connString = $"Server={_kwpServerInfo.Server}; " +
                                 $"Database={_kwpServerInfo.DBName}; Connect Timeout=10;" +
                                 $"user id={_kwpServerInfo.User}; pwd={_kwpServerInfo.Password}; Encrypt=False";

                var kwpDB = new ConnectionConfig
                {
                    ConnectionString = connString,
                    DbType = DbType.SqlServer,
                    IsAutoCloseConnection = true,
                    LanguageType = LanguageType.English
                };

                if (_oneTimeLog)
                {
                    _oneTimeLog = false;

                    Log.Debug($"Verbindungsaufbau KWP-DB mit Server={_kwpServerInfo.Server};Database={_kwpServerInfo.DBName};user={_kwpServerInfo.User}");
                }

                Scope = new SqlSugarScope(kwpDB);
                Scope.Open();
                IsConnected = true;
            }
            catch (Exception ex)
            {
                string message = "Fehler bei DB-Init.";
                Log.Error(ex, message);
                throw new DbException(message, ex);
            }
        }

        public void Disconnect()
        {
            try
            {
                // IsConnected is reset only when a scope existed; errors from Close or Dispose are
                // logged and swallowed.
                if (Scope != null)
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


        /// <summary>
        /// Static, so it is shared by all subclasses: only the first Connect in the process logs
        /// its target, and that log leaves out the password.
        /// </summary>
        protected static bool _oneTimeLog = true;

        public IKwpAccess<T> GetGenericAccess<T>(string tableName="") where T : class, new()
        {
            try
            {
                var kwpAccess= (GenericKwpAccess2<T>)Activator.CreateInstance(typeof(GenericKwpAccess2<T>), this, _dbLock);
                
                // An empty or null name keeps the table name mapped for T.
                if(!string.IsNullOrEmpty(tableName))
                    kwpAccess.SetTableName(tableName);

                return kwpAccess;
            }
            catch (Exception ex)
            {
                string message = "Fehler bei GetGenericAccess.";
                Log.Error(ex, message);
                throw new DbException(message, ex);
            }

        }
    }
}
