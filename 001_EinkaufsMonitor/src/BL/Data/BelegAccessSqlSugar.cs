/*
 * Reads Beleg rows whose BelegDatum falls on a given calendar day, sorted ascending by BelegDatum,
 * under the shared database lock given to the constructor; any failure is logged and rethrown as
 * DbException wrapping the cause.
 */
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.SqlSugar;
using EinkaufsMonitor.BL.Data.Types.HT;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EinkaufsMonitor.BL.Data;

	public class BelegAccessSqlSugar : GenericAccessSqlSugar<Beleg>
	{
		public BelegAccessSqlSugar(DataStorageSqlSugar dataStorage, object databaseLock)
			: base(dataStorage, databaseLock)
		{
		}

		public List<Beleg> GetByVorgangsDatum(DateTime date)
		{
			lock (_databaseLock)
			{
				try
				{
					// Only the date parts are compared, so a date with any time of day selects the
					// whole day.
					var result = Scope.Queryable<Beleg>()
						.Where(beleg => beleg.BelegDatum.Date == date.Date)
						.OrderBy(b => b.BelegDatum, SqlSugar.OrderByType.Asc)
						.ToList();
					return result;
				}
				catch (Exception ex)
				{
					var message = "Fehler bei DB-Zugriff (GetByVorgangsDatum)";
					Log.Error(ex, message);
					throw new DbException(message, ex);
				}
			}
		}
	}
