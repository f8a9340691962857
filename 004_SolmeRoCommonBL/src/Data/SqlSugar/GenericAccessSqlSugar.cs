/*
 * Reads, writes and deletes rows of one entity type through the SqlSugar scope owned by a
 * DataStorageSqlSugar. Each public method holds the lock object shared with that storage, so calls
 * from different threads run one at a time and wait while another thread has a transaction open.
 * Most failures are logged with Serilog and rethrown as DbException. Save retries and verifies its
 * write before giving up.
 */
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.Types;
using Serilog;
using SqlSugar;
using System.Linq.Expressions;

namespace SolmeRo.CommonBL.Data.SqlSugar
{
    public class GenericAccessSqlSugar<T> : IGenericAccess<T> where T : Base, new()
    {
        protected readonly object _databaseLock;
        /// <summary>
        /// Read through DataStorage on every call, so an access object made before Init still sees
        /// the scope that Init creates later.
        /// </summary>
        public SqlSugarScope? Scope => this.DataStorage?.Scope;

        public DataStorageSqlSugar DataStorage { get; set; }

        public GenericAccessSqlSugar(DataStorageSqlSugar dataStorage, object databaseLock)
        {
            this.DataStorage = dataStorage;
            this._databaseLock = databaseLock;
        }

        public void Delete(T data)
        {
            // Matches on the primary key only, so other property values of data do not matter.
            // Errors are only logged here; no exception reaches the caller.
            lock (_databaseLock)
            {
                try
                {
                    Scope.Deleteable<T>().Where(it => it.ID == data.ID).ExecuteCommand();
                }
                catch (Exception e)
                {
                    var msg = "Fehler bei DB-Zugriff (Delete)";
                    Log.Error(e, msg);
                }
            }
        }

        public void DeleteAll()
        {
            lock (_databaseLock)
            {
                try
                {
                    // The always-true condition deletes every row of the table.
                    Scope.Deleteable<T>().Where(it => true).ExecuteCommand();
                }
                catch (Exception e)
                {
                    var msg = "Fehler bei DB-Zugriff (Delete)";
                    Log.Error(e, msg);
                    throw new DbException(msg, e);
                }
            }
        }

        public void DeleteWhere(Expression<Func<T, bool>> whereExpression)
        {
            lock (_databaseLock)
            {
                try
                {
                    Scope.Deleteable<T>().Where(whereExpression).ExecuteCommand();
                }
                catch (Exception e)
                {
                    var msg = "Fehler bei DB-Zugriff (Delete)";
                    Log.Error(e, msg);
                    throw new DbException(msg, e);
                }
            }
        }

        public void Save(T data)
        {
            lock (_databaseLock)
            {
                var success = false;
                // Allows up to five attempts: the first one, then retries while tries runs 1
                // through 4, each after a 20 ms pause. If all fail, tries reaches 5 after at most
                // 80 ms of waiting, the loop ends and DbException is thrown.
                int maxTries = 4;
                int delayMilisec = 20;

                int tries = 0;
                do
                {
                    if (tries > 0)
                    {
                        System.Threading.Thread.Sleep(delayMilisec);
                    }

                    try
                    {
                        // Exceptions from the write or the read-back, including a DbException from
                        // GetItemP, are caught below and count as a failed attempt.
                        success = this.InsertOrUpdate(data);

                        if (success)
                        {
                            // Reads the row back by ID, so a write that reported success but left
                            // no matching row still counts as a failure.
                            var result = this.GetItemP(data.ID);
                            success = (result != null && result.ID == data.ID);
                        }
                    }
                    catch (Exception e)
                    {
                        success = false;
                    }

                    if (success)
                    {
                        break;
                    }

                    tries++;
                } while (tries <= maxTries);

                if (!success)
                {
                    var msg = "Fehler beim Speichern in DB! Table:" + typeof(T).Name;

                    if (data != null)
                    {
                        msg += $", ID:{data.ID}";
                    }

                    Log.Error(msg);
                    throw new DbException(msg);
                }
            }
        }

        public T GetItem(Guid id)
        {
            lock (_databaseLock)
            {
                return this.GetItemP(id);
            }
        }

        public List<T> GetWhere(Expression<Func<T, bool>> whereExpression)
        {
            lock (_databaseLock)
            {
                try
                {
                    // An Any query runs first; when it finds nothing, a new empty list is returned
                    // without running the second query.
                    var any = this.Scope.Queryable<T>().Where(whereExpression).Any();
                    if (!any)
                    {
                        return new List<T>();
                    }

                    return Scope.Queryable<T>().Where(whereExpression).ToList();
                }
                catch (Exception e)
                {
                    var msg = "Fehler bei DB-Zugriff (GetWhere)";
                    Log.Error(e, msg);
                    throw new DbException(msg, e);
                }
            }
        }

        public List<T> GetItemsWhereSelect(Expression<Func<T, bool>> whereExpression, Expression<Func<T, T>> selectExpression)
        {
            lock (_databaseLock)
            {
                try
                {
                    return Scope.Queryable<T>().Where(whereExpression).Select(selectExpression).ToList();
                }
                catch (Exception e)
                {
                    var msg = "Fehler bei DB-Zugriff (GetItemsWhereSelect)";
                    Log.Error(e, msg);
                    throw new DbException(msg, e);
                }
            }
        }

        public List<T> GetItemsWhereOrderBy(Expression<Func<T, bool>> whereExpression, Expression<Func<T, object>> orderByExpression)
        {
            lock (_databaseLock)
            {
                try
                {
                    return Scope.Queryable<T>().Where(whereExpression).OrderBy(orderByExpression).ToList();
                }
                catch (Exception e)
                {
                    var msg = "Fehler bei DB-Zugriff (GetWhereOrderBy)";
                    Log.Error(e, msg);
                    throw new DbException(msg, e);
                }
            }
        }

        /// <summary>
        /// Takes no lock itself; its callers GetItem and Save already hold _databaseLock.
        /// </summary>
        private T GetItemP(Guid id)
        {
            try
            {
                return Scope.Queryable<T>().First(it => it.ID == id);
            }
            catch (Exception e)
            {
                var msg = $"Fehler bei DB-Zugriff (Get); ID:{id}";
                Log.Error(e, msg);
                throw new DbException(msg, e);
            }
        }

        private bool InsertOrUpdate(T data)
        {
            try
            {
                // Updates by primary key first. Zero affected rows means the ID is not stored yet,
                // so the row is inserted. Example: a new object with a freshly generated ID
                // updates 0 rows and is then inserted.
                var rows = Scope.Updateable<T>(data).ExecuteCommand();

                if (rows <= 0)
                {
                    Scope.Insertable<T>(data).ExecuteCommand();
                }

                // Returns true whenever neither command throws; Save then confirms the row by
                // reading it back.
                return true;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, $"Fehler beim Speichern in die DB; ID:{data.ID}");
            }

            return false;
        }
    }
}
