/*
 * Implements IGenericAccess over a SqlSugar scope taken from a DataStorageSqlSugar. Each public
 * method runs inside a lock on an object given to the constructor, so every accessor built with
 * the same lock object is serialized. Errors are logged through Serilog, and most public methods
 * rethrow them as DbException. Save retries the write and confirms each attempt by reading the row
 * back through the private helper GetItemP.
 */
using System.Linq.Expressions;
using SqlSugar;

namespace SolmeRo.Common.Data.SqlSugar;

public class GenericAccessSqlSugar<T> : IGenericAccess<T> where T : Types.Base, new()
{
    /// <summary>
    /// The private helpers GetItemP and InsertOrUpdate take no lock of their own and rely on being
    /// called from a method that already holds this one.
    /// </summary>
    protected readonly object _databaseLock;

    /// <summary>
    /// Read from the current DataStorage on every access, so assigning a new DataStorage sends all
    /// later queries to its scope.
    /// </summary>
    public SqlSugarScope? Scope => DataStorage?.Scope;

    public DataStorageSqlSugar DataStorage { get; set; }

    public GenericAccessSqlSugar(DataStorageSqlSugar dataStorage, object databaseLock)
    {
        DataStorage = dataStorage;
        _databaseLock = databaseLock;
    }

    public void Delete(T data)
    {
        lock (_databaseLock)
            try
            {
                Scope.Deleteable<T>().Where(it => it.ID == data.ID).ExecuteCommand();
            }
            catch (Exception ex)
            {
                const string message = "Fehler bei DB-Zugriff (Delete)";
                Serilog.Log.Error(ex, message);
            }
    }

    public void DeleteAll()
    {
        lock (_databaseLock)
            try
            {
                // The always-true predicate gives SqlSugar a where clause that matches every row
                // of T's table.
                Scope.Deleteable<T>().Where(it => true).ExecuteCommand();
            }
            catch (Exception ex)
            {
                const string message = "Fehler bei DB-Zugriff (Delete)";
                Serilog.Log.Error(ex, message);
                throw new DbException(message, ex);
            }
    }

    public void DeleteWhere(Expression<Func<T, bool>> whereExpression)
    {
        lock (_databaseLock)
            try
            {
                Scope.Deleteable<T>().Where(whereExpression).ExecuteCommand();
            }
            catch (Exception ex)
            {
                const string message = "Fehler bei DB-Zugriff (Delete)";
                Serilog.Log.Error(ex, message);
                throw new DbException(message, ex);
            }
    }

    public void Save(T data)
    {
        lock (_databaseLock)
        {
            // The loop runs from 0 to numTries inclusive, which makes five attempts. The 20 ms
            // wait comes only before attempts two to five, adding at most 80 ms.
            const int numTries = 4;
            const int milliSecondsDelay = 20;

            bool saveOk = false;
            for (int retries = 0; retries <= numTries; retries++)
            {
                if (retries > 0) Task.Delay(milliSecondsDelay).Wait();

                try
                {
                    saveOk = InsertOrUpdate(data);
                    if (saveOk)
                        // Verification Step - additional check if data is available in DB
                    {
                        // A write that reports success is not trusted alone: the row is read back
                        // by ID, and saveOk stays true only if a row with the same ID is returned.
                        var item = GetItemP(data.ID);
                        saveOk = item != null && item.ID == data.ID;
                    }
                }
                catch (Exception)
                {
                    // GetItemP throws DbException when the read fails. Catching it here turns that
                    // into a failed attempt that the loop retries, instead of ending Save.
                    saveOk = false;
                }

                //Speichern ok

                if (saveOk) break;
            }

            if (saveOk) return;
            {
                // Reached only after every attempt has failed. The message names the table type
                // and, when data is not null, its ID. The exception carries no inner exception.
                var message = "Fehler beim Speichern in DB! Table:" + typeof(T).Name;

                if (data != null)
                    message += $", ID:{data.ID}";

                Serilog.Log.Error(message);
                throw new DbException(message, null);
            }
        }
    }

    public T GetItem(Guid id)
    {
        // The public wrapper adds the lock. Save calls GetItemP directly because it already holds
        // the lock.
        lock (_databaseLock) return GetItemP(id);
    }

    public List<T> GetWhere(Expression<Func<T, bool>> whereExpression)
    {
        lock (_databaseLock)
            try
            {
                // An existence query runs first. When nothing matches, a new empty list is
                // returned without running the second query.
                if (Scope.Queryable<T>().Where(whereExpression).Any() == false) return new List<T>();

                return Scope.Queryable<T>().Where(whereExpression).ToList();
            }
            catch (Exception ex)
            {
                const string message = "Fehler bei DB-Zugriff (GetWhere)";
                Serilog.Log.Error(ex, message);
                throw new DbException(message, ex);
            }
    }

    public List<T> GetItemsWhereOrderBy(Expression<Func<T, bool>> whereExpression, Expression<Func<T, object>> orderByExpression)
    {
        lock (_databaseLock)
            try
            {
                // Filtering and ordering are both handed to SqlSugar and run as one query.
                return Scope.Queryable<T>().Where(whereExpression).OrderBy(orderByExpression).ToList();
            }
            catch (Exception ex)
            {
                const string message = "Fehler bei DB-Zugriff (GetWhereOrderBy)";
                Serilog.Log.Error(ex, message);
                throw new DbException(message, ex);
            }
    }

    private T GetItemP(Guid id)
    {
        try
        {
            return Scope.Queryable<T>().First(it => it.ID == id);
        }
        catch (Exception ex)
        {
            var message = $"Fehler bei DB-Zugriff (Get); ID:{id}";
            Serilog.Log.Error(ex, message);
            throw new DbException(message, ex);
        }
    }

    private bool InsertOrUpdate(T data)
    {
        try
        {
            // Updateable matches the row by its primary key. If the update affects zero rows, the
            // row does not exist yet and is inserted instead; for example, a new ID updates 0 rows
            // and then gets one insert.
            if (Scope.Updateable(data).ExecuteCommand() <= 0) Scope.Insertable(data).ExecuteCommand();

            return true;
        }
        catch (Exception ex)
        {
            // Logging and returning false, instead of throwing, lets Save treat this as one failed
            // attempt and retry.
            Serilog.Log.Error(ex, $"Fehler beim Speichern in die DB; ID:{data.ID}");
        }

        return false;
    }
}
