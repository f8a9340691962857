using EinkaufsMonitor.BL.Data.Types;

namespace EinkaufsMonitor.BL.Interfaces;

/// <summary>
/// Manages wholesalers. GHsChanged lets views reload after a change, and InvokeGHsChanged raises it
/// from outside.
/// </summary>
public interface IGHService
{
    event EventHandler<GHsChangedArgs>? GHsChanged;
    void DeleteGh(Grosshaendler gh);
    /// <summary>
    /// Holt die existierenden Großhändler aus der Datenbank.
    /// </summary>
    /// <returns>Liste von Großhändlern</returns>
    List<Grosshaendler> GetAllGhs();
    void SaveGh(Grosshaendler gh);
    List<Grosshaendler> EnabledGHs { get; }
    /// <summary>
    /// Both lookups return null when no wholesaler matches.
    /// </summary>
    Grosshaendler? GetGhByKreditorNr(string kreditorNr);
    Grosshaendler? GetGhByKundenNr(string kundenNr);
    void InvokeGHsChanged();
}
