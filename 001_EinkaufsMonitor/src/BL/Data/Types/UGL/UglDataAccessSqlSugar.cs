/*
 * Adds a date query to the generic SqlSugar access for UglDaten, using the database lock passed in
 * through the constructor.
 */
using System;
using System.Collections.Generic;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.SqlSugar;
using SolmeRo.Common.Data.Types;
using SqlSugar;
using Serilog;

namespace EinkaufsMonitor.BL.Data.Types.UGL;

public class UglDataAccessSqlSugar : GenericAccessSqlSugar<UglDaten>
{
    public UglDataAccessSqlSugar(DataStorageSqlSugar dataStorage, object databaseLock) : base(dataStorage, databaseLock)
    {
    }


    /// <summary>
    /// Returns the UglDaten rows joined to a Kopf whose VorgangsDatum text equals the date
    /// formatted as yyyyMMdd; the time part is ignored. A UglDaten appears once per matching Kopf.
    /// Only table columns are filled, so Kopfdaten and the other ignored members keep their
    /// defaults. Failures are logged and rethrown as DbException.
    /// </summary>
    public List<UglDaten> GetByVorgangsDatum(DateTime date)
    {
        var dateString = date.ToString("yyyyMMdd");
        lock (_databaseLock)
        {
            try
            {
                return Scope.Queryable<UglDaten>().LeftJoin<Kopf>((daten, kopf) => kopf.UglDataId == daten.ID).Where((daten, kopf) => kopf.VorgangsDatum == dateString).Select(daten => daten).ToList();
            }
            catch (Exception ex)
            {
                const string errMsg = "Fehler bei DB-Zugriff (GetByVorgangsDatum)";
                Log.Error(ex, errMsg);
                throw new DbException(errMsg, ex);
            }
        }
    }
}
