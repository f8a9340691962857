using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.CommonBL.Data.SqlSugar;
using Serilog;
using SqlSugar;

namespace EinkaufsMonitorBL.Data
{
    public class BelegAccessSqlSugar : GenericAccessSqlSugar<Beleg>
    {
        public BelegAccessSqlSugar(DataStorageSqlSugar dataStorage, Object databaseLock)
            : base(dataStorage, databaseLock) { }

        /// <summary>
        /// Gibt alle Belege der DB mit dem angegebenen Belegdatum, aufsteigend nach Belegdatum sortiert, zurück
        /// </summary>
        /// <param name="date">Das gesuchte Belegdatum</param>
        /// <returns>Die Belege des Tages</returns>
        public List<Beleg> GetByVorgangsDatum(DateTime date)
        {
            // All access goes through the shared lock, so queries on the same database lock are
            // serialised.
            lock (_databaseLock)
            {
                try
                {
                    return Scope.Queryable<Beleg>()
                        .Where(beleg => beleg.BelegDatum.Date == date.Date)
                        .OrderBy(b => b.BelegDatum, OrderByType.Asc)
                        .ToList();
                }
                catch (Exception ex)
                {
                    const string text = "Fehler bei DB-Zugriff (GetByVorgangsDatum)";
                    Log.Error(ex, text);
                    // Logged and wrapped, so callers see DbException and not the driver's
                    // exception.
                    throw new DbException(text, ex);
                }
            }
        }

    }
}
