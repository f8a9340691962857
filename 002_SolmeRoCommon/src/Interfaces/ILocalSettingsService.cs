/*
 * Declares per-device settings stored as string key-value pairs with boolean helpers, a dark mode
 * flag and a change event.
 */
using Windows.Storage;

namespace SolmeRo.Common.Interfaces;

public interface ILocalSettingsService
{
    event EventHandler<SettingsChangedArgs> SettingChanged;

    bool DarkMode { get; set; }

    string GetValue(string key, string defaultValue = "");

    void SetValue(string key, string value);

    bool GetBoolValue(string key);

    void SetBoolValue(string key, bool value);
}
