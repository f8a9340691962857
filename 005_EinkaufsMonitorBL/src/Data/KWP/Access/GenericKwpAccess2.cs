/*
 * Provides generic reads, existence checks, upserts and deletes for one entity type against a
 * SqlSugar database, like GenericKwpAccess. Here the scope is resolved again on every call: it is
 * the Scope of the KwpDataAccessBase given to the constructor when that is set, otherwise the
 * public Scope property. Every public method holds the shared lock object, and the table name
 * defaults to the type name until SetTableName changes it. Save retries InsertOrUpdate, and in
 * this class a failed update falls through to an insert.
 */
using System.Linq.Expressions;
using EinkaufsMonitorBL.Data.KWP.Data;
using SolmeRo.CommonBL.Data.SqlSugar;
using Serilog;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Access;

public class GenericKwpAccess2<T> : IKwpAccess<T> where T : class, new()
{
    /// <summary>
    /// The scope source is read on each access, so a Scope set on it after construction is picked
    /// up by the next call.
    /// </summary>
    private readonly KwpDataAccessBase _dataAccess;
    private readonly object            _dbLock;
    private          string            _tableName;
    /// <summary>
    /// This fallback scope is used only when _dataAccess or its Scope is null. If both are null,
    /// the first query throws inside the try, so reads surface a DbException and Save fails after
    /// all its retries.
    /// </summary>
    public           SqlSugarScope     Scope { get; set; }

    private SqlSugarScope _scope
    {
        get
        {
            // The data access object and its Scope must both be non-null for that scope to take
            // precedence over the property.
            if (_dataAccess != null && _dataAccess?.Scope != null) return _dataAccess.Scope;

            return Scope;
        }
    }

    public GenericKwpAccess2(KwpDataAccessBase dataAccess, object dbLock)
    {
        _dataAccess = dataAccess;
        _dbLock     = dbLock;
        _tableName  = typeof(T).Name;
    }

    public void SetTableName(string tableName)
    {
        // The name is changed under the shared lock, so a running call keeps the old table and
        // later calls use the new one.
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
                // Any runs first so an empty table returns a new empty list; otherwise a second
                // query loads all rows.
                var check = _scope.Queryable< T>()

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
                // check only holds the filtered query; Any runs it, and then a new query with the
                // same filter is materialized.
                var check = _scope.Queryable<T>()

                                  .AS(_tableName)
                                  .Where(whereExpression);
                if (!check.Any()) return new List<T>();
                var items = _scope.Queryable<T>()

                                  .AS(_tableName)
                                  .Where(whereExpression)
                                  .ToList();
                return items;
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
                // There is no emptiness check; ToList yields an empty list when nothing matches.
                // The select expression builds each T, so members it does not set keep their
                // defaults.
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
                // desc chooses the direction. For example, take 3 with desc true returns the three
                // matches with the largest order key, and desc false returns the three with the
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
                // Any already yields the bool, so this is true exactly when a matching row exists.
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
            // The loop makes at most five attempts: count++ < maxTry holds for count 0 to 3 and
            // stops at 4. Each retry is preceded by a 50 ms pause.
            var count = 0;
            var maxTry = 4;
            var waitMs = 50;
            bool inserted;
            do
            {
                // Thread.Sleep blocks while _dbLock is held, so every accessor sharing the lock
                // waits through the retries as well.
                if (count > 0) Thread.Sleep(waitMs);
                try
                {
                    // InsertOrUpdate logs and swallows its own exceptions and returns false, so
                    // failures normally reach this point as false.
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
                // This exception has no inner exception; the causes were logged on each failed
                // attempt.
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
                // The row is deleted by the entity's primary key in the current table; the number
                // of deleted rows is not checked.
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
    /// Updates first. An exception from the update counts the same as zero changed rows, so the
    /// insert is tried in both cases.
    /// </summary>
    private bool InsertOrUpdate(T data)
    {
        try
        {
            var rows = 0;
            try
            {
                rows = _scope.Updateable(data)
                             .AS(_tableName)
                             .ExecuteCommand();
            }
            catch (Exception)
            {
                // A failed update lands here and lets the insert below decide the outcome of this
                // attempt.
                rows = 0;
            }

            if (rows <= 0)
            {
                // An exception here reaches the outer catch and makes the method return false,
                // which makes Save try again.
                var identity = _scope.Insertable(data)
                                     .AS(_tableName)
                                     .ExecuteReturnEntity();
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
