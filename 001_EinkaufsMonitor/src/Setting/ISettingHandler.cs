namespace EinkaufsMonitor.Setting;

/// <summary>
/// Handles the settings of the application
/// </summary>
interface ISettingHandler
{
    /// <summary>
    /// Checks if all settings are available in the database and creates them if not
    /// </summary>
    void EnsureSettings();
}
