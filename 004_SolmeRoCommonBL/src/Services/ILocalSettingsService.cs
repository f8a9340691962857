/*
 * Contract for key-based local settings. It offers string and bool getters and setters, the
 * GetScambledValue and SetScambledValue pair, deletion, a settable data directory and a
 * SettingChanged event.
 */
using System;

namespace SolmeRo.CommonBL.Services
{
    public interface ILocalSettingsService
    {
        event EventHandler<SettingsChangedArgs> SettingChanged;
        bool GetBoolValue(string key);
        string GetScambledValue(string key, string defaultValue = "");
        string GetValue(string key, string defaultValue = "");
        void SetBoolValue(string key, bool value);
        void SetDataDirectory(string directory);
        void SetScambledValue(string key, string value);
        void SetValue(string key, string value);
        void DeleteValue(string key);
    }
}
