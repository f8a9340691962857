/*
 * Generic read and save access for one entity type on a table whose name starts as the type name
 * and can be swapped with SetTableName. Every public method runs inside a lock on the object
 * handed to the constructor, so all accessors sharing that object run their database calls one at
 * a time. Reads build SqlSugar queries against _tableName and turn any failure into a logged
 * DbException. Save retries InsertOrUpdate, which updates first and inserts when no row was
 * updated.
 */
using SolmeRo.Common.Data;
using Serilog;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EinkaufsMonitor.BL.Data.KWP.Access
{
	public class GenericKwpAccess<T> : IKwpAccess<T> where T : class, new()
	{
		private readonly object _dbLock;
		private readonly SqlSugarScope _scope;
		private string _tableName;

		public GenericKwpAccess(SqlSugarScope scope, object dbLock)
		{
			_scope = scope;
			_dbLock = dbLock;
			_tableName = typeof(T).Name;
		}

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
					// An empty result is answered with a fresh empty list after the Any check,
					// without running the full select.
					if (!_scope.Queryable<T>().AS(_tableName).Any())
					{
						return new List<T>();
					}

					return _scope.Queryable<T>().AS(_tableName).ToList();
				}
				catch (Exception ex)
				{
					var msg = "Fehler bei DB-Zugriff (T)";
					Log.Error(ex, msg);
					throw new DbException(msg, ex);
				}
			}
		}

		public List<T> GetItemsWhere(Expression<Func<T, bool>> whereExpression)
		{
			lock (_dbLock)
			{
				try
				{
					if (!_scope.Queryable<T>().AS(_tableName).Where(whereExpression).Any())
					{
						return new List<T>();
					}

					return _scope.Queryable<T>().AS(_tableName).Where(whereExpression).ToList();
				}
				catch (Exception ex)
				{
					var msg = "Fehler bei DB-Zugriff (GetWhere: T)";
					Log.Error(ex, msg);
					throw new DbException(msg, ex);
				}
			}
		}

		/// <summary>
		/// take caps the row count after sorting, and desc picks the direction; for example, take 1
		/// with desc true returns the single highest matching row.
		/// </summary>
		public List<T> GetItemsWhereOrderByTake(Expression<Func<T, bool>> whereExpression, Expression<Func<T, object>> orderByExpression, int take, bool desc = false)
		{
			lock (_dbLock)
			{
				try
				{
					if (!desc)
					{
						return _scope.Queryable<T>().AS(_tableName).Where(whereExpression).OrderBy(orderByExpression, OrderByType.Asc).Take(take).ToList();
					}
					else
					{
						return _scope.Queryable<T>().AS(_tableName).Where(whereExpression).OrderByDescending(orderByExpression).Take(take).ToList();
					}
				}
				catch (Exception ex)
				{
					var msg = "Fehler bei DB-Zugriff (GetItemsWhereOrderByTake: T)";
					Log.Error(ex, msg);
					throw new DbException(msg, ex);
				}
			}
		}

		public bool ItemExists(Expression<Func<T, bool>> whereExpression)
		{
			lock (_dbLock)
			{
				try
				{
					if (!_scope.Queryable<T>().AS(_tableName).Where(whereExpression).Any())
					{
						return false;
					}
					return true;
				}
				catch (Exception ex)
				{
					var msg = "Fehler bei DB-Zugriff (ItemExists: T)";
					Log.Error(ex, msg);
					throw new DbException(msg, ex);
				}
			}
		}

		public void Save(T data)
		{
			lock (_dbLock)
			{
				// The loop runs while versuch is 0 to 4, so there are five attempts with a 50 ms
				// blocking wait before each repeat, 200 ms at most, and the lock stays held
				// through the waits.
				var versuch = 0;
				const int max_wdh = 4;
				const int wait_ms = 50;
				var success = false;
				do
				{
					if (versuch > 0)
					{
						Task.Delay(wait_ms).Wait();
					}
					try
					{
						success = InsertOrUpdate(data);
					}
					catch (Exception ex)
					{
						success = false;
						Log.Error(ex, "Fehler beim Speichern in DB! Table:" + typeof(T).Name);
					}

					if (success)
					{
						break;
					}
					versuch++;
				} while (versuch <= max_wdh);

				// Reached only when all five attempts failed; the thrown DbException carries no
				// inner exception because those were already logged.
				if (!success)
				{
					var msg = "Fehler beim Speichern in DB! Table:" + typeof(T).Name;
					Log.Error(msg);
					throw new DbException(msg);
				}
			}
		}

		private bool InsertOrUpdate(T data)
		{
			try
			{
				// The update matches the row by the entity's key, and zero rows affected means the
				// row is not there yet, so the entity is inserted; errors are logged and returned
				// as false so Save can retry.
				var rowsTouched = _scope.Updateable(data).AS(_tableName).ExecuteCommand();
				if (rowsTouched <= 0)
				{
					_scope.Insertable(data).AS(_tableName).ExecuteCommand();
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Speichern in die KWP-DB");
			}
			return false;
		}
	}
}
