using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;

namespace SolmeRo.Common.Setting
{
    /// <summary>
    /// Enthält die Standardwerte für alle Einstellungen.
    /// </summary>
    public static class SettingsDefaultValues
    {
        /// <summary>
        /// Map mit Default-Einstellungen.
        /// </summary>
        public static readonly List<Settings> Defaults = new List<Settings>
        {
            new Settings (SettingDefinitions.LogLevel,                  "Debug", 20000, "Log-Datei Level", "Legt fest, ab welchem Log_Level Einträge in die Log-Datei geschrieben werden.", "options", "System", 1000, "Debug;Information;Warning;Error;Fatal" ),
            new Settings (SettingDefinitions.SupportMail,               "support@vendor.example", 20010, "Support E-Mail", "Hier kann die Support E-Mail z.B. des Vertriebspartners eingetragen werden.", "text", "System"),
            new Settings (SettingDefinitions.SupportMail2,              "", 20011, "Support E-Mail 2", "Hier kann eine zweite Support E-Mail eingetragen werden, an die die Log-Dateien geschickt werden können.", "text", "System"),
            new Settings (SettingDefinitions.VertriebMail,              "vertrieb@vendor.example", 20012, "Vertrieb E-Mail", "Hier kann die Vertriebs E-Mail z.B. für Lizenzanfragen eingetragen werden.", "text", "System"),
            new Settings (SettingDefinitions.FirstStartAfterInstall,    "true", 20020, "Erster Start", "Erster Programmstart nach der Installation.", "bool", "Hidden"),
        };
    }
}
