using EinkaufsMonitor.BL.Data.Types.UGL;

namespace EinkaufsMonitor.BL.Interfaces;

/// <summary>
/// Stores and queries UGL records and their positions.
/// </summary>
public interface IUglDbService
{
    /// <summary>
    /// Keyed by file name plus wholesaler short code, so the same name from another wholesaler
    /// counts as new.
    /// </summary>
    bool CheckFileWasHandledAlready(string fileName, string ghKurz);
    
    /// <summary>
    /// Holt alle in der DB nicht verarbeiteten UGL Daten
    /// </summary>
    /// <returns></returns>
    List<UglDaten> GetNotProcessedUglData();

    /// <summary>
    /// Holt die Positionen des angegebenen UGL.
    /// </summary>
    /// <param name="uglData"></param>
    /// <returns></returns>
    List<Position> GetPositionenList(UglDaten uglData);
    /// <summary>
    /// Holt die Positionen-Zuschläge des angegebenen UGL.
    /// </summary>
    /// <param name="uglData"></param>
    /// <returns></returns>
    List<PositionZuschlag> GetPositionenZuschlagList(UglDaten uglData);

    /// <summary>
    /// Holt eine Liste von UGL Daten, die an einem bestimmten Datum hinzugefügt wurden.
    /// Den übergebenen DateTime auf 00:00:00 setzen und bis 00:00:00 des nächsten Tages suchen.
    /// </summary>
    /// <param name="date">Das gewünschte Datum.</param>
    /// <returns></returns>
    List<UglDaten> GetUglDatenForDate(DateTime date);

    /// <summary>
    /// Holt eine Liste von UGL Daten, die zur gewünschten Projekt-Nummer gehören
    /// </summary>
    /// <param name="projectNr">Die gewünschte Projekt-Nummer</param>
    /// <returns></returns>
    List<UglDaten> GetUglDatenListForProjektNummer(string projectNr);
    /// <summary>
    /// Holt alle UGL Daten, die irgendwo ein Vorkommen des Textes haben.
    /// </summary>
    /// <param name="text">Zu suchender Text</param>
    /// <returns></returns>
    List<UglDaten> GetUglDatenListForText(string text);

    /// <summary>
    /// Holt eine Liste von UGL Daten, die zu gewünschtem Vorgangs-Nummer gehören
    /// </summary>
    /// <param name="vorgangsNr">Die gewünschten Vorgangs-Nummer</param>
    /// <returns></returns>
    List<UglDaten> GetUglDatenListForVorgangsNummer(string vorgangsNr);

    /// <summary>
    /// Fills the given record in place.
    /// </summary>
    void FillUglDaten(UglDaten uglDaten);
    /// <summary>
    /// Writes the UGL record to the database.
    /// </summary>
    void SaveUglToDB(UglDaten uglDaten);
}
