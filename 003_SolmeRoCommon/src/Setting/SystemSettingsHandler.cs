using SolmeRo.CommonBL.Services;

namespace SolmeRo.Common.Setting;

/// <summary>
/// Writes the system settings (SettingsDefaultValues) into the database through the settings
/// service, as every ISettingHandler does for its own group.
/// </summary>
public class SystemSettingsHandler : ISettingHandler
{
    private readonly ISettingsService _settingsService;

    public SystemSettingsHandler(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public void EnsureSettings()
    {
        foreach (var setting in SettingsDefaultValues.Defaults)
        {
            _settingsService.EnsureSettingIsAvailable(setting);
        }
    }
}
