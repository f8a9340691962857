using SolmeRo.CommonBL.Data.Interface;
using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.Types.HT;
using Serilog;
using System.Linq.Expressions;
using System.Security.Cryptography;

namespace EinkaufsMonitorBL.Services
{
    public class BelegDbService : IBelegDbService
    {
        private readonly BelegAccessSqlSugar _accessBeleg;
        private readonly IDataStorage _dataStorage;
        private readonly IGenericAccess<Datei> _accessDatei;
        private readonly IGenericAccess<BelegPosition> _accessBelegPosition;

        public BelegDbService(IDataStorage dataStorage)
        {
            _dataStorage = dataStorage;
            _accessBeleg = _dataStorage.GetTypedAccess<Beleg, BelegAccessSqlSugar>() as BelegAccessSqlSugar;
            _accessBelegPosition = _dataStorage.GetGenericAccess<BelegPosition>();
            _accessDatei = _dataStorage.GetGenericAccess<Datei>();
        }

        /// <inheritdoc />
        public bool CheckFileWasImportedAlready(string fileName, string adressKuerzel)
        {
            try
            {
                // Wraps every failure in UglDbServiceException with the file name and supplier, so
                // callers handle a single exception type.
                return _accessBeleg.GetWhere(d => (d.DateiNameOriginal == fileName) && (d.LieferantAdressKuerzel == adressKuerzel)).Count > 0;
            }
            catch (Exception ex)
            {
                throw new UglDbServiceException($"Fehler beim Prüfen ob die Datei {fileName} von {adressKuerzel} bereits importiert wurde.", ex);
            }
        }

        /// <summary>
        /// Holt für ein bestimmtes Datum alle relevanten Belege
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public List<Beleg> GetBelegeForDate(DateTime date)
        {
            // The time part is dropped, so every time of day finds the same date.
            return _accessBeleg.GetByVorgangsDatum(date.Date);
        }



        /// <summary>
        /// Holt für eine bestimmte Belegnummer entsprechende Belege
        /// </summary>
        /// <param name="belegNr"></param>
        /// <returns></returns>
        public List<Beleg> GetBelegeForBelegNummer(string belegNr)
        {
            // Spaces are stripped only from the search term, not from the stored BelegNummer. "RE
            // 12" therefore finds "re12" but not "RE 12". The match is a substring match, so "12"
            // also finds "A123".
            belegNr = belegNr.Trim().Replace(" ", "").ToLower();
            return _accessBeleg.GetItemsWhereOrderBy(u => u.BelegNummer.ToLower().Contains(belegNr), u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für eine bestimmte Projektnummer entsprechende Belege
        /// </summary>
        /// <param name="projectNr"></param>
        /// <returns></returns>
        public List<Beleg> GetBelegeForProjektNummer(string projectNr)
        {
            var projectNrLower = projectNr.Trim().Replace(" ", "").ToLower();
            return _accessBeleg.GetItemsWhereOrderBy(u => u.ProjektNummer.ToLower().Contains(projectNrLower), u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für eine bestimmte Bestellnummer entsprechende Belege
        /// </summary>
        /// <param name="bestellNr"></param>
        /// <returns></returns>
        public List<Beleg> GetBelegeForBestellNummer(string bestellNr)
        {
            var bestellNrLower = bestellNr.Trim().Replace(" ", "").ToLower();
            return _accessBeleg.GetItemsWhereOrderBy(u => u.BestellNummer.ToLower().Contains(bestellNrLower), u => u.BelegDatum);
        }

        public List<Beleg> GetBelegeForText(string text)
        {
            // Spaces are kept here, since free text is matched as typed, only trimmed and
            // lowercased.
            text = text.Trim().ToLower();
            return _accessBeleg.GetItemsWhereOrderBy(u => u.KundenauftragsText.ToLower().Contains(text), u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für eine bestimmte Vorgangsnummer entsprechende Belege
        /// </summary>
        /// <param name="vorgangsNr"></param>
        /// <returns></returns>
        public List<Beleg> GetBelegeForVorgangsNummer(string vorgangsNr)
        {
            var vorgangsNrLower = vorgangsNr.Trim().Replace(" ", "").ToLower();
            return _accessBeleg.GetItemsWhereOrderBy(u => u.VorgangsNummer.ToLower().Contains(vorgangsNrLower), u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für eine bestimmte Externe-Auftragsnummer entsprechende Belege
        /// </summary>
        /// <param name="extAuftragsNr"></param>
        /// <returns></returns>
        public List<Beleg> GetBelegeForExtAuftragsNummer(string extAuftragsNr)
        {
            var extAuftragsNrLower = extAuftragsNr.Trim().Replace(" ", "").ToLower();
            return _accessBeleg.GetItemsWhereOrderBy(u => u.ExterneAuftragsNummer.ToLower().Contains(extAuftragsNrLower), u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für einen bestimmten neuen Dateinamen entsprechende Belege
        /// </summary>
        /// <param name="dateiName"></param>
        /// <returns></returns>
        public List<Beleg> GetBelegeForDateiNameNeu(string dateiName)
        {
            var dateiNameLower = dateiName.Trim().ToLower();
            return _accessBeleg.GetItemsWhereOrderBy(u => u.DateiNameNeu.ToLower().Contains(dateiNameLower), u => u.BelegDatum);
        }


        /// <summary>
        /// Holt für eine bestimmten Zeitraum entsprechende Belege
        /// </summary>
        /// <param name="valueDateTime"></param>
        /// <returns></returns>
        public List<Beleg> GetBelegeAbStartDatum(DateTime valueDateTime)
        {
            return _accessBeleg.GetItemsWhereOrderBy(u => u.BelegDatum >= valueDateTime, u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für eine bestimmten Zeitraum entsprechende Belege
        /// </summary>
        /// <param name="startDateTime"></param>
        /// <param name="endeDateTime"></param>
        /// <returns></returns>
        public List<Beleg> GetBelegeAbStartDatumBisEndeDatum(DateTime startDateTime, DateTime endeDateTime)
        {
            return _accessBeleg.GetItemsWhereOrderBy(u => u.BelegDatum >= startDateTime && u.BelegDatum <= endeDateTime, u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für eine bestimmten Zeitraum entsprechende Rechnungen (und Gutschriften falls vorhanden)
        /// </summary>
        /// <param name="valueDateTime"></param>
        /// <returns></returns>
        public List<Beleg> GetRechnungAbStartDatum(DateTime valueDateTime)
        {
            // Cut to midnight so that invoices from the whole start day are included. The range
            // variants below keep the time as passed, so an end date at 00:00 excludes later times
            // that day.
            valueDateTime = valueDateTime.Date;

            return _accessBeleg.GetItemsWhereOrderBy(u => u.BelegDatum >= valueDateTime && 
                        (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift) || 
                        u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
        }


        /// <summary>
        /// Holt für eine bestimmten Zeitraum entsprechende Rechnungen (und Gutschriften falls vorhanden)
        /// </summary>
        /// <param name="startDateTime"></param>
        /// <param name="endeDateTime"></param>
        /// <returns></returns>
        public List<Beleg> GetRechnungAbStartDatumBisEndeDatum(DateTime startDateTime, DateTime endeDateTime)
        {
            return _accessBeleg.GetItemsWhereOrderBy(u => u.BelegDatum >= startDateTime &&
                                                          u.BelegDatum <= endeDateTime && 
                        (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift) || 
                        u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für einen bestimmten Lieferzeitraum entsprechende Rechnungen (und Gutschriften falls vorhanden)
        /// </summary>
        /// <param name="startDateTime"></param>
        /// <param name="endeDateTime"></param>
        /// <returns></returns>
        public List<Beleg> GetRechnungAbLieferStartDatumBisLieferEndeDatum(DateTime startDateTime, DateTime endeDateTime)
        {
            return _accessBeleg.GetItemsWhereOrderBy(u => u.LieferDatum >= startDateTime &&
                                                          u.LieferDatum <= endeDateTime && 
                        (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift) || 
                        u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
        }

        /// <summary>
        /// Holt Rechnungen und Gutschriften mit USt-IdNr., denen noch kein Lieferant zugeordnet ist
        /// </summary>
        /// <returns></returns>
        public List<Beleg> GetRechnungWithoutLieferant()
        {
            return _accessBeleg.GetItemsWhereOrderBy(u => string.IsNullOrEmpty(u.LieferantAdressKuerzel) 
                                                && (!string.IsNullOrEmpty(u.LieferantUsStId))
                                                && (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift) || 
                                                    u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), 
                                                    u => u.BelegDatum);
        }




        /// <summary>
        /// Holt für eine bestimmte Projektnummer entsprechende Preisreferenzen
        /// </summary>
        /// <param name="projectNr"></param>
        /// <param name="adrKuerzel"></param>
        /// <returns></returns>
        public List<Beleg> GetPreisreferenzForProjektNummer(string projectNr, string adrKuerzel)
        {

            var projectNrLower = projectNr.Trim().Replace(" ", "").ToLower();
            var returnValue = _accessBeleg.GetItemsWhereOrderBy(u => u.ProjektNummer.ToLower().Contains(projectNrLower) &&
                                                      u.LieferantAdressKuerzel.ToLower().Contains(adrKuerzel.ToLower()) &&
                                                      (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Preisreferenz_Projekt)), u => u.BelegDatum);

            // Positions are loaded for each result row with one query per Beleg.
            foreach (var item in returnValue)
            {
                LoadPositionen(item);
            }

            return returnValue;
        }

        /// <summary>
        /// Holt für einen bestimmten Lieferanten entsprechende Preisreferenzen
        /// </summary>
        /// <param name="adrKuerzel"></param>
        /// <returns></returns>
        public List<Beleg> GetPreisreferenzForLieferant(string adrKuerzel)
        {
            var returnValue = _accessBeleg.GetItemsWhereOrderBy(u => u.LieferantAdressKuerzel.ToLower().Contains(adrKuerzel.ToLower()) &&
                                                      (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Preisreferenz_Lieferant)), u => u.BelegDatum);

            foreach (var item in returnValue)
            {
                LoadPositionen(item);
            }

            return returnValue;
        }


        /// <summary>
        /// Holt für eine bestimmte Projektnummer entsprechende Eingangrechnungen
        /// </summary>
        /// <param name="projektNr"></param>
        /// <returns></returns>
        public List<Beleg> GetRechnungenForProjektNummer(string projektNr)
        {
            var projectNrLower = projektNr.Trim().Replace(" ", "").ToLower();
            return _accessBeleg.GetItemsWhereOrderBy(u => u.ProjektNummer.ToLower().Contains(projectNrLower) &&
                                                      (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für einen bestimmten Lieferanten entsprechende Eingangrechnungen
        /// </summary>
        /// <param name="adrKuerzel"></param>
        /// <returns></returns>
        public List<Beleg> GetRechnungenForLieferant(string adrKuerzel)
        {
            return _accessBeleg.GetItemsWhereOrderBy(u => u.LieferantAdressKuerzel.ToLower().Contains(adrKuerzel.ToLower()) &&
                                                      (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
        }

        /// <summary>
        /// Holt für einen bestimmten Lieferanten und eine Projektnummer entsprechende Eingangrechnungen
        /// </summary>
        /// <param name="adrKuerzel"></param>
        /// <param name="projektNr"></param>
        /// <returns></returns>
        public List<Beleg> GetRechnungenForLieferantProjekt(string adrKuerzel, string projektNr )
        {
            var projectNrLower = projektNr.Trim().Replace(" ", "").ToLower();
            return _accessBeleg.GetItemsWhereOrderBy(u => u.ProjektNummer.ToLower().Contains(projectNrLower) &&
                                                      u.LieferantAdressKuerzel.ToLower().Contains(adrKuerzel.ToLower()) &&
                                                      (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
        }

        /// <summary>
        /// Lieferschein bzw. Lieferavis pro Adresse und Lieferscheinnummer suchen.
        /// Matching über VorgangsNr oder BelegNummer, jeweils normalisiert verglichen.
        /// </summary>
        public Beleg GetLieferscheinForLieferant(string adrKuerzel, string lieferscheinNummer)
        {
            // The search number is normalized with the same routine as the stored VorgangsNummer
            // and BelegNummer, so formatting differences do not prevent a match.
            var gesucht = BelegExtensions.NormalizeBelegNummer(lieferscheinNummer);
            // If the number normalizes to empty, null is returned before any query. This avoids
            // matching records whose numbers also normalize to empty.
            if (string.IsNullOrEmpty(gesucht))
            {
                return null;
            }

            // A null supplier code becomes empty, and Contains with an empty string matches every
            // supplier.
            var adrLower = adrKuerzel?.ToLower() ?? string.Empty;

            return _accessBeleg.GetItemsWhereOrderBy(u => u.LieferantAdressKuerzel.ToLower().Contains(adrLower) &&
                                                       (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF) ||
                                                        u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferavis_LS)), u => u.BelegDatum)
                               .FirstOrDefault(u => BelegExtensions.NormalizeBelegNummer(u.VorgangsNummer) == gesucht ||
                                                    BelegExtensions.NormalizeBelegNummer(u.BelegNummer) == gesucht);
        }

        public Beleg GetRechnung(string rechnungsNummer)
        {
            // Exact match after lowercasing. Unlike GetRechnungFromLieferant, it ignores the
            // supplier and the document kind, and returns the earliest match by BelegDatum.
            var rechungsNrLower = rechnungsNummer.Trim().Replace(" ", "").ToLower();

            return _accessBeleg.GetItemsWhereOrderBy(u => u.BelegNummer.ToLower().Equals(rechungsNrLower), u => u.BelegDatum)
                               .ToList().FirstOrDefault(_ => true);
        }

        /// <summary>
        /// Holt alle Belege aus der Datenbank
        /// </summary>
        /// <returns></returns>
        public List<Beleg> GetAllBelege()
        {
            return _accessBeleg.GetWhere(b => true);
        }

        /// <summary>
        /// Überprüft, ob der Beleg schon in der Database enthalten ist
        /// </summary>
        /// <param name="fileHash"></param>
        /// <returns></returns>
        public bool IsBelegWithFileHashInDb(byte[] fileHash)
        {
            // FileHash.Equals here is translated by the query provider. A null FileHash is not
            // excluded first, unlike IsDateiWithFileHashInDb.
            return _accessBeleg.GetWhere(u => u.FileHash.Equals(fileHash)).ToList().Any();
        }

        /// <summary>
        /// Holt für Lieferant eine Rechnung mit einer bestimmte Rechnungsnummer
        /// </summary>
        /// <param name="adrKuerzel"></param>
        /// <param name="rechnungsNr"></param>
        /// <returns></returns>
        public Beleg? GetRechnungFromLieferant(string adrKuerzel, string rechnungsNr)
        {
            // Exact, case-sensitive values are compared, with no trimming. Credit notes with the
            // same number are found as well.
            return _accessBeleg.GetWhere(b => (b.LieferantAdressKuerzel == adrKuerzel &&
                                            b.BelegNummer == rechnungsNr &&
                                            (b.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift) ||
                                            b.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)))).FirstOrDefault();
        }

        public Beleg? GetBelegFromLieferant(string adrKuerzel, string belegArt, string vorgangsNr)
        {
            return _accessBeleg.GetWhere(b => (b.LieferantAdressKuerzel == adrKuerzel &&
                                            b.VorgangsNummer == vorgangsNr &&
                                            b.BelegArt == belegArt)).FirstOrDefault();
        }

        public void SaveBelegToDB(Beleg beleg, bool saveAll = false)
        {
            try
            {
                _dataStorage.BeginTransaction();

                // Wenn noch kein Hash gesetzt ist: aus der Datei setzen, sonst leer (fuer Duplikaterkennung)
                if (beleg.FileHash == null)
                {
                    if (beleg.Datei != null)
                    {
                        beleg.SetFileHash();
                    }
                    else
                    {
                        // The empty array still makes FileHash non-null. IsDateiWithFileHashInDb
                        // returns false for an empty hash before any query, so these records never
                        // count as duplicates.
                        beleg.FileHash = Array.Empty<byte>();
                    }
                }

                _accessBeleg.Save(beleg);

                // Without saveAll only the Beleg row is written. Positions and the file are left
                // as they are in the database.
                if (saveAll)
                {
                    if (beleg.Positionen != null)
                    {
                        foreach (var item in beleg.Positionen)
                        {
                            _accessBelegPosition.Save(item);
                        }
                    }

                    if (beleg.Datei != null)
                    {
                        _accessDatei.Save(beleg.Datei);
                    }
                }

                _dataStorage.CommitTransaction();
            }
            catch (Exception excep)
            {
                Log.Error(excep, "Fehler beim Speichern der Beleg-Daten, Daten werden verworfen.");
                // Rollback also discards the Beleg row written before the failure, so header,
                // positions and file are saved all or nothing.
                _dataStorage.RollbackTransaction();
                throw;
            }
        }

        public void LoadPositionen(Beleg beleg)
        {
            var items = _accessBelegPosition.GetItemsWhereOrderBy(p => p.BelegId == beleg.ID, bp => bp.PositionsNummerLieferant);

            beleg.Positionen = items;
        }

        public void DeleteBelegPosition(BelegPosition position)
        {
            if (position == null)
            {
                return;
            }

            _accessBelegPosition.Delete(position);
        }

        public void SaveBelegPosition(BelegPosition position)
        {
            if (position == null)
            {
                return;
            }

            _accessBelegPosition.Save(position);


        }

        public void LoadDatei(Beleg beleg)
        {
            LoadDateien(beleg);
        }

        /// <summary>
        /// Holt alle zum Beleg gehoerenden Dateien aus der Datenbank und mappt sie
        /// auf <see cref="Beleg.Dateien"/>. Setzt zusaetzlich <see cref="Beleg.Datei"/> auf
        /// die "primaere" Datei nach Anzeige-Konvention (Anschauungsdokument bzw.
        /// kombiniertes Dokument bzw. Strukturierte Daten bzw. erste Datei) - sicherstellt v.a. Bestandskompatibilitaet
        /// fuer Aufrufer, die noch <c>Beleg.Datei</c> benutzen.
        /// </summary>
        public void LoadDateien(Beleg beleg)
        {
            var items = _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == beleg.ID, d => d.BelegId)
                                    .ToList();

            beleg.Dateien = items;
            beleg.Datei = WaehlePrimaerDatei(items);
        }

        /// <summary>
        /// Waehlt aus den Dateien die "primaere" Datei nach Anzeige-Konvention:
        /// Anschauungsdokument, falls vorhanden; sonst kombiniertes Dokument;
        /// sonst Strukturierte Daten; sonst die erste Datei.
        /// </summary>
        private static Datei? WaehlePrimaerDatei(List<Datei> dateien)
        {
            // Null or empty input yields null, so Beleg.Datei is cleared when a Beleg has no
            // files; First() below is only reached with at least one file.
            if (dateien == null || dateien.Count == 0)
            {
                return null;
            }

            // Priority order: Anschauungsdokument, then BeidesKombiniert, then StrukturierteDaten,
            // then the first file in query order. Each test uses EffektiveKategorie, so rows
            // without a stored Kategorie are ranked by their effective value.
            return dateien.FirstOrDefault(d => d.EffektiveKategorie == DateiKategorie.Anschauungsdokument)
                ?? dateien.FirstOrDefault(d => d.EffektiveKategorie == DateiKategorie.BeidesKombiniert)
                ?? dateien.FirstOrDefault(d => d.EffektiveKategorie == DateiKategorie.StrukturierteDaten)
                ?? dateien.First();
        }

        public void RemoveDatei(Beleg beleg)
        {
            // Lege alle Datei-Entities ab, die zu diesem Beleg gehoeren. Die Bytes bleiben
            // im DB-Record bestehen, nur die Zuordnung wird aufgehoben (BelegId = Guid.Empty).
            var dateien = _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == beleg.ID, d => d.BelegId).ToList();

            // With no files, beleg.Datei is left untouched.
            if (dateien.Count <= 0)
            {
                return;
            }

            foreach (var datei in dateien)
            {
                // The row is kept with Guid.Empty as owner. The bulk lookups below skip such rows,
                // and hash lookups in the Datei table still find them.
                datei.BelegId = Guid.Empty;
                _accessDatei.Save(datei);
            }

            // Only the primary reference is cleared. Beleg.Dateien keeps its loaded list until
            // LoadDateien runs again.
            beleg.Datei = null;
        }

        /// <summary>
        /// Liefert pro uebergebenem Beleg den <see cref="Datei.DateiTyp"/>-String einer
        /// referenzierten <see cref="Datei"/>-Zeile; Belege ohne Datei fehlen im Ergebnis.
        /// Bulk-Variante, um nicht jeden Beleg einzeln abzufragen.
        /// </summary>
        public Dictionary<Guid, string?> GetDateiTypenForBelegIds(IEnumerable<Guid> belegIds)
        {
            // A null or empty id collection returns an empty result without running a query.
            var idSet = belegIds?.ToHashSet() ?? new HashSet<Guid>();
            if (idSet.Count == 0)
            {
                return new Dictionary<Guid, string?>();
            }

            var dateien = _accessDatei.GetItemsWhereSelect(
                d => idSet.Contains(d.BelegId),
                d => new Datei
                {
                    BelegId = d.BelegId,
                    DateiTyp = d.DateiTyp
                });

            var result = new Dictionary<Guid, string?>();
            foreach (var datei in dateien)
            {
                // Rows detached by RemoveDatei carry Guid.Empty and are ignored here.
                if (datei.BelegId == Guid.Empty)
                {
                    continue;
                }

                // If a Beleg has several files, the last one read wins. The result holds one type
                // per Beleg and does not say which file it came from.
                result[datei.BelegId] = datei.DateiTyp;
            }

            return result;
        }

        public Datei? GetDateiForBelegId(Guid belegId)
        {
            return _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == belegId, d => d.BelegId)
                               .FirstOrDefault();
        }

        /// <summary>
        /// Liefert pro uebergebenem Beleg alle bereits vorhandenen <see cref="DateiKategorie"/>-Werte
        /// als Menge. Bulk-Variante fuer die Anzeige, welche Kategorien belegt sind.
        /// </summary>
        public Dictionary<Guid, HashSet<DateiKategorie>> GetDateiKategorienForBelegIds(IEnumerable<Guid> belegIds)
        {
            var idSet = belegIds?.ToHashSet() ?? new HashSet<Guid>();
            var result = new Dictionary<Guid, HashSet<DateiKategorie>>();
            if (idSet.Count == 0)
            {
                return result;
            }

            var dateien = _accessDatei.GetItemsWhereSelect(
                d => idSet.Contains(d.BelegId),
                d => new Datei
                {
                    BelegId = d.BelegId,
                    DateiTyp = d.DateiTyp,
                    Kategorie = d.Kategorie
                });

            foreach (var datei in dateien)
            {
                if (datei.BelegId == Guid.Empty)
                {
                    continue;
                }

                if (!result.TryGetValue(datei.BelegId, out var kategorien))
                {
                    kategorien = new HashSet<DateiKategorie>();
                    result[datei.BelegId] = kategorien;
                }

                // EffektiveKategorie is derived from the projected fields, which is why Kategorie
                // is selected together with DateiTyp.
                kategorien.Add(datei.EffektiveKategorie);
            }

            return result;
        }

        /// <summary>
        /// Legt eine Datei an oder ersetzt sie, sofern eine Datei der angegebenen Kategorie
        /// bereits existiert. Es wird nur die Datei-Entity ausgetauscht; der Beleg-Datensatz
        /// selbst bleibt unberuehrt.
        /// </summary>
        public void AddOrReplaceDateiByKategorie(Beleg beleg, byte[] dateiDaten, string? dateiTyp, DateiKategorie kategorie)
        {
            if (beleg == null)
            {
                return;
            }

            // Eventuell vorhandene Datei-Zeile mit gleicher Kategorie loeschen.
            var vorhandene = _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == beleg.ID, d => d.BelegId)
                                         .Where(d => d.EffektiveKategorie == kategorie)
                                         .ToList();
            foreach (var datei in vorhandene)
            {
                _accessDatei.Delete(datei);
            }

            // Neue Datei-Entity anlegen
            var neueDatei = new Datei
            {
                BelegId = beleg.ID,
                DateiDaten = dateiDaten,
                DateiTyp = dateiTyp,
                Kategorie = kategorie,
                FileHash = ComputeHash(dateiDaten)
            };
            _accessDatei.Save(neueDatei);

            // Beleg-Objekt mit aktualisierter Datei-Liste nachladen
            LoadDateien(beleg);
        }

        /// <summary>
        /// Entfernt eine Datei der angegebenen Kategorie vom Beleg. Wenn die Datei existiert,
        /// wird die Datei-Entity geloescht (die Bytes wandern damit aus der DB).
        /// </summary>
        public void RemoveDateiByKategorie(Beleg beleg, DateiKategorie kategorie)
        {
            if (beleg == null)
            {
                return;
            }

            var zuLoeschen = _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == beleg.ID, d => d.BelegId)
                                         .Where(d => d.EffektiveKategorie == kategorie)
                                         .ToList();
            foreach (var datei in zuLoeschen)
            {
                _accessDatei.Delete(datei);
            }

            // Reload after deleting, so that beleg.Datei does not keep pointing at a deleted row.
            LoadDateien(beleg);
        }

        /// <summary>
        /// Prueft, ob die Datei schon in der Database enthalten ist.
        /// Sucht sowohl in der Datei-Tabelle als auch in alten Belege-Records (Bestand).
        /// </summary>
        public bool IsDateiWithFileHashInDb(byte[] fileHash)
        {
            // Null or empty hashes never match. This keeps records saved with an empty placeholder
            // hash from all counting as duplicates of each other.
            if (fileHash == null || fileHash.Length == 0)
            {
                return false;
            }

            // The Datei table is checked first. Belege rows are then checked as well, because
            // older records carry their hash on the Beleg itself.
            var datumTreffer = _accessDatei.GetItemsWhereOrderBy(d => d.FileHash != null && d.FileHash.Equals(fileHash), d => d.BelegId).ToList();
            if (datumTreffer.Any())
            {
                return true;
            }

            // Unlike IsBelegWithFileHashInDb, this query also guards against a null FileHash.
            return _accessBeleg.GetWhere(b => b.FileHash != null && b.FileHash.Equals(fileHash)).ToList().Any();
        }

        /// <summary>
        /// Fuehrt zwei Belege zusammen (Zielbeleg erhaelt Dateien des Quell-Belegs).
        /// Pro Kategorie landet genau eine Datei am Ziel: ist im Ziel bereits eine
        /// gleiche Kategorie vorhanden, wird die Quell-Datei verworfen.
        /// Der Quell-Beleg wird anschliessend inkl. seiner Positionen geloescht.
        /// </summary>
        /// <returns>Anzahl der tatsaechlich uebernommenen Dateien.</returns>
        public int MergeBelege(Guid zielBelegId, Guid quellBelegId)
        {
            // Empty ids or a self-merge return 0 without touching the database. A self-merge would
            // otherwise delete the target itself.
            if (zielBelegId == Guid.Empty || quellBelegId == Guid.Empty || zielBelegId == quellBelegId)
            {
                return 0;
            }

            // Both file lists are read before the transaction begins. The set of files to move is
            // therefore fixed by these reads.
            var zielDateien = _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == zielBelegId, d => d.BelegId).ToList();
            var quellDateien = _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == quellBelegId, d => d.BelegId).ToList();

            // Holds every category already present on the target. Each accepted source file is
            // added to it, so two source files of one category yield at most one transfer.
            var bereits = zielDateien.Select(d => d.EffektiveKategorie).ToHashSet();
            var uebernommen = 0;

            try
            {
                _dataStorage.BeginTransaction();

                foreach (var quellDatei in quellDateien)
                {
                    if (bereits.Contains(quellDatei.EffektiveKategorie))
                    {
                        // gleiche Kategorie am Ziel - Quelle wird verworfen
                        continue;
                    }

                    // Moving a file only rewrites its BelegId. The bytes and the hash stay on the
                    // row, so duplicate checks by hash still find it under the target.
                    quellDatei.BelegId = zielBelegId;
                    if (!quellDatei.Kategorie.HasValue)
                    {
                        // Writes the effective category into the row, so the category this merge
                        // decided on is stored and no longer derived.
                        quellDatei.Kategorie = quellDatei.EffektiveKategorie;
                    }

                    _accessDatei.Save(quellDatei);

                    bereits.Add(quellDatei.EffektiveKategorie);
                    uebernommen++;
                }

                // Quell-Belegdatensatz + Positionen + verbleibende Datei-Zeilen aufraeumen
                var quellBeleg = _accessBeleg.GetItem(quellBelegId);
                if (quellBeleg is not null)
                {
                    // Datei-Zeilen, die nicht uebernommen wurden (gleiche Kategorie schon am Ziel),
                    // haengen noch am Quell-Beleg und werden hier geloescht.
                    var verbleibende = _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == quellBelegId, d => d.BelegId).ToList();
                    foreach (var d in verbleibende)
                    {
                        _accessDatei.Delete(d);
                    }

                    var quellPositionen = _accessBelegPosition.GetItemsWhereOrderBy(p => p.BelegId == quellBelegId, bp => bp.PositionsNummerLieferant).ToList();
                    foreach (var pos in quellPositionen)
                    {
                        _accessBelegPosition.Delete(pos);
                    }

                    _accessBeleg.Delete(quellBeleg);
                }

                _dataStorage.CommitTransaction();
            }
            catch (Exception excp)
            {
                Log.Error(excp, "Fehler beim Zusammenführen der Belege {Ziel} <- {Quell}", zielBelegId, quellBelegId);
                // Rollback undoes moves and deletions together, so a failed merge never leaves
                // files moved while the source still exists, or the reverse. The exception is
                // rethrown after logging.
                _dataStorage.RollbackTransaction();
                throw;
            }

            return uebernommen;
        }

        /// <summary>
        /// SHA-256 ueber beliebige Bytes (null -> null).
        /// </summary>
        private static byte[]? ComputeHash(byte[]? data)
        {
            if (data == null)
            {
                return null;
            }

            using var sha = SHA256.Create();
            return sha.ComputeHash(data);
        }

        public void DeleteBeleg(Beleg beleg)
        {
            try
            {
                _dataStorage.BeginTransaction();
                // The Beleg row is deleted first, but positions and files are found by beleg.ID in
                // memory, so the order within the transaction does not change what is removed.
                _accessBeleg.Delete(beleg);

                // Positionen ebenfalls loeschen
                var items = _accessBelegPosition.GetItemsWhereOrderBy(p => p.BelegId == beleg.ID, bp => bp.PositionsNummerLieferant);

                foreach (var item in items)
                {
                    _accessBelegPosition.Delete(item);
                }

                // Dateien ebenfalls loeschen
                var dateien = _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == beleg.ID, d => d.BelegId).ToList();
                foreach (var datei in dateien)
                {
                    _accessDatei.Delete(datei);
                }

                _dataStorage.CommitTransaction();
            }
            catch (Exception excep)
            {
                Log.Error(excep, "Fehler beim Löschen der Beleg-Daten, Daten werden nicht gelöscht.");
                // On failure nothing is deleted: the Beleg row, positions and files are restored
                // together.
                _dataStorage.RollbackTransaction();
                throw;
            }
        }
    }
}
