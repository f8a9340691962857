/*
 * Contract for the Settings rows. It covers values by key with defaults, a group-aware SetValue
 * that defaults to Standard, group listing, setting removal and a SettingChanged event.
 */
using System;
using System.Collections.Generic;
using Types = SolmeRo.CommonBL.Data.Types;

namespace SolmeRo.CommonBL.Services
{
    public interface ISettingsService
    {
        bool FirstStartAfterInstall { get; set; }

        event EventHandler<SettingsChangedArgs> SettingChanged;

        /// <summary>
        /// Takes a full Settings row, so callers supply the group, texts and other fields along
        /// with the key.
        /// </summary>
        void EnsureSettingIsAvailable(Types.Settings setting);
        
        List<Types.Settings> GetAllSettings();
        
        bool GetBoolValue(string key);

        string[] GetSettingGroups();

        List<Types.Settings> GetSettingsForGroup(string group);
        
        string GetValue(string key, string defaultValue = "");

        string GetValueUncached(string key, string defaultValue = "");

        void RemoveSetting(Types.Settings setting);
        
        void RemoveUnusedSettings();

        void SetBoolValue(string key, bool value);

        void SetValue(string key, string value, string group = "Standard");

        void SetValueWithoutEvent(string key, string value);
    }
}
