/*
 * Declares application settings kept as Settings records organized in groups. Members read and
 * write values by key, enumerate settings and groups, ensure a setting exists, drop unused ones,
 * and raise SettingChanged on writes. A first-start flag is also exposed.
 */
using System;
using System.Collections.Generic;
using SolmeRo.Common.Data.Types.Setting;

namespace SolmeRo.Common.Interfaces;

public interface ISettingsService
{
    bool FirstStartAfterInstall { get; set; }

    event EventHandler<SettingsChangedArgs> SettingChanged;

    List<Settings> GetAllSettings();

    List<Settings> GetSettingsForGroup(string group);

    void EnsureSettingIsAvailable(Settings setting);

    void RemoveUnusedSettings();

    string GetValue(string key, string defaultValue = "");

    /// <summary>
    /// New values land in the group named Standard unless a group is given.
    /// </summary>
    void SetValue(string key, string value, string group = "Standard");

    /// <summary>
    /// Writes the value like SetValue but skips the SettingChanged notification.
    /// </summary>
    void SetValueWithoutEvent(string key, string value);

    bool GetBoolValue(string key);

    void SetBoolValue(string key, bool value);

    string[] GetSettingGroups();
}
