/*
 * Persists and reloads UGL data sets: an UglDaten root with optional Rechnung and Ende records and
 * a list of Kopf records, each owning positions, surcharges, texts and an optional address. Saving
 * writes the whole graph inside one storage transaction. The search methods find UglDaten by date,
 * project or process number, or header text, attach Kopf rows, then call AddPositionDataToUglData
 * to fill each Kopf's positions and surcharges from the database. Rechnung, Ende, texts and
 * addresses are not reloaded.
 */
using EinkaufsMonitor.BL.Data.Types.UGL;
using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Data.Types.ZUGFeRD;
using EinkaufsMonitor.BL.Interfaces;
using SolmeRo.Common.Data;
using Serilog;

namespace EinkaufsMonitor.BL.Data
{
    public class UglDbService : IUglDbService
    {
        /// <summary>
        /// Used only by CheckFileWasHandledAlready; the other methods fetch accessors from
        /// _dataStorage as needed.
        /// </summary>
        private readonly IGenericAccess<UglDaten> _access;
        private readonly IDataStorage _dataStorage;

        public UglDbService(IDataStorage dataStorage)
        {
            _dataStorage = dataStorage;
            _access = _dataStorage.GetGenericAccess<UglDaten>();
        }

        /// <summary>
        /// Loads one Kopf's surcharge rows ordered by PosNrGH; AddPositionDataToUglData uses it to
        /// fill Positionzuschlagsdaten.
        /// </summary>
        public List<PositionZuschlag> GetPositionenZuschlagList(Kopf kopf)
        {
            var dataAccessPositionen = _dataStorage.GetGenericAccess<PositionZuschlag>();

            return dataAccessPositionen.GetItemsWhereOrderBy(p => p.KopfDataId == kopf.ID, p => p.PosNrGH);
        }

        /// <summary>
        /// True when a stored UglDaten has exactly this original file name and wholesaler
        /// abbreviation, so the same file name from two wholesalers counts separately. Any query
        /// failure is rethrown as UglDbServiceException with the original as the inner exception.
        /// </summary>
        public bool CheckFileWasHandledAlready(string fileName, string ghKurz)
        {
            try
            {
                var uglData = _access.GetWhere(u => u.DateinameOriginal == fileName
                                                    && u.GHAdrKuerzel == ghKurz);
                return uglData.Count > 0;
            }
            catch (Exception e)
            {
                throw new UglDbServiceException($"Fehler beim Prüfen ob die Datei {fileName} von {ghKurz} bereits importiert wurde.", e);
            }
        }

        /// <summary>
        /// Appends the stored Kopf rows to the given UglDaten, so Kopfdaten should still be empty,
        /// then fills their positions and surcharges.
        /// </summary>
        public void FillUglDaten(UglDaten uglDaten)
        {
            foreach (var kopf in _dataStorage.GetGenericAccess<Kopf>().GetWhere(k => k.UglDataId == uglDaten.ID))
            {
                uglDaten.Kopfdaten.Add(kopf);
            }

            AddPositionDataToUglData(new List<UglDaten>() { uglDaten });
        }

        /// <summary>
        /// Saves in this order: the root, then Rechnung and its positions, then each Kopf with its
        /// address, positions, surcharges and texts, then Ende. If any Save throws, the error is
        /// logged, the transaction is rolled back so no part is kept, and the exception is
        /// rethrown.
        /// </summary>
        public void SaveUglToDB(UglDaten ugl)
        {
            var uglAccess = _dataStorage.GetGenericAccess<UglDaten>();
            var rechungAccess = _dataStorage.GetGenericAccess<Rechnung>();
            var kopfAccess = _dataStorage.GetGenericAccess<Kopf>();
            var posAccess = _dataStorage.GetGenericAccess<Position>();
            var posTextAccess = _dataStorage.GetGenericAccess<PositionText>();
            var posZAccess = _dataStorage.GetGenericAccess<PositionZuschlag>();
            var endeAccess = _dataStorage.GetGenericAccess<Ende>();
            var adrAccess = _dataStorage.GetGenericAccess<Adresse>();

            try
            {
                
                _dataStorage.BeginTransaction();

                uglAccess.Save(ugl);

                if (ugl.Rechnungsdaten != null)
                {
                    rechungAccess.Save(ugl.Rechnungsdaten);
                    foreach (var pos in ugl.Rechnungsdaten.Positionsdaten)
                    {
                        posAccess.Save(pos);
                    }
                }

                foreach (var kpf in ugl.Kopfdaten)
                {
                    kopfAccess.Save(kpf);

                    if (kpf.Adressdaten != null)
                    {
                        adrAccess.Save(kpf.Adressdaten);
                    }
                    
                    foreach (var pos in kpf.Positionsdaten)
                    {
                        posAccess.Save(pos);
                    }

                    foreach (var posZ in kpf.Positionzuschlagsdaten)
                    {
                        posZAccess.Save(posZ);
                    }

                    foreach (var text in kpf.Positiontextdaten)
                    {
                        posTextAccess.Save(text);
                    }
                }

                if (ugl.Endedaten != null)
                {
                    endeAccess.Save(ugl.Endedaten);
                }

                _dataStorage.CommitTransaction();
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Speichern der UGL-Daten, Daten werden verworfen.");
                _dataStorage.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Fetches UglDaten through GetByVorgangsDatum for the given day and attaches their Kopf
        /// rows and positions. If the typed accessor is not an UglDataAccessSqlSugar, it logs the
        /// problem and returns an empty list instead of throwing.
        /// </summary>
        public List<UglDaten> GetUglDatenForDate(DateTime date)
        {
            var uglTypedAccess = _dataStorage.GetTypedAccess<UglDaten, UglDataAccessSqlSugar>() as UglDataAccessSqlSugar;
            if(uglTypedAccess == null)
            {
                Log.Error("Fehler beim Erzeugen des typisierten UGL Daten Zugriffobjektes!");
                return new List<UglDaten>();
            }

            // date.Date drops the time, so an input at 14:30 is passed as that day's midnight.
            var uglDatenList = uglTypedAccess.GetByVorgangsDatum(date.Date);

            var kopfAccess = _dataStorage.GetGenericAccess<Kopf>();
            foreach (var uglDaten in uglDatenList)
            {
                foreach (var kopf in kopfAccess.GetWhere(k => k.UglDataId == uglDaten.ID))
                {
                    uglDaten.Kopfdaten.Add(kopf);
                }
            }

            AddPositionDataToUglData(uglDatenList);

            return uglDatenList;
        }

        public List<UglDaten> GetUglDatenListForProjektNummer(string projectNr)
        {
            var uglAccess = _dataStorage.GetGenericAccess<UglDaten>();

            var kopfAccess = _dataStorage.GetGenericAccess<Kopf>();

            // The term is trimmed, stripped of every space and lowercased, so " AB 12 " becomes
            // "ab12". Stored ProjektNummer values are only lowercased before the Contains match,
            // and results are ordered by wholesaler abbreviation.
            var projectNrLower = projectNr.Trim().Replace(" ", "").ToLower();
            var uglDatenList = uglAccess.GetItemsWhereOrderBy(u => u.ProjektNummer.ToLower().Contains(projectNrLower), u => u.GHAdrKuerzel);
            foreach (var uglDaten in uglDatenList)
            {
                foreach (var kopf in kopfAccess.GetWhere(k => k.UglDataId == uglDaten.ID))
                {
                    uglDaten.Kopfdaten.Add(kopf);
                }
            }

            AddPositionDataToUglData(uglDatenList);

            return uglDatenList;
        }

        /// <summary>
        /// Same search and ordering as GetUglDatenListForProjektNummer, applied to VorgangsNummer.
        /// </summary>
        public List<UglDaten> GetUglDatenListForVorgangsNummer(string vorgangsNr)
        {
            var uglAccess = _dataStorage.GetGenericAccess<UglDaten>();

            var kopfAccess = _dataStorage.GetGenericAccess<Kopf>();

            var vorgangsNrLower = vorgangsNr.Trim().Replace(" ", "").ToLower();
            var uglDatenList = uglAccess.GetItemsWhereOrderBy(u => u.VorgangsNummer.ToLower().Contains(vorgangsNrLower), u => u.GHAdrKuerzel);
            foreach (var uglDaten in uglDatenList)
            {
                foreach (var kopf in kopfAccess.GetWhere(k => k.UglDataId == uglDaten.ID))
                {
                    uglDaten.Kopfdaten.Add(kopf);
                }
            }

            AddPositionDataToUglData(uglDatenList);

            return uglDatenList;
        }

        /// <summary>
        /// Matches header text rather than UglDaten fields, so each result holds only the Kopf rows
        /// whose Kundenauftragstext contains the text, not all of its Kopf rows.
        /// </summary>
        public List<UglDaten> GetUglDatenListForText(string text)
        {
            var uglAccess = _dataStorage.GetGenericAccess<UglDaten>();

            var kopfAccess = _dataStorage.GetGenericAccess<Kopf>();

            // Ordering by UglDataId keeps the rows of one UglDaten adjacent, which the grouping
            // below relies on. For example, rows with UglDataId 5, 5, 7 give two results, and the
            // first holds two Kopf rows.
            var kopfList = kopfAccess.GetItemsWhereOrderBy(k => k.Kundenauftragstext.Contains(text), k => k.UglDataId);

            var result = new List<UglDaten>();
            foreach (var kopf in kopfList)
            {
                if (result.Count > 0 && kopf.UglDataId == result.LastOrDefault()?.ID)
                {
                    result.LastOrDefault()?.Kopfdaten.Add(kopf);
                    continue;
                }

                var uglDaten = uglAccess.GetItem(kopf.UglDataId);
                // A Kopf whose UglDaten no longer exists is skipped. A later row with the same
                // UglDataId looks it up again, since it was never added.
                if (uglDaten is null) continue;

                result.Add(uglDaten);
                uglDaten.Kopfdaten.Add(kopf);
            }

            AddPositionDataToUglData(result);

            return result;
        }

        /// <summary>
        /// Queries the database per Kopf instead of reading loaded Positionsdaten. It concatenates
        /// results in Kopfdaten order, with each Kopf's positions sorted by PosNrGH.
        /// </summary>
        public List<Position> GetPositionenList(UglDaten uglData)
        {
            var result = new List<Position>();

            var dataAccessPositionen = _dataStorage.GetGenericAccess<Position>();

            foreach (var kopf in uglData.Kopfdaten)
            {
                var positionen = dataAccessPositionen.GetItemsWhereOrderBy(p => p.KopfDataId == kopf.ID, p => p.PosNrGH);
                result.AddRange(positionen);
            }
            return result;
        }

        /// <summary>
        /// Same as GetPositionenList, but for surcharge rows.
        /// </summary>
        public List<PositionZuschlag> GetPositionenZuschlagList(UglDaten uglData)
        {
            var result = new List<PositionZuschlag>();
            var dataAccessPositionen = _dataStorage.GetGenericAccess<PositionZuschlag>();

            foreach (var kopf in uglData.Kopfdaten)
            {
                var positionen = dataAccessPositionen.GetItemsWhereOrderBy(p => p.KopfDataId == kopf.ID, p => p.PosNrGH);
                result.AddRange(positionen);
            }
            return result;
        }

        /// <summary>
        /// Selects rows with VomGH true and Weiterverarbeitet false; their Kopf rows and positions
        /// are not attached.
        /// </summary>
        public List<UglDaten> GetNotProcessedUglData()
        {
            return _dataStorage.GetGenericAccess<UglDaten>().GetWhere(u => u.VomGH == true && u.Weiterverarbeitet == false).ToList();
        }

        /// <summary>
        /// Assigns rather than appends, so repeated calls reload positions and surcharges without
        /// duplicating them.
        /// </summary>
        private void AddPositionDataToUglData(List<UglDaten> uglDataList)
        {
            foreach (var uglDaten in uglDataList)
            {
                foreach (var kopf in uglDaten.Kopfdaten)
                {
                    kopf.Positionsdaten = GetPositionenList(kopf);
                    kopf.Positionzuschlagsdaten = GetPositionenZuschlagList(kopf);
                }
            }
        }

        /// <summary>
        /// Kopf overload used by AddPositionDataToUglData; the public UglDaten overload runs the
        /// same query once per Kopf.
        /// </summary>
        private List<Position> GetPositionenList(Kopf kopf)
        {
            var dataAccessPositionen = _dataStorage.GetGenericAccess<Position>();

            return dataAccessPositionen.GetItemsWhereOrderBy(p => p.KopfDataId == kopf.ID, p => p.PosNrGH);
        }
    }
}
