/*
 * Stores wholesaler (Grosshaendler) records through a generic data access taken from the injected
 * storage. GHsChanged is raised after each save or delete so subscribers can reload, and
 * InvokeGHsChanged raises the same event without touching any data.
 */
using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Interfaces;
using SolmeRo.Common.Data;

namespace EinkaufsMonitor.BL.Data;

public class GHServiceLocalDb : IGHService
{
    private readonly IGenericAccess<Grosshaendler> _access;

    public GHServiceLocalDb(IDataStorage storage)
    {
        _access = storage.GetGenericAccess<Grosshaendler>();
    }

    /// <summary>
    /// Runs a new query on each read, so the list reflects the latest saves and deletes.
    /// </summary>
    public List<Grosshaendler> EnabledGHs => _access.GetWhere(g => g.Aktiv == true);

    public event EventHandler<GHsChangedArgs>? GHsChanged;

    public List<Grosshaendler> GetAllGhs()
    {
        return _access.GetItemsWhereOrderBy(gh => true, gh => gh.Created);
    }

    public void SaveGh(Grosshaendler gh)
    {
        _access.Save(gh);
        GHsChanged?.Invoke(this, new GHsChangedArgs());
    }

    public Grosshaendler? GetGhByKreditorNr(string kreditorNr)
    {
        // Returns the first match, or null when none exists; with duplicate numbers, the record
        // returned depends on the order the access yields.
        return _access.GetWhere(g => g.LieferantenNrGH == kreditorNr).ToList().FirstOrDefault();
    }

    public Grosshaendler? GetGhByKundenNr(string kundenNr)
    {
        return _access.GetWhere(g => g.KundenNrHW == kundenNr).ToList().FirstOrDefault();
    }

	public void InvokeGHsChanged()
	{
		GHsChanged?.Invoke(this, new GHsChangedArgs());
	}

    public void DeleteGh(Grosshaendler gh)
    {
        _access.Delete(gh);
        GHsChanged?.Invoke(this, new GHsChangedArgs());
    }
}
