using SqlSugar;

namespace SolmeRo.Common.Data.Types.Setting;

/// <summary>
/// Repräsentiert einzelne App-Einstellungen, die in der Datenbank gespeichert werden.
/// Enthält Schlüssel, Wert und optionale Standardwerte und Metadaten.
/// </summary>
public class Settings : Base
{
    /// <summary>
    /// Standardkonstruktor.
    /// </summary>
    public Settings()
    {
    }

    /// <summary>
    /// Konstruktor zum Erstellen einer Setting-Instanz mit allen Parametern.
    /// </summary>
    /// <param name="key">Schlüsselname der Einstellung.</param>
    /// <param name="value">Wert der Einstellung.</param>
    /// <param name="order">Reihenfolge der Anzeige im UI.</param>
    /// <param name="shortText">Kurze Beschreibung der Einstellung.</param>
    /// <param name="longText">Ausführliche Beschreibung der Einstellung.</param>
    /// <param name="type">Anzeigetyp (z. B. text, number, options, bool).</param>
    /// <param name="group">Gruppierung im UI.</param>
    /// <param name="groupTabOrder">Reihenfolge beim Anzeigen in der GUI.</param>
    /// <param name="options">Optionen bei einer Auswahl-Liste.</param>
    public Settings(string key, string value, int order, string shortText, string longText,
        string type = "text", string group = "Standard", int groupTabOrder = 0, string options = "")
    {
        // Only metadata is set here. ID and Created come from the Base constructor, so every
        // default setting instance gets a fresh ID when it is first read.
        Key = key;
        Value = value;
        Order = order;
        ShortText = shortText;
        LongText = longText;
        // Type tells the settings UI how to edit Value. For "options", Options holds the choices
        // separated by semicolons.
        Type = type;
        Options = options;
        // Group decides which tab shows the setting. GroupTabOrder sets the order of the tabs, and
        // Order sets the order within a tab.
        Group = group;
        GroupTabOrder = groupTabOrder;
    }

    /// <summary>
    /// Schlüsselname der Einstellung. Dient als Identifikator.
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Wert der Einstellung, kann als String oder kodierter Wert gespeichert werden.
    /// </summary>
    [SugarColumn(IsNullable = true, Length = 8192)]
    public string Value { get; set; }

    /// <summary>
    /// Anzeigereihenfolge der Einstellung im UI.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public int Order { get; set; }

    /// <summary>
    /// Kurzbeschreibung der Einstellung, wird in der GUI angezeigt.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string ShortText { get; set; }

    /// <summary>
    /// Ausführliche Beschreibung der Einstellung.
    /// </summary>
    [SugarColumn(IsNullable = true, Length = 8192)]
    public string LongText { get; set; }

    /// <summary>
    /// Anzeigetyp der Einstellung (z. B. text, number, options, bool).
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Type { get; set; }

    /// <summary>
    /// Optionen als einzelner String, falls der Typ „options“ (Auswahl) ist, z. B. ein gemeinsamer String mit ; getrennt.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Options { get; set; }

    /// <summary>
    /// Gruppierung der Einstellungen im UI. Ordnet Einstellungen in unterschiedliche Tabs.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Group { get; set; }

    /// <summary>
    /// Reihenfolge der Gruppe im UI (z. B. in der Tabansicht).
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public int GroupTabOrder { get; set; }

}
