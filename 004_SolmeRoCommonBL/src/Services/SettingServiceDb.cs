/*
 * Keeps application settings in a database table through a generic access object, with an
 * in-memory list of Settings objects serving as a read cache. At startup, callers register each
 * known setting with EnsureSettingIsAvailable, which adds missing rows, refreshes their
 * descriptive fields and records the key as valid. RemoveUnusedSettings then deletes every row
 * that was never registered, except rows in group "Hidden". Reads check the cache first and fall
 * back to the database, while writes go to the database and then the cache, raising SettingChanged
 * for any group other than "Hidden". Group listings are served only from the cache.
 */
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.Types;
using Serilog;

namespace SolmeRo.CommonBL.Services;

public class SettingServiceDb : ISettingsService
{
    public event EventHandler<SettingsChangedArgs>? SettingChanged;
    
    private readonly IGenericAccess<Settings> _access;
    private readonly IDataStorage _storage;

    /// <summary>
    /// Keys registered through EnsureSettingIsAvailable; RemoveUnusedSettings keeps only these rows
    /// and Hidden ones, and a key registered twice appears here twice.
    /// </summary>
    private readonly List<string> _validSettings = new();
    /// <summary>
    /// Read cache holding the very objects that were saved or loaded, so editing a cached object
    /// changes what later reads return; it is never cleared, and only GetValueUncached pulls
    /// database changes made outside this instance.
    /// </summary>
    private readonly List<Settings> _settingsCache = new();

    public SettingServiceDb(IDataStorage storage)
    {
        _storage = storage;
        _access = _storage.GetGenericAccess<Settings>();
    }

    /// <summary>
    /// Writes the value without raising SettingChanged; if the row is new, it is created in group
    /// "Standard".
    /// </summary>
    public void SetValueWithoutEvent(string key, string value)
    {
        SetValueNoEvent(key, value, "Standard");
    }

    public bool GetBoolValue(string key)
    {
        var boolString = GetValue(key, "false");
        return boolString.ToLower().Trim().Equals("true");
    }

    public void SetBoolValue(string key, bool value)
    {
        SetValue(key, value ? "true" : "false", "Standard");
    }

    public List<Settings> GetAllSettings()
    {
        // Reads the database directly rather than the cache, ordered by Order.
        return _access.GetItemsWhereOrderBy(s => true, s => s.Order);
    }

    public string[] GetSettingGroups()
    {
        // Only cached settings with a nonzero GroupTabOrder count here; for example, GroupTabOrder
        // 2 for "Print" and 1 for "General" yields ["General", "Print"].
        return _settingsCache
            .Where(s => s.GroupTabOrder != 0)
            .OrderBy(s => s.GroupTabOrder)
            .Select(s => s.Group)
            .Distinct()
            .ToArray();
    }

    public void RemoveSetting(Settings setting)
    {
        // Removes the setting only from the cache and the valid-key list; the database row stays
        // until RemoveUnusedSettings deletes it.
        var settingToRemove = _settingsCache.FirstOrDefault(s => s.Key == setting.Key);
        if (settingToRemove != null)
        {
            _settingsCache.Remove(settingToRemove);
            _validSettings.Remove(settingToRemove.Key);
        }
    }

    public List<Settings> GetSettingsForGroup(string group)
    {
        return _settingsCache.Where(s => s.Group.Equals(group)).OrderBy(s => s.Order).ToList();
    }

    public void EnsureSettingIsAvailable(Settings defaultSetting)
    {
        try
        {
            Settings? existingDbSetting = null;
            var dbSettings = _access.GetWhere(s => s.Key == defaultSetting.Key);
            if (dbSettings.Count <= 0)
            {
                // The caller's object is what gets saved, while the cache receives a separate
                // Settings object filled by CopyProperties.
                _access.Save(defaultSetting);
                existingDbSetting = new Settings();
                existingDbSetting.CopyProperties(defaultSetting);
            }
            else
            {
                // The stored Value is kept; only the descriptive fields below are overwritten from
                // the default.
                existingDbSetting = dbSettings[0];
                // Parameter aktuallisieren
                existingDbSetting.ShortText = defaultSetting.ShortText;
                existingDbSetting.LongText = defaultSetting.LongText;
                existingDbSetting.Order = defaultSetting.Order;
                existingDbSetting.Type = defaultSetting.Type;
                existingDbSetting.Group = defaultSetting.Group;
                existingDbSetting.GroupTabOrder = defaultSetting.GroupTabOrder;
                existingDbSetting.Options = defaultSetting.Options;
                _access.Save(existingDbSetting);
            }

            // If the key is already cached, the cached object is kept and is not replaced by the
            // row just read.
            var settingsToCache = _settingsCache.FirstOrDefault(s => s.Key == existingDbSetting.Key);
            if (settingsToCache == null)
            {
                _settingsCache.Add(existingDbSetting);
                settingsToCache = existingDbSetting;
            }

            // Fires for every registration, Hidden ones included, unlike SetValue.
            SettingChanged?.Invoke(this, new SettingsChangedArgs() { Setting = settingsToCache });
            _validSettings.Add(defaultSetting.Key);
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim setzen der Einstellungen!");
        }
    }

    public void RemoveUnusedSettings()
    {
        var settingsInDb = _access.GetWhere(s => true);
        foreach (var setting in settingsInDb)
        {
            // All EnsureSettingIsAvailable calls must come first; if this runs earlier, it deletes
            // every row that isn't Hidden.
            if (!_validSettings.Contains(setting.Key) && !setting.Group.Equals("Hidden"))
            {
                _access.Delete(setting);
            }
        }
    }

    public string GetValue(string key, string defaultValue)
    {
        var settingInCache = _settingsCache.FirstOrDefault(s => s.Key == key);
        if (settingInCache != null)
        {
            return settingInCache.Value;
        }

        var dbSetting = _access.GetWhere(s => s.Key.Equals(key));
        if (dbSetting.Count > 0)
        {
            // A hit in the database is cached, so later reads skip the query; a miss is not cached
            // and queries the database again on every call.
            _settingsCache.Add(dbSetting[0]);
            return dbSetting[0].Value;
        }

        return defaultValue;
    }

    /// <summary>
    /// Always queries the database and copies the value into any cached entry, so changes not made
    /// through this instance become visible.
    /// </summary>
    public string GetValueUncached(string key, string defaultValue)
    {
        var dbSetting = _access.GetWhere(s => s.Key.Equals(key));
        if (dbSetting.Count <= 0)
        {
            return defaultValue;
        }

        var setting = dbSetting[0];

        var cachedValue = _settingsCache.FirstOrDefault(s => s.Key == key);
        if (cachedValue == null)
        {
            _settingsCache.Add(setting);
        }
        else
        {
            cachedValue.Value = setting.Value;
        }

        return setting.Value;
    }

    void ISettingsService.SetValue(string key, string value, string group)
    {
        SetValue(key, value, group);
    }

    private void SetValue(string key, string value, string group = "Standard")
    {
        try
        {
            var setting = SetValueNoEvent(key, value, group);
            // Hidden settings are saved without raising the event; a null result means the save
            // failed and was already logged.
            if (setting != null && setting.Group != "Hidden")
            {
                SettingChanged?.Invoke(this, new SettingsChangedArgs() { Setting = setting });
            }
        }
        catch (Exception e)
        {
            Log.Error(e,
                $"Fehler bei Änderungsbenachrichtigung der Einstellung {key}, Wert:{value}");
        }
    }

    private Settings? SetValueNoEvent(string key, string value, string group = "Standard")
    {
        try
        {
            var dbSetting = _access.GetWhere(s => s.Key.Equals(key));
            Settings setting = null;
            // A new row takes the group that was passed in; an existing row keeps its own group,
            // whatever group is passed.
            if (dbSetting.Count <= 0)
            {
                setting = new Settings()
                {
                    Key = key,
                    Value = value,
                    Group = group
                };

                _access.Save(setting);
            }
            else
            {
                dbSetting[0].Value = value;
                _access.Save(dbSetting[0]);
                setting = dbSetting[0];
            }

            var cachedValue = _settingsCache.FirstOrDefault(s => s.Key == setting.Key);
            if (cachedValue == null)
            {
                _settingsCache.Add(setting);
                cachedValue = setting;
            }
            else
            {
                // When the cache holds a different object from the row just saved, only its Value
                // is brought in line.
                cachedValue.Value = value;
            }

            return cachedValue;
        }
        catch (Exception e)
        {
            Log.Error(e,
                $"Fehler beim Speichern der Einstellung {key}, Wert:{value}");
        }

        return null;
    }

    public bool FirstStartAfterInstall
    {
        get
        {
            try
            {
                // The value is stored through bool.ToString() as "True" or "False", and
                // Convert.ToBoolean reads those regardless of case; an unset key gives "", which
                // throws and maps to false.
                return Convert.ToBoolean(GetValue(SettingDefinitions.FirstStartAfterInstall, ""));
            }
            catch (Exception e)
            {
                return false;
            }
        }
        set => SetValue(SettingDefinitions.FirstStartAfterInstall, value.ToString());
    }
}
