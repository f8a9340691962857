/*
 * Provides generic reads, existence checks, upserts and deletes for one entity type against a
 * SqlSugar database. The table name defaults to the type name and can be switched with
 * SetTableName. Each public method holds the lock object handed to the constructor, so all
 * instances sharing that object run their database calls one at a time. Read and delete failures
 * are logged and rethrown as DbException. Save instead retries the private InsertOrUpdate, which
 * updates first and inserts when no row changed, and throws DbException only after every attempt
 * has failed.
 */
using System.Linq.Expressions;
using EinkaufsMonitorBL.Data.KWP.Data;
using SolmeRo.CommonBL.Data.SqlSugar;
using Serilog;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Access;

public class GenericKwpAccess<T> : IKwpAccess<T> where T : class, new()
{
    /// <summary>
    /// The lock supplied by the caller is the only synchronization here, so accessors given
    /// different lock objects can reach the database at the same time.
    /// </summary>
    private readonly object _dbLock;
    private readonly SqlSugarScope _scope;
    /// <summary>
    /// This table is applied to every query through AS; it starts as the simple type name of T.
    /// </summary>
    private string _tableName;

    public GenericKwpAccess(SqlSugarScope scope, object dbLock)
    {
        _scope = scope;
        _dbLock = dbLock;
        _tableName = typeof(T).Name;
    }

    /// <summary>
    /// The name is changed under the lock, so a call already inside the lock finishes with the old
    /// name and later calls use the new one.
    /// </summary>
    public void SetTableName(string tableName)
    {
        lock (_dbLock)
        {
            _tableName = tableName;
        }
    }


    public List<T> GetItems()
    {
        lock (_dbLock)
        {
            try
            {
                // An Any query runs first, so an empty table returns a new empty list; a non-empty
                // table costs two queries.
                var check = _scope.Queryable<T>()
                                  .AS(_tableName)
                                  .Any();
                if (!check) return new List<T>();

                var items = _scope.Queryable<T>()
                                  .AS(_tableName)
                                  .ToList();
                return items;
            }
            catch (Exception e)
            {
                // The error is logged and rethrown as DbException with the original exception as
                // its cause.
                var err = "Fehler bei DB-Zugriff (T)";
                Log.Error(e, err);
                throw new DbException(err, e);
            }
        }
    }

    public List<T> GetItemsWhere(Expression<Func<T, bool>> whereExpression)
    {
        lock (_dbLock)
        {
            try
            {
                // check only defines the query; Any runs it, and then a second query with the same
                // filter fetches the rows.
                var check = _scope.Queryable<T>()
                                  .AS(_tableName)
                                  .Where(whereExpression);
                if (!check.Any()) return new List<T>();
                var items = _scope.Queryable<T>()
                                  .AS(_tableName)
                                  .Where(whereExpression);
                return items.ToList();
            }
            catch (Exception e)
            {
                var err = "Fehler bei DB-Zugriff (GetWhere: T)";
                Log.Error(e, err);
                throw new DbException(err, e);
            }
        }
    }

    public List<T> GetItemsWhereSelect(Expression<Func<T, bool>> whereExpression,
        Expression<Func<T, T>> selectExpression)
    {
        lock (_dbLock)
        {
            try
            {
                // There is no emptiness check here; ToList gives an empty list when nothing
                // matches. The select expression builds each returned T, so members it does not
                // set keep their default values.
                var items = _scope.Queryable<T>()
                                  .AS(_tableName)
                                  .Where(whereExpression)
                                  .Select(selectExpression)
                                  .ToList();
                return items;
            }
            catch (Exception e)
            {
                var err = "Fehler bei DB-Zugriff (GetItemsWhereSelect: T)";
                Log.Error(e, err);
                throw new DbException(err, e);
            }
        }
    }

    public List<T> GetItemsWhereOrderByTake(Expression<Func<T, bool>> whereExpression,
        Expression<Func<T, object>> orderByExpression, int take, bool desc = false)
    {
        lock (_dbLock)
        {
            try
            {
                // desc chooses the direction. For example, take 5 with desc true returns the five
                // matches with the largest order key, and desc false returns the five with the
                // smallest.
                if (!desc)
                    return _scope.Queryable<T>()
                                 .AS(_tableName)
                                 .Where(whereExpression)
                                 .OrderBy(orderByExpression, OrderByType.Asc)
                                 .Take(take)
                                 .ToList();
                return _scope.Queryable<T>()
                             .AS(_tableName)
                             .Where(whereExpression)
                             .OrderByDescending(orderByExpression)
                             .Take(take)
                             .ToList();
            }
            catch (Exception e)
            {
                var err = "Fehler bei DB-Zugriff (GetItemsWhereOrderByTake: T)";
                Log.Error(e, err);
                throw new DbException(err, e);
            }
        }
    }

    public bool ItemExists(Expression<Func<T, bool>> whereExpression)
    {
        lock (_dbLock)
        {
            try
            {
                var count = _scope.Queryable<T>()
                                  .AS(_tableName)
                                  .Where(whereExpression)
                                  .Any();
                // Any already yields the bool, so the method returns true exactly when at least
                // one row matches.
                return count != false;
            }
            catch (Exception e)
            {
                var err = "Fehler bei DB-Zugriff (ItemExists: T)";
                Log.Error(e, err);
                throw new DbException(err, e);
            }
        }
    }


    public void Save(T data)
    {
        lock (_dbLock)
        {
            // With maxTry 4 the loop runs at most five times: count++ < maxTry is true for count 0
            // to 3 and false at 4. Each attempt after the first waits 50 ms, so the waits add
            // about 200 ms in total.
            var count = 0;
            var maxTry = 4;
            var waitMs = 50;
            bool inserted;
            do
            {
                // The wait blocks the thread while it still holds _dbLock, so other callers on the
                // same lock also wait through the retries.
                if (count > 0) Task.Delay(waitMs).Wait();
                try
                {
                    // InsertOrUpdate catches its own exceptions and returns false, so failed
                    // attempts normally arrive here as false rather than through this catch.
                    inserted = InsertOrUpdate(data);
                }
                catch (Exception e)
                {
                    inserted = false;
                    Log.Error(e, "Fehler beim Speichern in DB! Table:" + typeof(T).Name);
                }

                if (inserted) break;
            } while (count++ < maxTry);

            if (!inserted)
            {
                var err = "Fehler beim Speichern in DB! Table:" + typeof(T).Name;
                Log.Error(err);
                // This exception has no inner exception; the cause was logged by InsertOrUpdate on
                // each attempt.
                throw new DbException(err, null);
            }
        }
    }


    public void Delete(T data)
    {
        lock (_dbLock)
        {
            try
            {
                // Deleteable with an entity deletes the row that matches the entity's primary key
                // in the current table; the affected row count is not checked.
                _scope.Deleteable(data)
                      .AS(_tableName)
                      .ExecuteCommand();
            }
            catch (Exception e)
            {
                var err = "Fehler bei DB-Zugriff (Delete: T)";
                Log.Error(e, err);
                throw new DbException(err, e);
            }
        }
    }
    

    /// <summary>
    /// Updates first and inserts only when the update changed no row, as for an entity not yet
    /// stored. An exception from either step is logged and turned into false for Save to retry; if
    /// the update throws, the insert is not attempted.
    /// </summary>
    private bool InsertOrUpdate(T data)
    {
        try
        {
            var rows = _scope.Updateable(data)
                             .AS(_tableName)
                             .ExecuteCommand();
            if (rows <= 0)
            {
                var identity = _scope.Insertable(data)
                                     .AS(_tableName)
                                     .ExecuteCommand();
            }

            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Speichern in die KWP-DB");
        }

        return false;
    }
}
