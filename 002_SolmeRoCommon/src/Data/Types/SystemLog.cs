using SqlSugar;

namespace SolmeRo.Common.Data.Types;

/// <summary>
/// Repräsentiert einen Eintrag in der Systemprotokoll-Tabelle.
/// Enthält Informationen zu Ereignissen und Fehlern, die innerhalb der Anwendung auftreten.
/// </summary>
public class SystemLog : Base
{

    /// <summary>
    /// Instanz-ID der Programminstanz, die den Log-Eintrag verursacht hat.
    /// </summary>
    public Guid InstanzId { get; set; }

    /// <summary>
    /// Beschreibung der Art des Ereignisses (zum Beispiel Systemstart, Validierungsfehler etc.).
    /// </summary>
    public string EventType { get; set; }

    /// <summary>
    /// Schweregrad des Ereignisses (Debug, Information, Warnung, Fehler etc.).
    /// </summary>
    public string EventLevel { get; set; }

    /// <summary>
    /// Primäre Nachricht bzw. Zusammenfassung des Ereignisses.
    /// </summary>
    [SugarColumn(IsNullable = true, Length = 8192)]
    public string Message { get; set; }

    /// <summary>
    /// Detaillierte Beschreibung, z. B. Exception-Details oder Stack Traces.
    /// </summary>
    [SugarColumn(IsNullable = true, Length = 8192)]
    public string Details { get; set; }

    /// <summary>
    /// Windows-Benutzer, der das Ereignis ausgelöst hat (optional).
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string WindowsUser { get; set; }

    /// <summary>
    /// Anwendungsbenutzer, der das Ereignis ausgelöst hat (optional).
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string AppUser { get; set; }

    /// <summary>
    /// Gibt an, ob der Log-Eintrag bestätigt (acknowledged) wurde.
    /// </summary>
    public bool Acknowledged { get; set; }
}
