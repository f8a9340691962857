// Stand-in for SqlSugar (not served here): SqlSugarScope over a SQLite file (Microsoft.Data.Sqlite), with Ado/DbMaintenance/CodeFirst.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// Where the data lives: DbType.Sqlite uses the "Data Source" file of the connection string; DbType.SqlServer keeps database X
    /// (the "Database=" part) as the file X.db in the folder named by SQLSUGAR_STUB_DIR (default: the current folder).
    /// A SQL Server database must exist (CreateDatabase makes it); a Sqlite file is created on first open.
    /// Every call locks the scope, so it can be shared by threads; commands between BeginTran and CommitTran/RollbackTran
    /// run on the same connection and transaction.
    /// </summary>
    public class SqlSugarScope : IDisposable
    {
        internal readonly object Sync = new object();
        private readonly ConnectionConfig _config;
        private readonly string _file;
        private SqliteConnection _connection;
        private SqliteTransaction _transaction;
        private bool _explicitlyOpened;

        public SqlSugarScope(ConnectionConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _file = config.DbType == DbType.Sqlite
                ? new SqliteConnectionStringBuilder(config.ConnectionString).DataSource
                : ServerDatabaseFile(DatabaseName(config.ConnectionString));
            Ado = new AdoProvider();
            DbMaintenance = new DbMaintenanceProvider(this);
            CodeFirst = new CodeFirstProvider(this);
        }

        public AdoProvider Ado { get; }
        public DbMaintenanceProvider DbMaintenance { get; }
        public CodeFirstProvider CodeFirst { get; }

        public void Open()
        {
            lock (Sync)
            {
                Connection();
                _explicitlyOpened = true;
            }
        }

        public void Close()
        {
            lock (Sync)
            {
                _explicitlyOpened = false;
                EndTransaction(false);
                _connection?.Dispose();
                _connection = null;
            }
        }

        public void Dispose() => Close();

        /// <summary>Starts a transaction; a second BeginTran while one is open joins it.</summary>
        public void BeginTran()
        {
            lock (Sync)
            {
                if (_transaction == null)
                    _transaction = Connection().BeginTransaction();
            }
        }

        public void CommitTran()
        {
            lock (Sync)
            {
                EndTransaction(true);
                Release();
            }
        }

        /// <summary>Does nothing when no transaction is open.</summary>
        public void RollbackTran()
        {
            lock (Sync)
            {
                EndTransaction(false);
                Release();
            }
        }

        public ISugarQueryable<T> Queryable<T>() where T : class, new() => new SugarQueryable<T>(this, null);

        public IInsertable<T> Insertable<T>(T insertObj) where T : class, new() => new Insertable<T>(this, insertObj);

        public IUpdateable<T> Updateable<T>(T updateObj) where T : class, new() => new Updateable<T>(this, updateObj);

        public IDeleteable<T> Deleteable<T>() where T : class, new() => new Deleteable<T>(this, null);

        public IDeleteable<T> Deleteable<T>(T deleteObj) where T : class, new() => new Deleteable<T>(this, deleteObj);

        // ---- internals ----

        internal static string DatabaseName(string connectionString)
        {
            var m = Regex.Match(connectionString ?? "", @"(?:^|;)\s*(?:Database|Initial\s+Catalog)\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            var name = m.Success ? m.Groups[1].Value.Trim() : "";
            if (name.Length == 0)
                throw new ArgumentException("SqlSugar stand-in: the connection string names no Database.");
            return name;
        }

        internal static string ServerDatabaseFile(string databaseName)
        {
            var dir = Environment.GetEnvironmentVariable("SQLSUGAR_STUB_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Directory.GetCurrentDirectory();
            return Path.GetFullPath(Path.Combine(dir, databaseName + ".db"));
        }

        internal static SqliteConnection OpenFile(string file, bool create, int timeout)
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = file,
                Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false,
                DefaultTimeout = timeout
            };
            var connection = new SqliteConnection(builder.ToString());
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        internal string File => _file;

        private SqliteConnection Connection()
        {
            if (_connection == null)
                _connection = OpenFile(_file, _config.DbType == DbType.Sqlite, Ado.CommandTimeOut);
            return _connection;
        }

        /// <summary>With IsAutoCloseConnection the connection is closed after each call unless opened explicitly or in a transaction.</summary>
        private void Release()
        {
            if (_config.IsAutoCloseConnection && !_explicitlyOpened && _transaction == null && _connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        private void EndTransaction(bool commit)
        {
            var t = _transaction;
            _transaction = null;
            if (t == null)
                return;
            try
            {
                if (commit)
                    t.Commit();
                else
                    t.Rollback();
            }
            finally
            {
                t.Dispose();
            }
        }

        /// <summary>Runs work under the scope lock on the current connection (and transaction, if one is open).</summary>
        internal TResult Run<TResult>(Func<Db, TResult> work)
        {
            lock (Sync)
            {
                try
                {
                    return work(new Db(Connection(), _transaction, Ado.CommandTimeOut));
                }
                finally
                {
                    Release();
                }
            }
        }

        internal static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        /// <summary>Reads all rows of a table (optionally narrowed by SQL-side equality hints) with their rowid.</summary>
        internal static List<KeyValuePair<long, T>> ReadRows<T>(Db db, EntityMap map, string table, IEnumerable<WhereHint> hints)
        {
            var args = new List<object>();
            var sql = "SELECT rowid, * FROM " + Quote(table);
            var conditions = new List<string>();
            foreach (var h in hints ?? Enumerable.Empty<WhereHint>())
            {
                var p = "@p" + args.Count;
                args.Add(h.Value);
                var c = Quote(h.Column.Name);
                // Superset of the rows that match: values stored in another type are left to the in-memory filter.
                conditions.Add($"({c} = {p} COLLATE NOCASE OR typeof({c}) <> typeof({p}))");
            }
            if (conditions.Count > 0)
                sql += " WHERE " + string.Join(" AND ", conditions);

            var result = new List<KeyValuePair<long, T>>();
            using (var cmd = db.Command(sql, args.ToArray()))
            using (var reader = cmd.ExecuteReader())
            {
                var columns = new ColumnMap[reader.FieldCount];
                for (int i = 1; i < reader.FieldCount; i++)
                    columns[i] = map.ByColumn(reader.GetName(i));
                while (reader.Read())
                {
                    var entity = (T)Activator.CreateInstance(typeof(T));
                    for (int i = 1; i < columns.Length; i++)
                        columns[i]?.FromDb(entity, reader.GetValue(i));
                    result.Add(new KeyValuePair<long, T>(reader.GetInt64(0), entity));
                }
            }
            return result;
        }

        internal static string KeyCondition(EntityMap map, object entity, List<object> args)
        {
            if (map.Keys.Length == 0)
                throw new InvalidOperationException($"SqlSugar stand-in: {map.Type.Name} has no primary key (IsPrimaryKey).");
            return string.Join(" AND ", map.Keys.Select(k =>
            {
                args.Add(k.ToDb(entity));
                return Quote(k.Name) + " = @p" + (args.Count - 1) + " COLLATE NOCASE";
            }));
        }
    }

    /// <summary>Connection + transaction + timeout of one call.</summary>
    internal sealed class Db
    {
        private readonly SqliteConnection _connection;
        private readonly SqliteTransaction _transaction;
        private readonly int _timeout;

        public Db(SqliteConnection connection, SqliteTransaction transaction, int timeout)
        {
            _connection = connection;
            _transaction = transaction;
            _timeout = timeout;
        }

        public SqliteCommand Command(string sql, params object[] args)
        {
            var cmd = _connection.CreateCommand();
            cmd.Transaction = _transaction;
            cmd.CommandText = sql;
            cmd.CommandTimeout = _timeout;
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        public int Execute(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
                return cmd.ExecuteNonQuery();
        }

        public object Scalar(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
                return cmd.ExecuteScalar();
        }
    }

    public class AdoProvider
    {
        /// <summary>Seconds; used as the SQLite busy timeout of every command.</summary>
        public int CommandTimeOut { get; set; } = 30;
    }

    public class DbMaintenanceProvider
    {
        private readonly SqlSugarScope _scope;

        internal DbMaintenanceProvider(SqlSugarScope scope)
        {
            _scope = scope;
        }

        /// <summary>Creates the database file (and its folder) if missing. databaseName overrides the configured SQL Server database.</summary>
        public bool CreateDatabase(string databaseName = null)
        {
            var file = databaseName == null ? _scope.File : SqlSugarScope.ServerDatabaseFile(databaseName);
            var dir = Path.GetDirectoryName(Path.GetFullPath(file));
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            lock (_scope.Sync)
                SqlSugarScope.OpenFile(file, true, _scope.Ado.CommandTimeOut).Dispose();
            return true;
        }
    }

    public class CodeFirstProvider
    {
        private readonly SqlSugarScope _scope;

        internal CodeFirstProvider(SqlSugarScope scope)
        {
            _scope = scope;
        }

        /// <summary>Creates missing tables, adds missing columns to existing ones (never drops anything) and creates the indexes.</summary>
        public void InitTables(params Type[] entityTypes)
        {
            foreach (var type in entityTypes)
                _scope.Run(db =>
                {
                    InitTable(db, EntityMap.Get(type));
                    return 0;
                });
        }

        private static void InitTable(Db db, EntityMap map)
        {
            var q = (Func<string, string>)SqlSugarScope.Quote;
            var table = map.TableName;
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = db.Command("SELECT name FROM pragma_table_info(@p0)", table))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                    existing.Add(reader.GetString(0));

            // An integer identity becomes SQLite's auto-incremented rowid alias when it is the only key (or there is none).
            var id = map.Identity;
            bool rowidIdentity = id != null && DbValues.SqlType(id) == "INTEGER"
                                 && (map.Keys.Length == 0 || (map.Keys.Length == 1 && map.Keys[0] == id));
            if (existing.Count == 0)
            {
                var defs = map.Columns.Select(c =>
                    q(c.Name) + " " + DbValues.SqlType(c)
                    + (c == id && rowidIdentity ? " PRIMARY KEY AUTOINCREMENT" : c.IsPrimaryKey ? " NOT NULL" : "")).ToList();
                if (map.Keys.Length > 0 && !rowidIdentity)
                    defs.Add("PRIMARY KEY (" + string.Join(", ", map.Keys.Select(k => q(k.Name))) + ")");
                db.Execute($"CREATE TABLE {q(table)} ({string.Join(", ", defs)})");
            }
            else
            {
                foreach (var c in map.Columns.Where(c => !existing.Contains(c.Name)))
                    db.Execute($"ALTER TABLE {q(table)} ADD COLUMN {q(c.Name)} {DbValues.SqlType(c)}");
            }

            foreach (var index in map.Indexes)
            {
                var cols = index.FieldName.Split(',').Select(f => f.Trim()).Where(f => f.Length > 0)
                    .Select(f => q(map.ByProperty(f)?.Name ?? f) + (index.SortType == OrderByType.Desc ? " DESC" : " ASC"));
                var name = index.IndexName.Replace("{table}", table);
                db.Execute($"CREATE {(index.IsUnique ? "UNIQUE " : "")}INDEX IF NOT EXISTS {q(name)} ON {q(table)} ({string.Join(", ", cols)})");
            }
            foreach (var group in map.Columns.SelectMany(c => c.IndexGroups).Distinct())
            {
                var cols = map.Columns.Where(c => c.IndexGroups.Contains(group)).Select(c => q(c.Name));
                db.Execute($"CREATE INDEX IF NOT EXISTS {q("Index_" + table + "_" + group)} ON {q(table)} ({string.Join(", ", cols)})");
            }
        }
    }

    public interface IInsertable<T>
    {
        IInsertable<T> AS(string tableName);
        /// <summary>Inserts the row and writes a generated identity back into the entity; returns 1.</summary>
        int ExecuteCommand();
        /// <summary>Inserts the row, writes the generated identity back into the same instance and returns it.</summary>
        T ExecuteReturnEntity();
    }

    public interface IUpdateable<T>
    {
        IUpdateable<T> AS(string tableName);
        /// <summary>Updates by primary key; returns the affected rows. Throws when the type has no primary key.</summary>
        int ExecuteCommand();
    }

    public interface IDeleteable<T>
    {
        IDeleteable<T> AS(string tableName);
        IDeleteable<T> Where(Expression<Func<T, bool>> expression);
        /// <summary>Deletes the entity by primary key, or the rows matching the Where expressions; returns the deleted rows.</summary>
        int ExecuteCommand();
    }

    internal sealed class Insertable<T> : IInsertable<T>
    {
        private readonly SqlSugarScope _scope;
        private readonly T _entity;
        private string _table;

        public Insertable(SqlSugarScope scope, T entity)
        {
            _scope = scope;
            _entity = entity;
        }

        public IInsertable<T> AS(string tableName)
        {
            _table = tableName;
            return this;
        }

        public T ExecuteReturnEntity()
        {
            ExecuteCommand();
            return _entity;
        }

        /// <summary>
        /// Unlike SqlSugar, whose Insertable ExecuteCommand only returns the affected row count,
        /// this one also reads the new row's identity column back through last_insert_rowid() and
        /// stores it in the entity whenever the type has an identity column.
        /// </summary>
        public int ExecuteCommand()
        {
            var map = EntityMap.Get(typeof(T));
            var table = _table ?? map.TableName;
            var cols = map.Columns.Where(c => !c.IsIdentity && !c.IsOnlyIgnoreInsert).ToList();
            var args = cols.Select(c => c.ToDb(_entity)).ToArray();
            var q = (Func<string, string>)SqlSugarScope.Quote;
            var sql = cols.Count == 0
                ? $"INSERT INTO {q(table)} DEFAULT VALUES"
                : $"INSERT INTO {q(table)} ({string.Join(", ", cols.Select(c => q(c.Name)))}) VALUES ({string.Join(", ", cols.Select((c, i) => "@p" + i))})";
            return _scope.Run(db =>
            {
                var rows = db.Execute(sql, args);
                if (map.Identity != null)
                {
                    var value = db.Scalar($"SELECT {q(map.Identity.Name)} FROM {q(table)} WHERE rowid = last_insert_rowid()");
                    map.Identity.FromDb(_entity, value);
                }
                return rows;
            });
        }
    }

    internal sealed class Updateable<T> : IUpdateable<T>
    {
        private readonly SqlSugarScope _scope;
        private readonly T _entity;
        private string _table;

        public Updateable(SqlSugarScope scope, T entity)
        {
            _scope = scope;
            _entity = entity;
        }

        public IUpdateable<T> AS(string tableName)
        {
            _table = tableName;
            return this;
        }

        public int ExecuteCommand()
        {
            var map = EntityMap.Get(typeof(T));
            var q = (Func<string, string>)SqlSugarScope.Quote;
            var args = new List<object>();
            var sets = map.Columns.Where(c => !c.IsPrimaryKey && !c.IsIdentity && !c.IsOnlyIgnoreUpdate).Select(c =>
            {
                args.Add(c.ToDb(_entity));
                return q(c.Name) + " = @p" + (args.Count - 1);
            }).ToList();
            var where = SqlSugarScope.KeyCondition(map, _entity, args);
            if (sets.Count == 0)
                sets.Add(q(map.Keys[0].Name) + " = " + q(map.Keys[0].Name));
            var sql = $"UPDATE {q(_table ?? map.TableName)} SET {string.Join(", ", sets)} WHERE {where}";
            return _scope.Run(db => db.Execute(sql, args.ToArray()));
        }
    }

    internal sealed class Deleteable<T> : IDeleteable<T>
    {
        private readonly SqlSugarScope _scope;
        private readonly T _entity;
        private readonly List<Expression<Func<T, bool>>> _wheres = new List<Expression<Func<T, bool>>>();
        private string _table;

        public Deleteable(SqlSugarScope scope, T entity)
        {
            _scope = scope;
            _entity = entity;
        }

        public IDeleteable<T> AS(string tableName)
        {
            _table = tableName;
            return this;
        }

        public IDeleteable<T> Where(Expression<Func<T, bool>> expression)
        {
            _wheres.Add(expression);
            return this;
        }

        public int ExecuteCommand()
        {
            var map = EntityMap.Get(typeof(T));
            var table = SqlSugarScope.Quote(_table ?? map.TableName);
            if (_entity != null)
            {
                var args = new List<object>();
                var sql = $"DELETE FROM {table} WHERE {SqlSugarScope.KeyCondition(map, _entity, args)}";
                return _scope.Run(db => db.Execute(sql, args.ToArray()));
            }

            // SqlSugar turns Where expressions into one DELETE ... WHERE statement; this stub
            // instead loads the candidate rows, applies each filter's Predicate to them in memory
            // and deletes the matching rows one at a time by rowid, so the returned count is the
            // sum of those single-row deletes.
            var filters = _wheres.Select(w => SqlLambda.Where(w, map)).ToList();
            return _scope.Run(db =>
            {
                var rows = SqlSugarScope.ReadRows<T>(db, map, _table ?? map.TableName, filters.SelectMany(f => f.Hints));
                int deleted = 0;
                foreach (var row in rows.Where(r => filters.All(f => f.Predicate(r.Value))))
                    deleted += db.Execute($"DELETE FROM {table} WHERE rowid = @p0", row.Key);
                return deleted;
            });
        }
    }
}
