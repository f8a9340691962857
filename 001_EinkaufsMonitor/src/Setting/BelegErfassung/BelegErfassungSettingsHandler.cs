/*
 * Registers the three settings of the capture pages in the group "Erfassung" by handing each
 * default row to the settings service when EnsureSettings runs.
 */
using SolmeRo.CommonBL.Services;
using SettingsRow = SolmeRo.CommonBL.Data.Types.Settings;

namespace EinkaufsMonitor.Setting.BelegErfassung;

/// <summary>
/// Registers the settings of the capture pages with their defaults.
/// </summary>
public class BelegErfassungSettingsHandler : ISettingHandler
{
    private readonly ISettingsService _settingsService;

    /// <summary>
    /// Values are kept as strings whatever the type column says, so the tax rate default is the
    /// text "19" of type "numeric" and the flags are "true" and "false" of type "bool".
    /// </summary>
    private static readonly List<SettingsRow> Defaults = new()
    {
        new SettingsRow(BelegErfassungKeys.DefaultTaxPercent, "19", 100, "MwSt.-Satz (%)",
            "Mehrwertsteuersatz, mit dem aus dem Nettobetrag der Bruttobetrag berechnet wird.", "numeric", "Erfassung", 40),
        new SettingsRow(BelegErfassungKeys.MoveProcessedDoksToArchive, "true", 110, "Bearbeitete PDFs archivieren",
            "Eine vollständig erfasste PDF-Datei wird in den Archiv-Ordner verschoben.", "bool", "Erfassung"),
        new SettingsRow(BelegErfassungKeys.SelectAllPagesInitially, "false", 120, "Alle Seiten vorauswählen",
            "Beim Öffnen einer PDF-Datei sind alle Seiten ausgewählt.", "bool", "Erfassung"),
    };

    public BelegErfassungSettingsHandler(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Rows are passed in list order, one EnsureSettingIsAvailable call each.
    /// </summary>
    public void EnsureSettings()
    {
        foreach (var setting in Defaults)
            _settingsService.EnsureSettingIsAvailable(setting);
    }
}
