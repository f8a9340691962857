/*
 * Sets up a SqlSugar connection and hands out data access objects for it. The connection is SQL
 * Server when SetSqlServerConfig ran first, and otherwise a local SQLite file. Init creates the
 * database and the five built-in tables. Every access object receives this instance and the same
 * lock object, so their locked calls and the Monitor-based transactions here exclude one another
 * across threads. Init must run before InitTable, transactions or any data access, because Scope
 * is only assigned there.
 */
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Helper;
using SqlSugar;
using System;

namespace SolmeRo.CommonBL.Data.SqlSugar
{
    public class DataStorageSqlSugar : IDataStorage
    {
        /// <summary>
        /// Shared with every access object created below. BeginTransaction holds it until
        /// CommitTransaction or RollbackTransaction releases it. Monitor is reentrant, so access
        /// calls made on the transaction's own thread still proceed while other threads wait.
        /// </summary>
        private readonly object _dbLock = new object();

        public SqlSugarScope Scope { get; set; }

        public ConnectionConfig ConnectionConfig { get; set; }

        /// <summary>
        /// Builds the same SQL Server configuration as SetSqlServerConfig but only returns it,
        /// leaving ConnectionConfig and DB_Name unchanged.
        /// </summary>
        public static ConnectionConfig GetSqlServerConnectionConfig(string server, string username, string password, string database)
        {
            ConnectionConfig config = new ConnectionConfig()
            {
                InitKeyType = InitKeyType.Attribute,
                ConnectionString =
                    $"Server={server}; Database={database}; Connect Timeout=10;user id={username}; pwd={password}; Encrypt=False",
                DbType = DbType.SqlServer,
                IsAutoCloseConnection = false,
                LanguageType = LanguageType.English
            };

            return config;
        }

        public void SetSqlServerConfig(string server, string username, string password, string database)
        {
            ConnectionConfig config = new ConnectionConfig()
            {
                InitKeyType = InitKeyType.Attribute,
                ConnectionString =
                    $"Server={server}; Database={database}; Connect Timeout=10;user id={username}; pwd={password}; Encrypt=False",
                DbType = DbType.SqlServer,
                IsAutoCloseConnection = false,
                LanguageType = LanguageType.English
            };

            // Only stored here; Init builds Scope from it, so calling this after Init does not
            // change the existing Scope.
            ConnectionConfig = config;
            DB_Name = database;
        }

        public void InitTable(Type tableType)
        {
            // Creates or updates the table for an extra entity type; Scope is null until Init has
            // run.
            Scope.CodeFirst.InitTables(tableType);
        }

        /// <summary>
        /// SetSqlServerConfig comes first for SQL Server. CreateDatabase runs before the tables are created,
        /// and IsInitialized is set only after both succeed. An exception leaves it false.
        /// </summary>
        public void Init()
        {
            // If no server config was set before Init, a SQLite file in the application's local data
            // folder (%LOCALAPPDATA%\SolmeRo\<ApplicationName>) is used.
            if (this.ConnectionConfig == null)
            {
                var dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolmeRo",
                    AppSettingsHelper.ApplicationName, AppSettingsHelper.ApplicationName + ".sqlite3");
                this.ConnectionConfig = new ConnectionConfig()
                {
                    ConnectionString = "Data Source=" + dbPath,
                    DbType = DbType.Sqlite,
                    IsAutoCloseConnection = true,
                    LanguageType = LanguageType.English,
                };
            }

            this.Scope = new SqlSugarScope(this.ConnectionConfig);

            this.Scope.Ado.CommandTimeOut = 10;
            // Runs before the tables are created, so the database exists when InitTables uses it.
            this.Scope.DbMaintenance.CreateDatabase();

            this.InitTables();
            this.IsInitialized = true;
        }

        public void BeginTransaction()
        {
            System.Threading.Monitor.Enter(_dbLock);
            // The lock is taken before the transaction starts, so a second thread calling
            // BeginTransaction waits until the first one commits or rolls back.
            this.Scope.BeginTran();
        }

        public void CommitTransaction()
        {
            this.Scope.CommitTran();
            System.Threading.Monitor.Exit(_dbLock);
        }

        public void RollbackTransaction()
        {
            try
            {
                this.Scope.RollbackTran();
            }
            finally
            {
                // Releases the lock even when the rollback throws.
                System.Threading.Monitor.Exit(_dbLock);
            }
        }

        public IGenericAccess<T> GetGenericAccess<T>() where T : Base, new()
        {
            // The arguments match the GenericAccessSqlSugar constructor (DataStorageSqlSugar,
            // object); Activator throws MissingMethodException if no constructor fits.
            object[] parameters = new object[] { this, this._dbLock };
            return (IGenericAccess<T>)Activator.CreateInstance(typeof(GenericAccessSqlSugar<T>), parameters);
        }

        public IGenericAccess<T> GetTypedAccess<T, TAccess>() where T : Base, new() where TAccess : IGenericAccess<T>
        {
            object[] parameters = new object[] { this, this._dbLock };
            // TAccess needs a public constructor taking this storage and the lock object in that
            // order, like GenericAccessSqlSugar.
            return (TAccess)Activator.CreateInstance(typeof(TAccess), parameters);
        }

        public string DB_Name { get; set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// The five built-in tables; other entity types are added through InitTable after Init.
        /// </summary>
        private void InitTables()
        {
            this.Scope.CodeFirst.InitTables(typeof(Settings));
            this.Scope.CodeFirst.InitTables(typeof(User));
            this.Scope.CodeFirst.InitTables(typeof(LicenseDb));
            this.Scope.CodeFirst.InitTables(typeof(SystemLocking));
            this.Scope.CodeFirst.InitTables(typeof(SystemLog));
        }
    }
}
