using EinkaufsMonitor.BL.Data.Types.HT;
using Datei = EinkaufsMonitor.BL.Data.Types.HT.Datei;

namespace EinkaufsMonitor.BL.Interfaces;

/// <summary>
/// Database access for imported Belege, with their positions and files.
/// </summary>
public interface IBelegDbService
{
    /// <summary>
    /// Testet ob Datei mit gegebenem Filename eines bestimmten Lieferanten schon mal importiert wurde (anhand der Datenbank).
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="adressKuerzel"></param>
    /// <returns></returns>
    bool CheckFileWasImportedAlready(string fileName, string adressKuerzel);

    /// <summary>
    /// Alle Belege für das angegebene Datum holen.
    /// Den übergebenen DateTime auf 00:00:00 setzen und bis 00:00:00 des nächsten Tages suchen.
    /// </summary>
    /// <param name="date">Das gewünschte Datum.</param>
    /// <returns></returns>
    List<Beleg> GetBelegeForDate(DateTime date);

    /// <summary>
    /// Holt eine Liste von Belegen, die zur gewünschten Beleg-Nummer gehören
    /// </summary>
    /// <param name="projectNr">Die gewünschte Beleg-Nummer</param>
    /// <returns></returns>
    List<Beleg> GetBelegeForBelegNummer(string projectNr);
    /// <summary>
    /// Holt eine Liste von Belegen, die zu gewünschten Projekt-Nummer gehören
    /// </summary>
    /// <param name="projectNr">Die gewünschte Projekt-Nummer</param>
    /// <returns></returns>
    List<Beleg> GetBelegeForProjektNummer(string projectNr);
    /// <summary>
    /// Holt eine Liste von Belegen, die zu gewünschten Bestell-Nummer gehören
    /// </summary>
    /// <param name="projectNr">Die gewünschte Bestell-Nummer</param>
    /// <returns></returns>
    List<Beleg> GetBelegeForBestellNummer(string projectNr);

    /// <summary>
    /// Holt alle Belege, die irgendwo ein Vorkommen im UGL haben.
    /// </summary>
    /// <param name="text">Zu suchender Text</param>
    /// <returns></returns>
    List<Beleg> GetBelegeForText(string text);

    /// <summary>
    /// Holt eine Liste von Belegen, die zu gewünschtem Vorgangs-Nummer gehören
    /// </summary>
    /// <param name="vorgangsNr">Die gewünschten Vorgangs-Nummer</param>
    /// <returns></returns>
    List<Beleg> GetBelegeForVorgangsNummer(string vorgangsNr);

    /// <summary>
    /// Holt eine Liste von Belegen, für die eine bestimmte Ext. Auftragnummer gegeben ist.
    /// </summary>
    /// <param name="extAuftragsNr"></param>
    /// <returns>Liste von Belegen</returns>
    List<Beleg> GetBelegeForExtAuftragsNummer(string extAuftragsNr);

    /// <summary>
    /// Holt eine Liste von Belegen, die einen bestimmten neuen DateiNamen haben.
    /// </summary>
    /// <param name="dateiName"></param>
    /// <returns></returns>
    List<Beleg> GetBelegeForDateiNameNeu(string dateiName);
    
    /// <summary>
    /// Holt eine Liste von Belegen, die ab einem gegebenen Datum angelegt wurden.
    /// </summary>
    /// <param name="valueDateTime"></param>
    List<Beleg> GetBelegeAbStartDatum(DateTime valueDateTime);

    /// <summary>
    /// Like GetBelegeAbStartDatum, but also bounded by an end date.
    /// </summary>
    List<Beleg> GetBelegeAbStartDatumBisEndeDatum(DateTime startDateTime, DateTime endeDateTime);

    /// <summary>
    /// Holt eine Liste von Belegen, die ab einem gegebenen Datum angelegt wurden.
    /// </summary>
    /// <param name="valueDateTime"></param>
    List<Beleg> GetRechnungAbStartDatum(DateTime valueDateTime);

    /// <summary>
    /// Same range query, limited to invoices.
    /// </summary>
    List<Beleg> GetRechnungAbStartDatumBisEndeDatum(DateTime startDateTime, DateTime endeDateTime);
    /// <summary>
    /// Filters on the delivery date, not on the creation date.
    /// </summary>
    List<Beleg> GetRechnungAbLieferStartDatumBisLieferEndeDatum(DateTime startDateTime, DateTime endeDateTime);

    /// <summary>
    /// Holt die Rechnungen, die keine Lieferant-Zuordnung haben.
    /// </summary>
    /// <returns></returns>
    List<Beleg> GetRechnungWithoutLieferant();

    /// <summary>
    /// Holt die Preisreferenzen des angegebenen Projektes.
    /// Wenn der Lieferant (adrKuerzel) angegeben ist, wird nur für diesen gesucht.
    /// </summary>
    /// <param name="projectNr"></param>
    /// <param name="adrKuerzel"></param>
    /// <returns></returns>
    List<Beleg> GetPreisreferenzForProjektNummer(string projectNr, string adrKuerzel);

    /// <summary>
    /// Holt alle Preisreferenzen des angegebenen Lieferanten.
    /// </summary>
    /// <param name="adrKuerzel"></param>
    /// <returns></returns>
    List<Beleg> GetPreisreferenzForLieferant(string adrKuerzel);

    /// <summary>
    /// Holt alle Rechnungen eines bestimmten Projektes
    /// </summary>
    /// <param name="projektNr"></param>
    /// <returns></returns>
    List<Beleg> GetRechnungenForProjektNummer(string projektNr);

    /// <summary>
    /// Holt alle Rechnungen eines bestimmtenLieferanten
    /// </summary>
    /// <param name="adrKuerzel"></param>
    /// <returns></returns>
    List<Beleg> GetRechnungenForLieferant(string adrKuerzel);

    /// <summary>
    /// Holt alle Rechnungen eines bestimmten Lieferanten für ein bestimmtes Projek
    /// </summary>
    /// <param name="adrKuerzel"></param>
    /// <param name="projektNr"></param>
    /// <returns></returns>
    List<Beleg> GetRechnungenForLieferantProjekt(string adrKuerzel, string projektNr);

    /// <summary>
    /// Holt ein bestimmten Lieferschein eines bestimmten Lieferanten.
    /// </summary>
    /// <param name="adrKuerzel">kuerzel des Lieferanten</param>
    /// <param name="lieferscheinNummer">Lieferschein-Nummer</param>
    /// <returns>Beleg vom Typ Lieferschein_LF oder null wenn Lieferschein nicht gefunden.</returns>
    Beleg? GetLieferscheinForLieferant(string adrKuerzel, string lieferscheinNummer);

    /// <summary>
    /// Holt die gesuchte Rechnung.
    /// </summary>
    /// <param name="rechnungsNummer"></param>
    /// <returns>Gefundene Rechnung oder null falls nicht gefunden</returns>
    Beleg? GetRechnung(string rechnungsNummer);

    /// <summary>
    /// Holt alle in der Datenbank gespeicherten Belege.
    /// </summary>
    /// <returns></returns>
    List<Beleg> GetAllBelege();

    /// <summary>
    /// Duplicate check by file content, independent of the file name.
    /// </summary>
    bool IsBelegWithFileHashInDb(byte[] fileHash);

    /// <summary>
    /// Speichert den angegebenen Beleg + die dazugehörigen Positionen in der DB.
    /// Ist ein einzelner Beleg ohne Positionen gegeben, muss der Parameter mit true gefüllt sein (z.B. bei setzen des Buchungsstatus).
    /// </summary>
    /// <param name="beleg">Zu speichernder Beleg</param>
    /// <param name="saveAll">Alle Werte speichern oder nur einzelne wichtige Felder? Default = alle</param>
    void SaveBelegToDB(Beleg beleg, bool saveAll = false);
    /// <summary>
    /// Positions are loaded on demand into the given Beleg.
    /// </summary>
    void LoadPositionen(Beleg beleg);
    /// <summary>
    /// The attached file is loaded on demand into the given Beleg.
    /// </summary>
    void LoadDatei(Beleg beleg);
    void RemoveDatei(Beleg beleg);
    Datei? GetDateiForBelegId(Guid BelegId);
    /// <summary>
    /// Removes the Beleg from the database.
    /// </summary>
    void DeleteBeleg(Beleg beleg);
    /// <summary>
    /// Holt von einem bestimmten Lieferanten - anhand der Belegart und Belegnummer - eine bestimmte Rechnung.<br />
    /// </summary>
    /// <param name="adrKuerzel">Lieferantenkürzel</param>
    /// <param name="rechnungsNr">Rechnungsnummer</param>
    Beleg? GetRechnungFromLieferant(string adrKuerzel, string rechnungsNr);

    /// <summary>
    /// Holt von einem bestimmten Lieferanten - anhand der Belegart und Belegnummer - eine bestimmte(n) Beleg/Preisreferenz.<br />
    /// Wird benötigt Um bei der UGL-Verarbeitung feststellen zu können, ob bereits Preisreferenzen oder Archivbelege vorhanden sind die UGL Informationen enthalten.
    /// </summary>
    /// <param name="adrKuerzel">Lieferantenkürzel</param>
    /// <param name="belegArt">Belegart</param>
    /// <param name="vorgangsNr">Vorgangsnummer</param>
    Beleg? GetBelegFromLieferant(string? adrKuerzel, string belegArt, string vorgangsNr);
}
