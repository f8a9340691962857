/*
 * Stores and queries Grosshaendler records through one generic data access, which the constructor
 * takes once from the injected storage. Save and delete go straight to that access and then raise
 * GHsChanged, so subscribers can reload after each change. InvokeGHsChanged raises the same event
 * without touching any data. Lookups by creditor or customer number trim both the search term and
 * the stored value before comparing.
 */
using EinkaufsMonitorBL.Data.Types;
using SolmeRo.CommonBL.Data.Interface;

namespace EinkaufsMonitorBL.Services
{
    public class GHServiceLocalDb : IGHService
    {
        private readonly IGenericAccess<Grosshaendler> _access;

        public GHServiceLocalDb(IDataStorage storage)
        {
            _access = storage.GetGenericAccess<Grosshaendler>();
        }

        public event EventHandler<GHsChangedArgs>? GHsChanged;

        public List<Grosshaendler> GetAllGhs()
        {
            // The always-true filter returns every record, ordered by its Created value.
            return _access.GetItemsWhereOrderBy(gh => true, gh => gh.Created);
        }

        public void SaveGh(Grosshaendler gh)
        {
            _access.Save(gh);
            GHsChanged?.Invoke(this, new GHsChangedArgs());
        }

        public Grosshaendler? GetGhByKreditorNr(string kreditorNr)
        {
            // Den Suchbegriff säubern und normalisieren
            kreditorNr = kreditorNr.Trim();

            // Passende GHs abrufen
            List<Grosshaendler> allGhs = _access.GetWhere(g => g.LieferantenNrGH.Trim() == kreditorNr).ToList();

            // Den passenden GH finden
            Grosshaendler? matchingGh = allGhs.FirstOrDefault();

            // Wenn keine Übereinstimmung gefunden wird, null zurückgeben
            return matchingGh;
        }

        public Grosshaendler? GetGhByKundenNr(string kundenNr)
        {
            // Den Suchbegriff säubern und normalisieren
            kundenNr = kundenNr.Trim();

            // Passende GHs abrufen
            List<Grosshaendler> allGhs = _access.GetWhere(g => g.KundenNrHW.Trim() == kundenNr).ToList();

            // Den passenden GH finden
            Grosshaendler? matchingGh = allGhs.FirstOrDefault();

            // Wenn keine Übereinstimmung gefunden wird, null zurückgeben
            return matchingGh;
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

        public List<Grosshaendler> EnabledGHs
        {
            get
            {
                // The database is queried again on every read; no list is cached here.
                return _access.GetWhere(g => g.Aktiv);
            }
        }
    }

    public class GHsChangedArgs : EventArgs
    {
    }
}
