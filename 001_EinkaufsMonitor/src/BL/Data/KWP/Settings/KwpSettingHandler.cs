/*
 * Makes sure every KWP default setting exists, then converts a legacy boolean value of the KTR
 * setting into one of its option values.
 */
using SolmeRo.Common.Interfaces;
using EinkaufsMonitor.Setting;

namespace EinkaufsMonitor.BL.Data.KWP.Settings;

public class KwpSettingHandler : ISettingHandler
{
    private readonly ISettingsService _settingsService;

    public KwpSettingHandler(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public void EnsureSettings()
    {
        // Add all KWP settings defaults
        foreach (var setting in KwpDefinitions.Defaults)
        {
            _settingsService.EnsureSettingIsAvailable(setting);
        }

        // Migrate old setting-values to new ones
        var value = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungKTR, "");
        // ToLower makes the match case-insensitive: "false" becomes KTR_Option1 and "true" becomes
        // KTR_Option2. An unset value yields the empty fallback and matches neither.
        if (value.ToLower().Equals("false"))
        {
            _settingsService.SetValue(KwpKeys.KwpEingangsrechnungKTR, KwpKeys.KTR_Option1, "Standard");
        }
        if (value.ToLower().Equals("true"))
        {
            _settingsService.SetValue(KwpKeys.KwpEingangsrechnungKTR, KwpKeys.KTR_Option2, "Standard");
        }
    }
}
