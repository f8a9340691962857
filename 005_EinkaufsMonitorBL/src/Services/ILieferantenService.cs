/*
 * Supplies supplier info lists, including KWP suppliers, fills FTP infos on a supplier, awaits
 * idleness, and resets a cache.
 */
using EinkaufsMonitorBL.Data.Types;
using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Services;

public interface ILieferantenService
{
    List<LieferantInfos> GetLieferantenInfos();

    List<LieferantInfos> GetKwpLieferanten();

    void TryGetKwpFtpInfos(LieferantInfos lieferant);

    Task IsIdle();

    void ResetCache();
}
