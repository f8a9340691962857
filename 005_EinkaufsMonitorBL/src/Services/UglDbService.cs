/*
 * Reads and writes supplier data sets (UglDaten) together with their heads, positions, surcharge
 * positions, texts, invoice, address and end records through IDataStorage accessors. Query methods
 * first load the matching UglDaten and attach their Kopf records. AddPositionDataToUglData then
 * fills each head's positions and surcharge positions, sorted by PosNrGH, so callers get populated
 * object graphs. SaveUglToDB writes a whole graph in one storage transaction and rolls it back if
 * any save fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EinkaufsMonitorBL.Data.Types.UGL;
using SolmeRo.CommonBL.Data.Interface;
using Serilog;

namespace EinkaufsMonitorBL.Services
{
    public class UglDbService : IUglDbService
    {
        private readonly IGenericAccess<UglDaten> _access;
        private readonly IDataStorage _dataStorage;

        /// <summary>
        /// Initializes a new instance of the <see cref="UglDbService"/> class.
        /// </summary>
        /// <param name="dataStorage">The data storage to use for database access.</param>
        public UglDbService(IDataStorage dataStorage)
        {
            _dataStorage = dataStorage;
            // This UglDaten accessor is obtained once and used only by CheckFileWasHandledAlready;
            // the other methods fetch their accessors on each call.
            _access = _dataStorage.GetGenericAccess<UglDaten>();
        }

        /// <summary>
        /// Retrieves a list of Zuschlag positions for the given Kopf (order header).
        /// </summary>
        /// <param name="kopf">The Kopf object to retrieve position Zuschlag for.</param>
        /// <returns>List of Zuschlag positions.</returns>
        public List<PositionZuschlag> GetPositionenZuschlagList(Kopf kopf)
        {
            // Returns the surcharge positions of a single head, ordered by PosNrGH.
            return _dataStorage.GetGenericAccess<PositionZuschlag>().GetItemsWhereOrderBy(p => p.KopfDataId== kopf.ID, p => p.PosNrGH);
        }

        /// <summary>
        /// Checks whether a file has already been imported for a given supplier.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="ghKurz">The supplier short code.</param>
        /// <returns>True if file already imported, otherwise false.</returns>
        public bool CheckFileWasHandledAlready(string fileName, string ghKurz)
        {
            try
            {
                // A file counts as imported only when both the original file name and the supplier
                // short code match an existing record. Any storage error is rethrown as
                // UglDbServiceException, with the original as inner exception.
                return _access.GetWhere(u => u.DateinameOriginal == fileName && u.GHAdrKuerzel == ghKurz).Count > 0;
            }
            catch (Exception exception)
            {
                throw new UglDbServiceException($"Fehler beim Prüfen ob die Datei {fileName} von {ghKurz} bereits importiert wurde.", exception);
            }
        }

        /// <summary>
        /// Adds the stored heads to the passed object's Kopfdaten without clearing it first, then
        /// loads positions and surcharges for all of its heads.
        /// </summary>
        public void FillUglDaten(UglDaten uglDaten)
        {
            foreach (var kopf in _dataStorage.GetGenericAccess<Kopf>().GetWhere(k => k.UglDataId == uglDaten.ID))
            {
                uglDaten.Kopfdaten.Add(kopf);
            }

            AddPositionDataToUglData(new List<UglDaten> { uglDaten });
        }

        public void SaveUglToDB(UglDaten ugl)
        {
            var uglAccess = _dataStorage.GetGenericAccess<UglDaten>();
            var rechnungAccess = _dataStorage.GetGenericAccess<Rechnung>();
            var kopfAccess = _dataStorage.GetGenericAccess<Kopf>();
            var positionAccess = _dataStorage.GetGenericAccess<Position>();
            var positionTextAccess = _dataStorage.GetGenericAccess<PositionText>();
            var positionZuschlagAccess = _dataStorage.GetGenericAccess<PositionZuschlag>();
            var endeAccess = _dataStorage.GetGenericAccess<Ende>();
            var adresseAccess = _dataStorage.GetGenericAccess<Adresse>();
            try
            {
                // UglDaten is saved first, then the invoice with its positions, then each head
                // with its address, positions, surcharges and texts, and finally the end record,
                // all in one transaction.
                _dataStorage.BeginTransaction();
                uglAccess.Save(ugl);
                if (ugl.Rechnungsdaten != null)
                {
                    rechnungAccess.Save(ugl.Rechnungsdaten);
                    foreach (var position in ugl.Rechnungsdaten.Positionsdaten)
                    {
                        positionAccess.Save(position);
                    }
                }

                foreach (var kopf in ugl.Kopfdaten)
                {
                    kopfAccess.Save(kopf);
                    if (kopf.Adressdaten != null)
                    {
                        adresseAccess.Save(kopf.Adressdaten);
                    }

                    foreach (var position in kopf.Positionsdaten)
                    {
                        positionAccess.Save(position);
                    }

                    foreach (var positionzuschlagsdaten in kopf.Positionzuschlagsdaten)
                    {
                        positionZuschlagAccess.Save(positionzuschlagsdaten);
                    }

                    foreach (var positiontext in kopf.Positiontextdaten)
                    {
                        positionTextAccess.Save(positiontext);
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
                // On any failure the transaction is rolled back so no partial graph stays stored,
                // and the same exception is rethrown to the caller.
                Serilog.Log.Error(e, "Fehler beim Speichern der UGL-Daten, Daten werden verworfen.");
                _dataStorage.RollbackTransaction();
                throw;
            }
        }

        public List<UglDaten> GetUglDatenForDate(DateTime date)
        {
            // The date query needs the SqlSugar-specific accessor; if the storage does not supply
            // one, an error is logged and an empty list is returned instead of throwing.
            if (_dataStorage.GetTypedAccess<UglDaten, UglDataAccessSqlSugar>() is not UglDataAccessSqlSugar uglDataAccess)
            {
                Log.Error("Fehler beim Erzeugen des typisierten UGL Daten Zugriffobjektes!");
                return new List<UglDaten>();
            }

            // date.Date drops the time of day, so 14:30 and midnight of the same day give the same
            // query.
            var uglDatenList = uglDataAccess.GetByVorgangsDatum(date.Date);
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
            var access = _dataStorage.GetGenericAccess<UglDaten>();
            var kopfAccess = _dataStorage.GetGenericAccess<Kopf>();
            // Example: " P 100 " becomes "p100", which matches any stored ProjektNummer containing
            // "p100" in any letter case, such as "XP100A". Results are ordered by supplier short
            // code.
            var projectNrLower = projectNr.Trim().Replace(" ", "").ToLower();
            var uglDatenList = access.GetItemsWhereOrderBy(u => u.ProjektNummer.ToLower().Contains(projectNrLower), u => u.GHAdrKuerzel);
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

        public List<UglDaten> GetUglDatenListForVorgangsNummer(string vorgangsNr)
        {
            var access = _dataStorage.GetGenericAccess<UglDaten>();
            var kopfAccess = _dataStorage.GetGenericAccess<Kopf>();
            // The search term is normalized the same way as in the project number search: trimmed,
            // spaces removed, lowercased.
            var vorgangsNrLower = vorgangsNr.Trim().Replace(" ", "").ToLower();
            var uglDatenList = access.GetItemsWhereOrderBy(u => u.VorgangsNummer.ToLower().Contains(vorgangsNrLower), u => u.GHAdrKuerzel);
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

        public List<UglDaten> GetUglDatenListForText(string text)
        {
            var uglDatenAccess = _dataStorage.GetGenericAccess<UglDaten>();
            // Heads are sorted by UglDataId, so heads of the same UglDaten arrive next to each
            // other and the loop can group them by comparing with the last added entry.
            var kopfList = _dataStorage.GetGenericAccess<Kopf>()
                .GetItemsWhereOrderBy(k => k.Kundenauftragstext.Contains(text), k => k.UglDataId);
            var uglDatenList = new List<UglDaten>();
            foreach (var kopf in kopfList)
            {
                // Example: heads with UglDataId 5, 5, 7 yield two UglDaten, the first holding two
                // heads. A parent is loaded only when the id differs from the last added entry.
                if (uglDatenList.Count <= 0 || kopf.UglDataId != uglDatenList.LastOrDefault()?.ID)
                {
                    var uglDatenItem = uglDatenAccess.GetItem(kopf.UglDataId);
                    if (uglDatenItem == null)
                    {
                        // A head whose UglDaten is not found is dropped. The next head with the
                        // same id repeats the lookup, because the last list entry still has a
                        // different id.
                        continue;
                    }

                    uglDatenList.Add(uglDatenItem);
                    uglDatenItem.Kopfdaten.Add(kopf);
                    continue;
                }

                uglDatenList.LastOrDefault()?.Kopfdaten.Add(kopf);
            }

            AddPositionDataToUglData(uglDatenList);
            return uglDatenList;
        }

        /// <summary>
        /// Collects the positions of all heads in Kopfdaten order, each head's block sorted by
        /// PosNrGH, using one query per head. Returns an empty list when there are no heads.
        /// </summary>
        public List<Position> GetPositionenList(UglDaten uglData)
        {
            var returnList = new List<Position>();
            var access = _dataStorage.GetGenericAccess<Position>();
            foreach (var kopf in uglData.Kopfdaten)
            {
                var positionen = access.GetItemsWhereOrderBy(p => p.KopfDataId == kopf.ID, p => p.PosNrGH);
                returnList.AddRange(positionen);
            }

            return returnList;
        }

        /// <summary>
        /// Works like the position version, but collects surcharge positions.
        /// </summary>
        public List<PositionZuschlag> GetPositionenZuschlagList(UglDaten uglData)
        {
            var returnList = new List<PositionZuschlag>();
            var access = _dataStorage.GetGenericAccess<PositionZuschlag>();
            foreach (var kopf in uglData.Kopfdaten)
            {
                var positionen = access.GetItemsWhereOrderBy(p => p.KopfDataId == kopf.ID, p => p.PosNrGH);
                returnList.AddRange(positionen);
            }

            return returnList;
        }

        public List<UglDaten> GetNotProcessedUglData()
        {
            var access = _dataStorage.GetGenericAccess<UglDaten>();
            // Selects records received from the supplier (VomGH) that are not yet marked
            // Weiterverarbeitet; heads and positions are not loaded.
            return access.GetWhere(u => u.VomGH && !u.Weiterverarbeitet).ToList();
        }

        /// <summary>
        /// Replaces each head's Positionsdaten and Positionzuschlagsdaten with freshly queried
        /// lists, using two queries per head.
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

        private List<Position> GetPositionenList(Kopf kopf)
        {
            var access = _dataStorage.GetGenericAccess<Position>();
            return access.GetItemsWhereOrderBy(p => p.KopfDataId == kopf.ID, p => p.PosNrGH);
        }
    }

    /// <summary>
    /// Carries a German message naming the file and supplier, with the storage error as inner
    /// exception; thrown by CheckFileWasHandledAlready.
    /// </summary>
    public class UglDbServiceException : Exception
    {
        public UglDbServiceException(string message, Exception e) : base(message, e)
        {
        }
    }
}
