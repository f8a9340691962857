/*
 * Brings the stored KWP settings in line with KwpDefinitions. Each default entry is first passed
 * to the settings service, and then a stored KwpEingangsrechnungKTR value of "true" or "false" is
 * replaced by an option string.
 */
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitorBL.Data.KWP.Settings;

public class KwpSettingHandler : ISettingHandler
{
    readonly ISettingsService _settingsService;
    public KwpSettingHandler(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public void EnsureSettings()
    {
        foreach (var setting in KwpDefinitions.Defaults)
        {
            _settingsService.EnsureSettingIsAvailable(setting);
        }

        // migrate KwpEingangsrechnungKTR
        var kst = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungKTR, "");

        // ToLower makes the test case-insensitive, so "False" becomes KTR_Option1 and "TRUE"
        // becomes KTR_Option2; any other value is left as it is.
        if (kst.ToLower().Equals("false"))
        {
            _settingsService.SetValue(KwpKeys.KwpEingangsrechnungKTR, KwpKeys.KTR_Option1, "Standard");
        }

        if (kst.ToLower().Equals("true"))
        {
            _settingsService.SetValue(KwpKeys.KwpEingangsrechnungKTR, KwpKeys.KTR_Option2, "Standard");
        }
    }
}
