using System;
using System.Collections.Generic;
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitorBL.Services;

/// <summary>
/// Persistence for documents, their positions and attached files in the local database.
/// </summary>
public interface IBelegDbService
{
    /// <summary>
    /// A file counts as imported per file name and supplier short code, so equal names from
    /// different suppliers are kept apart.
    /// </summary>
    bool CheckFileWasImportedAlready(string fileName, string adressKuerzel);

    List<Beleg> GetBelegeForDate(DateTime date);

    /// <summary>
    /// Although the parameter is named projectNr, this lookup searches by document number.
    /// </summary>
    List<Beleg> GetBelegeForBelegNummer(string projectNr);

    List<Beleg> GetBelegeForProjektNummer(string projectNr);

    /// <summary>
    /// Although the parameter is named projectNr, this lookup searches by order number.
    /// </summary>
    List<Beleg> GetBelegeForBestellNummer(string projectNr);

    List<Beleg> GetBelegeForText(string text);

    List<Beleg> GetBelegeForVorgangsNummer(string vorgangsNr);

    List<Beleg> GetBelegeForExtAuftragsNummer(string extAuftragsNr);

    List<Beleg> GetBelegeForDateiNameNeu(string dateiName);

    /// <summary>
    /// Open-ended range starting at the given date.
    /// </summary>
    List<Beleg> GetBelegeAbStartDatum(DateTime valueDateTime);

    List<Beleg> GetBelegeAbStartDatumBisEndeDatum(DateTime startDateTime, DateTime endeDateTime);

    List<Beleg> GetRechnungAbStartDatum(DateTime valueDateTime);

    List<Beleg> GetRechnungAbStartDatumBisEndeDatum(DateTime startDateTime, DateTime endeDateTime);

    /// <summary>
    /// Filters invoices by delivery date rather than document date.
    /// </summary>
    List<Beleg> GetRechnungAbLieferStartDatumBisLieferEndeDatum(DateTime startDateTime, DateTime endeDateTime);

    /// <summary>
    /// Invoices not yet linked to a supplier; used when assigning them afterwards.
    /// </summary>
    List<Beleg> GetRechnungWithoutLieferant();

    List<Beleg> GetPreisreferenzForProjektNummer(string projectNr, string adrKuerzel);

    List<Beleg> GetPreisreferenzForLieferant(string adrKuerzel);

    List<Beleg> GetRechnungenForProjektNummer(string projektNr);

    List<Beleg> GetRechnungenForLieferant(string adrKuerzel);

    List<Beleg> GetRechnungenForLieferantProjekt(string adrKuerzel, string projektNr);

    /// <summary>
    /// Liefert den Lieferschein mit der angegebenen Nummer zum Lieferanten.
    /// </summary>
    Beleg? GetLieferscheinForLieferant(string adrKuerzel, string lieferscheinNummer);

    /// <summary>
    /// Looks up by invoice number alone, across all suppliers; returns null when none is found.
    /// </summary>
    Beleg? GetRechnung(string rechnungsNummer);

    List<Beleg> GetAllBelege();

    /// <summary>
    /// A hash lookup for detecting duplicate content regardless of file name.
    /// </summary>
    bool IsBelegWithFileHashInDb(byte[] fileHash);

    /// <summary>
    /// Passing saveAll as true saves more than the document row itself.
    /// </summary>
    void SaveBelegToDB(Beleg beleg, bool saveAll = false);

    void DeleteBelegPosition(BelegPosition position);

    void SaveBelegPosition(BelegPosition position);

    /// <summary>
    /// Positions and files are loaded separately, so call these methods before accessing that data.
    /// </summary>
    void LoadPositionen(Beleg beleg);

    void LoadDatei(Beleg beleg);

    /// <summary>
    /// Lädt alle dem Beleg zugeordneten Dateien.
    /// </summary>
    void LoadDateien(Beleg beleg);

    void RemoveDatei(Beleg beleg);

    /// <summary>
    /// Setzt die zur Kategorie gehörende Datei neu.
    /// </summary>
    void AddOrReplaceDateiByKategorie(Beleg beleg, byte[] dateiDaten, string dateiTyp, DateiKategorie kategorie);

    /// <summary>
    /// Entfernt die zur Kategorie gehörende Datei.
    /// </summary>
    void RemoveDateiByKategorie(Beleg beleg, DateiKategorie kategorie);

    /// <summary>
    /// Holt die Datei des Belegs.
    /// </summary>
    Datei? GetDateiForBelegId(Guid BelegId);

    /// <summary>
    /// Looks up many document ids in one call; the result maps each id to a value.
    /// </summary>
    Dictionary<Guid, string> GetDateiTypenForBelegIds(IEnumerable<Guid> belegIds);

    /// <summary>
    /// One document can hold several file categories, hence a set per id.
    /// </summary>
    Dictionary<Guid, HashSet<DateiKategorie>> GetDateiKategorienForBelegIds(IEnumerable<Guid> belegIds);

    /// <summary>
    /// Checks the file table, while the document-level hash check is a separate method.
    /// </summary>
    bool IsDateiWithFileHashInDb(byte[] fileHash);

    /// <summary>
    /// Führt zwei Belege zusammen und gibt die Anzahl übernommener Positionen zurück.
    /// </summary>
    int MergeBelege(Guid zielBelegId, Guid quellBelegId);

    /// <summary>
    /// Löscht einen Beleg aus der EM-Datenbank.
    /// </summary>
    void DeleteBeleg(Beleg beleg);

    /// <summary>
    /// Unlike GetRechnung, this lookup is limited to one supplier.
    /// </summary>
    Beleg? GetRechnungFromLieferant(string adrKuerzel, string rechnungsNr);

    /// <summary>
    /// The document kind is passed as a string here rather than as the BelegArt enum.
    /// </summary>
    Beleg? GetBelegFromLieferant(string adrKuerzel, string belegArt, string vorgangsNr);
}
