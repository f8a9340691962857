/*
 * Reads and writes Beleg records, their positions and their attached Datei through three access
 * objects that the constructor takes once from the injected IDataStorage. The search methods
 * normalise the input text and match it as a lower-cased substring, ordering results by
 * BelegDatum; several of them also restrict BelegArt to Rechnung and Gutschrift. The Preisreferenz
 * lookups also fill each result's Positionen through LoadPositionen. SaveBelegToDB and DeleteBeleg
 * run their writes inside one storage transaction, rolling back and rethrowing on any exception.
 * Positions and files belong to a Beleg when their BelegId equals its ID.
 */
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.BL.Interfaces;
using SolmeRo.Common.Data;

namespace EinkaufsMonitor.BL.Data;

public class BelegDbService : IBelegDbService {
    /// <summary>
    /// Set by an as-cast, so it is null if the storage returns a different access type; every use
    /// applies the null-forgiving operator, so that case shows up as a NullReferenceException at
    /// the first query, not at construction.
    /// </summary>
    private readonly BelegAccessSqlSugar? _accessBeleg;
    private readonly IDataStorage _dataStorage;
    private readonly IGenericAccess<Datei> _accessDatei;
    private readonly IGenericAccess<BelegPosition> _accessBelegPosition;

    public BelegDbService(IDataStorage dataStorage) {
        this._dataStorage = dataStorage;
        // Typed access is requested so the Beleg-specific GetByVorgangsDatum is available
        // alongside the generic queries.
        this._accessBeleg = _dataStorage.GetTypedAccess<Beleg, BelegAccessSqlSugar>() as BelegAccessSqlSugar;
        this._accessBelegPosition = _dataStorage.GetGenericAccess<BelegPosition>();
        this._accessDatei = _dataStorage.GetGenericAccess<Datei>();
    }

    /// <summary>
    /// Compares the exact file name and supplier code without trimming or lower-casing, unlike the
    /// search methods; any storage error is rethrown as UglDbServiceException with the original as
    /// inner exception.
    /// </summary>
    public bool CheckFileWasImportedAlready(string fileName, string adressKuerzel) {
        try {
            return _accessBeleg!.GetWhere(d => d.DateiNameOriginal == fileName && d.LieferantAdressKuerzel == adressKuerzel).Count > 0;
        } catch (Exception ex) {
            throw new UglDbServiceException($"Fehler beim Prüfen ob die Datei {fileName} von {adressKuerzel} bereits importiert wurde.", ex);
        }
    }

    public List<Beleg> GetBelegeForDate(DateTime date) {
        // Passing date.Date drops the time of day, so 14:30 on a given day queries that day at
        // midnight.
        return _accessBeleg!.GetByVorgangsDatum(date.Date);
    }

    public List<Beleg> GetBelegeForBelegNummer(string belegNr) {
        // Spaces are removed from the input only, not from the stored value: " AB 12 " becomes
        // "ab12", which matches a stored "XAB12-3" but not a stored "AB 12".
        var belegNrLower = belegNr.Trim().Replace(" ", "").ToLower();
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.BelegNummer.ToLower().Contains(belegNrLower), u => u.BelegDatum);
    }

    public List<Beleg> GetBelegeForProjektNummer(string projectNr) {
        var projectNrLower = projectNr.Trim().Replace(" ", "").ToLower();
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.ProjektNummer.ToLower().Contains(projectNrLower), u => u.BelegDatum);
    }

    public List<Beleg> GetBelegeForBestellNummer(string bestellNr) {
        var bestellNrLower = bestellNr.Trim().Replace(" ", "").ToLower();
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.BestellNummer.ToLower().Contains(bestellNrLower), u => u.BelegDatum);
    }

    public List<Beleg> GetBelegeForText(string text) {
        // Only trimmed and lower-cased; inner spaces are kept because free text is matched as
        // typed.
        text = text.Trim().ToLower();
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.KundenauftragsText.ToLower().Contains(text), u => u.BelegDatum);
    }

    public List<Beleg> GetBelegeForVorgangsNummer(string vorgangsNr) {
        var vorgangsNrLower = vorgangsNr.Trim().Replace(" ", "").ToLower();
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.VorgangsNummer.ToLower().Contains(vorgangsNrLower), u => u.BelegDatum);
    }

    public List<Beleg> GetBelegeForExtAuftragsNummer(string extAuftragsNr) {
        var extAuftragsNrLower = extAuftragsNr.Trim().Replace(" ", "").ToLower();
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.ExterneAuftragsNummer.ToLower().Contains(extAuftragsNrLower), u => u.BelegDatum);
    }

    public List<Beleg> GetBelegeForDateiNameNeu(string dateiName) {
        // File names keep their inner spaces; only the ends are trimmed.
        var dateiNameLower = dateiName.Trim().ToLower();
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.DateiNameNeu.ToLower().Contains(dateiNameLower), u => u.BelegDatum);
    }

    public List<Beleg> GetBelegeAbStartDatum(DateTime valueDateTime) {
        // No truncation here, so the time of day in valueDateTime takes part in the comparison.
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.BelegDatum >= valueDateTime, u => u.BelegDatum);
    }

    public List<Beleg> GetBelegeAbStartDatumBisEndeDatum(DateTime startDateTime, DateTime endeDateTime) {
        // Both bounds are inclusive; an endeDateTime at midnight excludes later entries on that
        // day.
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.BelegDatum >= startDateTime && u.BelegDatum <= endeDateTime, u => u.BelegDatum);
    }

    public List<Beleg> GetRechnungAbStartDatum(DateTime valueDateTime) {
        // The start is cut to midnight so every Beleg on the start day counts, whatever its time.
        valueDateTime = valueDateTime.Date;
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.BelegDatum >= valueDateTime && (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift) || u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
    }

    public List<Beleg> GetRechnungAbStartDatumBisEndeDatum(DateTime startDateTime, DateTime endeDateTime) {
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.BelegDatum >= startDateTime && u.BelegDatum <= endeDateTime
            && (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift) || u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
    }

    public List<Beleg> GetRechnungAbLieferStartDatumBisLieferEndeDatum(DateTime startDateTime, DateTime endeDateTime) {
        // Filters on LieferDatum but still orders by BelegDatum.
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.LieferDatum >= startDateTime && u.LieferDatum <= endeDateTime
            && (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift) || u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
    }

    public List<Beleg> GetRechnungWithoutLieferant() {
        // Selects invoices and credit notes that have a LieferantUsStId but no
        // LieferantAdressKuerzel.
        return _accessBeleg!.GetItemsWhereOrderBy(u => string.IsNullOrEmpty(u.LieferantAdressKuerzel) && !string.IsNullOrEmpty(u.LieferantUsStId)
            && (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift) || u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)), u => u.BelegDatum);
    }

    public List<Beleg> GetPreisreferenzForProjektNummer(string projectNr, string adrKuerzel) {
        var projectNrLower = projectNr.Trim().Replace(" ", "").ToLower();
        // The supplier code is lower-cased but not trimmed, and matched as a substring, so "ab"
        // also matches "XAB".
        var list =  _accessBeleg!.GetItemsWhereOrderBy(u =>
                           u.ProjektNummer.ToLower().Contains(projectNrLower) &&
                           u.LieferantAdressKuerzel.ToLower().Contains(adrKuerzel.ToLower()) &&
                           u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Preisreferenz_Projekt)
                        , u => u.BelegDatum
                    );

        // One extra position query runs per result.
        foreach (var beleg in list) {
            this.LoadPositionen(beleg);
        }
        return list;
    }

    public List<Beleg> GetPreisreferenzForLieferant(string adrKuerzel) {
        var list =  _accessBeleg!.GetItemsWhereOrderBy(
                        u =>
                            u.LieferantAdressKuerzel.ToLower().Contains(adrKuerzel.ToLower()) &&
                            u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Preisreferenz_Lieferant), u => u.BelegDatum
                    );

        foreach (var beleg in list) {
            this.LoadPositionen(beleg);
        }
        return list;
    }

    public List<Beleg> GetRechnungenForProjektNummer(string projektNr) {
        var projectNrLower = projektNr.Trim().Replace(" ", "").ToLower();
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.ProjektNummer.ToLower().Contains(projectNrLower) && u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung), u => u.BelegDatum);
    }

    public List<Beleg> GetRechnungenForLieferant(string adrKuerzel) {
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.LieferantAdressKuerzel.ToLower().Contains(adrKuerzel.ToLower()) && u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung), u => u.BelegDatum);
    }

    public List<Beleg> GetRechnungenForLieferantProjekt(string adrKuerzel, string projektNr) {
        var projectNrLower = projektNr.Trim().Replace(" ", "").ToLower();
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.ProjektNummer.ToLower().Contains(projectNrLower)
            && u.LieferantAdressKuerzel.ToLower().Contains(adrKuerzel.ToLower())
            && u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung), u => u.BelegDatum);
    }

    /// <summary>
    /// Matches the normalised number exactly against VorgangsNummer or BelegNummer for both
    /// delivery-document types; with several hits the earliest by BelegDatum is returned, null with
    /// none.
    /// </summary>
    public Beleg? GetLieferscheinForLieferant(string adrKuerzel, string lieferscheinNummer) {
        lieferscheinNummer = lieferscheinNummer.Trim().Replace(" ", "").ToLower();
            return _accessBeleg!.GetItemsWhereOrderBy(u => (u.VorgangsNummer.ToLower().Equals(lieferscheinNummer) || u.BelegNummer.ToLower().Equals(lieferscheinNummer))
                && u.LieferantAdressKuerzel.ToLower().Contains(adrKuerzel.ToLower())
                && (u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF) || u.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferavis_LS)), u => u.BelegDatum).FirstOrDefault(_ => true);
    }

    public Beleg? GetRechnung(string rechnungsNummer) {
        var rechungsNrLower = rechnungsNummer.Trim().Replace(" ", "").ToLower();
        // Any BelegArt qualifies; with several equal numbers the earliest by BelegDatum wins.
        return _accessBeleg!.GetItemsWhereOrderBy(u => u.BelegNummer.ToLower().Equals(rechungsNrLower), u => u.BelegDatum).ToList().FirstOrDefault(_ => true);
    }

    public List<Beleg> GetAllBelege() {
        return _accessBeleg!.GetWhere(b => true);
    }

    public bool IsBelegWithFileHashInDb(byte[] fileHash) {
        // True when at least one stored Beleg carries the given FileHash.
        return _accessBeleg!.GetWhere(u => u.FileHash.Equals(fileHash)).ToList().Any();
    }

    public Beleg? GetRechnungFromLieferant(string adrKuerzel, string rechnungsNr) {
        // All comparisons are exact and case-sensitive, and with no ordering the first hit is in
        // storage order.
        var list = _accessBeleg!.GetWhere(b =>
                            b.LieferantAdressKuerzel == adrKuerzel
                            && b.BelegNummer == rechnungsNr
                            && (b.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift)
                                || b.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)));

        return list.FirstOrDefault();
    }

    /// <summary>
    /// belegArt is compared as the stored string, so callers pass the string form of the type.
    /// </summary>
    public Beleg? GetBelegFromLieferant(string adrKuerzel, string belegArt, string vorgangsNr) {
        var list = _accessBeleg!.GetWhere(b =>
                                    b.LieferantAdressKuerzel == adrKuerzel
                                    && b.VorgangsNummer == vorgangsNr
                                    && b.BelegArt == belegArt);

        return list.FirstOrDefault();
    }

    /// <summary>
    /// With saveAll false only the Beleg row is written; positions and file are left untouched.
    /// </summary>
    public void SaveBelegToDB(Beleg beleg, bool saveAll = false) {
        try {
            _dataStorage.BeginTransaction();
            // A missing hash is computed from the attached Datei, or set to an empty array without
            // one, so a Beleg is never saved with a null FileHash; an existing hash is kept.
            if (beleg.FileHash == null) {
                if (beleg.Datei is not null) {
                    beleg.SetFileHash();
                } else {
                    beleg.FileHash = [];
                }
            }
            _accessBeleg!.Save(beleg);
            // Positions and file are written in the same transaction as the Beleg, so all of them
            // commit together.
            if (saveAll) {
                if (beleg.Positionen is not null) {
                    foreach (var pos in beleg.Positionen) {
                        this._accessBelegPosition.Save(pos);
                    }
                }

                if (beleg.Datei is not null) {
                    this._accessDatei.Save(beleg.Datei);
                }
            }
            _dataStorage.CommitTransaction();
        } catch (Exception ex) {
            // Logs first, then rolls back every write of this call and rethrows the original
            // exception to the caller.
            Serilog.Log.Error(ex, "Fehler beim Speichern der Beleg-Daten, Daten werden verworfen.");
            _dataStorage.RollbackTransaction();
            throw;
        }
    }

    public void LoadPositionen(Beleg beleg) {
        // Replaces whatever Positionen the Beleg held before, ordered by PositionsNummerLieferant.
        var daten = this._accessBelegPosition.GetItemsWhereOrderBy(p => p.BelegId == beleg.ID, bp => bp.PositionsNummerLieferant);
        beleg.Positionen = daten;
    }

    public void LoadDatei(Beleg beleg) {
        var datei = this._accessDatei.GetItemsWhereOrderBy(d => d.BelegId == beleg.ID, d => d.BelegId).FirstOrDefault();
        // When no file is stored, an already attached Datei on the object stays as it is.
        if (datei is null) {
            return;
        }

        beleg.Datei = datei;
    }

    public void RemoveDatei(Beleg beleg) {
        var datei = this._accessDatei.GetItemsWhereOrderBy(d => d.BelegId == beleg.ID, d => d.BelegId).FirstOrDefault();
        if (datei is null) {
            return;
        }

        // The file row is kept and only unlinked by setting BelegId to Guid.Empty, so later
        // lookups for this Beleg no longer find it.
        datei.BelegId = Guid.Empty;
        this._accessDatei.Save(datei);
        beleg.Datei = null;
    }

    /// <summary>
    /// With several files for one BelegId, only the first returned is used.
    /// </summary>
    public Datei? GetDateiForBelegId(Guid belegId) {
        return _accessDatei.GetItemsWhereOrderBy(d => d.BelegId == belegId, d => d.BelegId).FirstOrDefault();
    }

    public void DeleteBeleg(Beleg beleg) {
        try {
            _dataStorage.BeginTransaction();
            _accessBeleg!.Delete(beleg);
            // Positions are looked up and deleted after the Beleg row; the shared transaction
            // rolls back a partial delete.
            foreach (var pos in _accessBelegPosition.GetItemsWhereOrderBy(p => p.BelegId == beleg.ID, bp => bp.PositionsNummerLieferant)) {
                _accessBelegPosition.Delete(pos);
            }

            // Only the first linked file is deleted; a Beleg without a file is deleted without
            // error.
            var datei = this._accessDatei.GetItemsWhereOrderBy(d => d.BelegId == beleg.ID, d => d.BelegId).FirstOrDefault();
            if (datei is not null) {
                _accessDatei.Delete(datei);
            }
            _dataStorage.CommitTransaction();
        } catch (Exception ex) {
            // Logs, rolls back so the Beleg, positions and file all stay stored, and rethrows.
            Serilog.Log.Error(ex, "Fehler beim Löschen der Beleg-Daten, Daten werden nicht gelöscht.");
            _dataStorage.RollbackTransaction();
            throw;
        }
    }
}
