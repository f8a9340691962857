/*
 * Adds a lookup of UglDaten by header date on top of the generic SqlSugar data access. It runs
 * under the lock passed to the constructor, and any failure is logged and rethrown as DbException.
 */
using SolmeRo.CommonBL.Data.SqlSugar;
using Serilog;

namespace EinkaufsMonitorBL.Data.Types.UGL;

public class UglDataAccessSqlSugar : GenericAccessSqlSugar<UglDaten>
{
    public UglDataAccessSqlSugar(DataStorageSqlSugar dataStorage, object databaseLock) : base(dataStorage, databaseLock)
    {
    }

    public List<UglDaten> GetByVorgangsDatum(DateTime date)
    {
        // The header stores VorgangsDatum as text, so the date is formatted as yyyyMMdd and
        // compared as a string. Time of day is dropped, and only headers stored in exactly this
        // form can match.
        var dateString = date.ToString("yyyyMMdd");
        
        lock (_databaseLock)
        {
            try
            {
                // Because the filter reads Kopf columns, rows without a header never match. A
                // UglDaten row with several matching Kopf rows is returned once per match.
                return Scope.Queryable<UglDaten>().LeftJoin<Kopf>((daten, kopf) => kopf.UglDataId == daten.ID)
                    .Where((daten, kopf) => kopf.VorgangsDatum == dateString)
                    .Select((daten, kopf) => daten).ToList();
            }
            catch (Exception e)
            {
                // The original exception is logged and then wrapped, so callers see DbException
                // carrying the inner cause.
                var message = "Fehler bei DB-Zugriff (GetByVorgangsDatum)";
                Log.Error(e, message);
                throw new DbException(message, e);
            }
        }
    }
    
}
