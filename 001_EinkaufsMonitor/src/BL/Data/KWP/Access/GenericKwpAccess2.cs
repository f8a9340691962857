/*
 * Works like GenericKwpAccess with the same locked reads and retrying save, but the SqlSugar scope
 * is not fixed at construction: it is looked up on the KwpDataAccessBase at every call and falls
 * back to the settable Scope property. Saving also differs, because a failed update is treated
 * like zero updated rows, so the entity is then inserted.
 */
using EinkaufsMonitor.BL.Data.KWP.Data;
using SolmeRo.Common.Data;
using Serilog;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EinkaufsMonitor.BL.Data.KWP.Access
{
	public class GenericKwpAccess2<T> : IKwpAccess<T> where T : class, new()
	{
		private readonly KwpDataAccessBase _dataAccess;
		private readonly object _dbLock;
		private string _tableName;
		public SqlSugarScope? Scope { get; set; }
		/// <summary>
		/// This is evaluated on each access, so a scope that the data access object creates or
		/// replaces after construction is used at once; Scope applies only when _dataAccess or its
		/// Scope is null.
		/// </summary>
		private SqlSugarScope _scope => _dataAccess?.Scope ?? Scope;

		public GenericKwpAccess2(KwpDataAccessBase dataAccess, object dbLock)
		{
			_dataAccess = dataAccess;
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

		/// <summary>
		/// Both queries read _scope, so if neither source provides one, the resulting exception is
		/// logged and rethrown as DbException like any other query error.
		/// </summary>
		public List<T> GetItems()
		{
			lock (_dbLock)
			{
				try
				{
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
				// There are five attempts, versuch 0 to 4, with 50 ms waits between them, all
				// while holding the shared lock, which holds up other accessors using that lock
				// for up to 200 ms.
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

				// Thrown when all five attempts returned false.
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
				var rowsTouched = 0;

				try
				{
					// Any exception from the update is swallowed and counted as zero rows, so the
					// insert below is tried instead; only an insert failure makes this method
					// return false.
					rowsTouched = _scope.Updateable(data).AS(_tableName).ExecuteCommand();
				}
				catch (Exception)
				{
					rowsTouched = 0;
				}

				if (rowsTouched <= 0)
				{
					// ExecuteReturnEntity runs the insert, and the entity it returns is discarded
					// here.
					_scope.Insertable(data).AS(_tableName).ExecuteReturnEntity();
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
