using SolmeRo.Common.Data.Types;
using SqlSugar;
using System.IO;
using System.Linq.Expressions;
using System.Threading;

namespace SolmeRo.Common.Data.SqlSugar;

/// <summary>
/// Implementierung von <see cref="IDataStorage"/> auf Basis von SqlSugar.
/// Unterstützt u. a. SQLite sowie Microsoft SQL Server als Datenbank.
/// </summary>
public class DataStorageSqlSugar : IDataStorage
{
    /// <summary>
    /// Dieses Objekt wird zum Sperren des Datenzugriffs verwendet.
    /// SqlSugar verwendet intern derselben Datenbankconnection.
    /// </summary>
    private readonly object _dbLock = new();

    /// <summary>
    /// Instanz von SqlSugarScope zur Interaktion mit der Datenbank.
    /// </summary>
    public SqlSugarScope Scope { get; set; }

    /// <summary>
    /// Konfigurationen zur Datenbankverbindung (ConnectionString, DbType, etc.).
    /// </summary>
    public ConnectionConfig ConnectionConfig { get; set; }

    public string DB_Name { get; set; }

    /// <summary>
    /// Konfiguriert die Verbindung für einen Microsoft SQL Server.
    /// </summary>
    /// <param name="server">Name/Pfad des Servers.</param>
    /// <param name="username">Benutzername.</param>
    /// <param name="password">Passwort.</param>
    /// <param name="database">Name der Datenbank.</param>
    public void SetSqlServerConfig(string server, string username, string password, string database)
    {
        // The server connection keeps its connection open (IsAutoCloseConnection false). The
        // credentials are stored in plain form inside the connection string.
        ConnectionConfig = new ConnectionConfig()
        {
            InitKeyType = InitKeyType.Attribute,
            ConnectionString = $"Server={server}; Database={database}; Connect Timeout=10;user id={username}; pwd={password}; Encrypt=False",
            DbType = DbType.SqlServer,
            IsAutoCloseConnection = false,
            LanguageType = LanguageType.English
        };

        DB_Name = database;
    }

    /// <summary>
    /// Erstellt die Verbindungskonfiguration für einen Microsoft SQL Server.
    /// Gibt ein ConnectionConfig Objekt zurück.
    /// </summary>
    /// <param name="server">Name/Pfad des Servers.</param>
    /// <param name="username">Benutzername.</param>
    /// <param name="password">Passwort.</param>
    /// <param name="database">Name der Datenbank.</param>
    public static ConnectionConfig GetSqlServerConnectionConfig(string server, string username, string password, string database)
    {
        return new ConnectionConfig()
        {
            InitKeyType = InitKeyType.Attribute,
            ConnectionString = $"Server={server}; Database={database}; Connect Timeout=10;user id={username}; pwd={password}; Encrypt=False",
            DbType = DbType.SqlServer,
            IsAutoCloseConnection = false,
            LanguageType = LanguageType.English
        };
    }


    /// <summary>
    /// Stellt sicher, dass die benötigte Tabelle (basierend auf dem Typ) in der Datenbank erstellt wird.
    /// </summary>
    /// <param name="tableType">Typ, der eine Tabelle repräsentiert.</param>
    public void InitTable(Type tableType)
    {
        Scope.CodeFirst.InitTables(tableType);
    }

    /// <summary>
    /// Initialisiert die Datenbank und erstellt die nötigen Tabellen, falls sie noch nicht vorhanden sind.
    /// </summary>
    public void Init()
    {
        // If no server config was set before Init, a SQLite file in the application data folder is
        // used. Call SetSqlServerConfig first to use a server.
        if (ConnectionConfig == null)
        {
            // Datenbankpfad bestimmen (im Anwendungsdatenverzeichnis)
            var dbPath = Path.Combine(AppCommon.AppDataDirectory, AppCommon.ApplicationName + ".sqlite3");
            ConnectionConfig = new ConnectionConfig()
            {
                ConnectionString = "Data Source=" + dbPath,
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true,
                LanguageType = LanguageType.English,
            };
        }

        var type = ConnectionConfig.DbType.ToString();  // nur um den aktuellen Datenbanktyp beim debuggen zu wissen

        // Scope must be created before any GetGenericAccess call. Access objects made before Init
        // would see a null Scope.
        Scope = new SqlSugarScope(ConnectionConfig);

        // The command timeout of 10 seconds matches the 10-second connect timeout in the server
        // connection string.
        Scope.Ado.CommandTimeOut = 10; // 10s Timeout

        // Datenbank (SQLite-Datei) anlegen, falls nicht vorhanden
        Scope.DbMaintenance.CreateDatabase(null);

        // Alle gewünschten Tabellen anlegen
        InitTables();
        // IsInitialized is set only after every table has been created. An exception during
        // creation leaves it false.
        IsInitialized = true;
    }

    /// <summary>
    /// Sperrt den Datenzugriff und startet eine Transaktion.
    /// </summary>
    public void BeginTransaction()
    {
        // The lock is taken before the transaction starts and held until Commit or Rollback. Every
        // BeginTransaction needs exactly one of those calls on the same thread, or access through
        // _dbLock blocks.
        Monitor.Enter(_dbLock);
        Scope.BeginTran();
    }

    /// <summary>
    /// Committet die laufende Transaktion und gibt den Datenzugriff wieder frei.
    /// </summary>
    public void CommitTransaction()
    {
        Scope.CommitTran();
        // Monitor.Exit throws if this thread does not hold the lock, so Commit must run on the
        // thread that called BeginTransaction.
        Monitor.Exit(_dbLock);
    }

    /// <summary>
    /// Führt einen Rollback der laufenden Transaktion durch und gibt den Datenzugriff wieder frei.
    /// </summary>
    public void RollbackTransaction()
    {
        try
        {
            Scope.RollbackTran();
        }
        finally
        {
            Monitor.Exit(_dbLock);
        }
    }

    /// <summary>
    /// Ruft einen generischen Datenzugriff für den Typ <see cref="T"/> ab.
    /// </summary>
    public IGenericAccess<T> GetGenericAccess<T>() where T : SolmeRo.Common.Data.Types.Base, new()
    {
        // Every access object shares the same lock object, so access from all types is serialised
        // through one monitor.
        return (GenericAccessSqlSugar<T>)Activator.CreateInstance(typeof(GenericAccessSqlSugar<T>), this, _dbLock);
    }

    /// <summary>
    /// Ruft einen typisierten Datenzugriff für den Typ <see cref="T"/> und den Zugriffstyp <see cref="TAccess"/> ab.
    /// </summary>
    public IGenericAccess<T> GetTypedAccess<T, TAccess>()
        where T : SolmeRo.Common.Data.Types.Base, new()
        where TAccess : IGenericAccess<T>
    {
        // TAccess needs a constructor taking (DataStorageSqlSugar, object). Without one,
        // CreateInstance throws at runtime.
        return (TAccess)Activator.CreateInstance(typeof(TAccess), this, _dbLock);
    }

    /// <summary>
    /// Gibt an, ob die Datenbank erfolgreich initialisiert wurde.
    /// </summary>
    public bool IsInitialized { get; private set; }
    private void InitTables()
    {
        // This list sets which tables are created or updated at startup. A new entity type must be
        // added here, or through InitTable, before it is used.
        Scope.CodeFirst.InitTables(typeof(Types.Setting.Settings));
        Scope.CodeFirst.InitTables(typeof(User));
        Scope.CodeFirst.InitTables(typeof(LicenseDb));
        Scope.CodeFirst.InitTables(typeof(SystemLocking));
        Scope.CodeFirst.InitTables(typeof(SystemLog));
    }
}
