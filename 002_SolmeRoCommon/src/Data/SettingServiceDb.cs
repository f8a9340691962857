/*
 * Stores settings through a generic data access layer and keeps a per-key cache that value and
 * group lookups read from. The constructor registers every entry of
 * SettingsDefaultValues.Defaults, and other components add their own through
 * EnsureSettingIsAvailable. Each registered key is remembered so RemoveUnusedSettings can delete
 * stored rows that no default covers. Writes go to storage first, then update the cache, then
 * raise SettingChanged unless the caller asked for no event.
 */
using SolmeRo.Common.Data.Types.Setting;
using SolmeRo.Common.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolmeRo.Common.Data
{
    /// <summary>
    /// Diese Klasse stellt Zugriff auf die Programm Einstellungen per Fluent API zur Verfügung.
    /// </summary>
    public class SettingServiceDb : ISettingsService
    {
        private readonly IGenericAccess<Settings> _access;
        private readonly IDataStorage _storage;
        public event EventHandler<SettingsChangedArgs>? SettingChanged;
        /// <summary>
        /// Keys passed to EnsureSettingIsAvailable on this instance; it only grows and can hold a
        /// key twice.
        /// </summary>
        private readonly List<string> _validSettings = [];
        /// <summary>
        /// One entry per key. GetValue and the group methods read only this, so a stored row stays
        /// invisible until it is ensured or set through this instance.
        /// </summary>
        private readonly List<Settings> _settingsCache = [];

        public SettingServiceDb(IDataStorage storage)
        {
            _storage = storage;
            _access = _storage.GetGenericAccess<Settings>();
            //Ausführen, wenn durch Start der ClassInstanz angefordert
            foreach (var defaultSetting in SettingsDefaultValues.Defaults)
            {
                EnsureSettingIsAvailable(defaultSetting);
            }
        }

        public List<Settings> GetAllSettings()
        {
            // Reads straight from storage, not the cache, sorted by Order.
            return _access.GetItemsWhereOrderBy(s => true,s=>s.Order);
        }
        
        public string[] GetSettingGroups()
        {
            // Entries with GroupTabOrder 0 are skipped, so a single member with a non-zero tab
            // order is enough to list its group.
            return _settingsCache.Where(s=>s.GroupTabOrder!=0).OrderBy(s => s.GroupTabOrder).Select(s=>s.Group).Distinct().ToArray();
        }
        
        public List<Settings> GetSettingsForGroup(string group)
        {
            return _settingsCache.Where(s=>s.Group.Equals(group)).OrderBy(s => s.Order).ToList();
        }
        
        /// <summary>
        /// Stelle sicher, dass Einstellung im System vorhanden ist und erstellen sie ggf.
        /// </summary>
        /// <param name="defaultSetting">Einstellung mit Default-Werten initialisiert</param>
        public void EnsureSettingIsAvailable(Settings defaultSetting)
        {
            try
            {
                Settings? setting = null;
                var list = _access.GetWhere(s => s.Key == defaultSetting.Key);
                if (list.Count <= 0)
                {
                    // A new key saves the default object itself, while the cache gets a separate
                    // new Settings filled by CopyProperties.
                    _access.Save(defaultSetting);
                    setting = new Settings();
                    setting.CopyProperties(defaultSetting);
                }
                else
                {
                    // An existing row keeps its stored Value; only the descriptive fields are
                    // refreshed from the default and saved.
                    setting = list[0];
                    //Aktualiere ggf. veränderliche Setting-Eigenschaften
                    setting.ShortText = defaultSetting.ShortText;
                    setting.LongText = defaultSetting.LongText;
                    setting.Order = defaultSetting.Order;
                    setting.Type = defaultSetting.Type;
                    setting.Group = defaultSetting.Group;
                    setting.GroupTabOrder = defaultSetting.GroupTabOrder;
                    setting.Options = defaultSetting.Options;
                    _access.Save(setting);
                }
                //neue Instanz in den Cache legen
                var cachedSetting = _settingsCache.FirstOrDefault(s => s.Key == setting.Key);
                // A key that is already cached keeps its cached entry unchanged, without the
                // refreshed fields, and the event reports that cached entry.
                if (cachedSetting == null)
                {
                    _settingsCache.Add(setting);
                    cachedSetting = setting;
                }
                
                SettingChanged?.Invoke(this, new SettingsChangedArgs{Setting=cachedSetting});
                // Reached only without an exception, so a key whose setup failed is not marked
                // valid and is exposed to RemoveUnusedSettings.
                _validSettings.Add(defaultSetting.Key);
            }
            catch (Exception e)
            {
                Log.Error(e,"Fehler beim setzen der Einstellungen!");
            }
        }

       
        /// <summary>
        /// Überflüssige Einstellungen entfernen
        /// </summary>
        public void RemoveUnusedSettings()
        {
            // Call only after every component has registered its defaults: any stored row whose
            // key was not ensured here is deleted unless its group is "Hidden". The cache is left
            // as is.
            var allSettings = _access.GetWhere(s=>true);
            foreach (var setting in allSettings)
            {
                if (!_validSettings.Contains(setting.Key)&&!setting.Group.Equals("Hidden"))
                {
                    _access.Delete(setting);
                }
            }
        }
        
        public string GetValue(string key, string defaultValue)
        {
            // Only the cache is consulted; a key missing there returns defaultValue without asking
            // storage.
            var setting =  _settingsCache.FirstOrDefault(s => s.Key == key);
            
            if (setting == null) return defaultValue;
            return setting.Value;
        }
        
        private void SetValue(string key, string value, string group="Standard")
        {
            try
            {
                
                var setting = SetValueNoEvent(key, value, group);
                //Änderungsbenachrichtigung
                if (setting != null) SettingChanged?.Invoke(this, new SettingsChangedArgs{Setting=setting});
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler bei Änderungsbenachrichtigung der Einstellung " + key + ", Wert:" + value);
            }
        }
        
        /// <summary>
        /// The group is applied only when the key is new; an existing row keeps its group. Storage
        /// is saved before the cache is touched, so a failed save leaves the cache unchanged.
        /// </summary>
        private Settings? SetValueNoEvent(string key, string value, string group="Standard")
        {
            //Existieren die Daten schon?
            try
            {
                var list = _access.GetWhere(s => s.Key.Equals(key));
                Settings? setting = null;
                if (list.Count <= 0)   //Nein => neuen Datensatz anlegen
                {
                    setting = new()
                    {
                        Key = key,
                        Value = value,
                        Group = group,
                    };
                    _access.Save(setting);
                }
                else //Ja => Datensatz aktualiseren
                {
                    list[0].Value = value;
                    _access.Save(list[0]);
                    setting = list[0];
                }

                // An uncached key is cached as the stored object; otherwise only the cached Value
                // changes, and the cached object is what callers receive.
                var cachedSetting = _settingsCache.FirstOrDefault(s => s.Key == setting.Key);  
                if (cachedSetting == null)
                {
                    _settingsCache.Add(setting);
                    cachedSetting = setting;
                }
                else
                {
                    cachedSetting.Value = value;
                }
                return cachedSetting;
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Speichern der Einstellung " + key + ", Wert:" + value);
            }

            return null;
        }
        
        public void SetValueWithoutEvent(string key, string value)
        {
            // A new key gets the group "Standard", and no SettingChanged is raised.
            SetValueNoEvent(key, value);
        }
        
        public bool GetBoolValue(string key)
        {
            return GetValue(key, "false").ToLower().Trim().Equals("true");
        }
        
        public void SetBoolValue(string key, bool value)
        {
            SetValue(key, value ? "true" : "false");
        }

        /// <summary>
        /// Explicit interface member, so callers using ISettingsService can pass a group while the
        /// class's own SetValue stays private.
        /// </summary>
        void ISettingsService.SetValue(string key, string value, string group)
        {
            SetValue(key,value,group);
        }

        public string LogLevel
        {
            get => GetValue(SettingDefinitions.LogLevel, "");
            set => SetValue(SettingDefinitions.LogLevel, value);
        }
        
        public bool FirstStartAfterInstall
        {
            get
            {
                try
                {
                    // An empty value from a missing key makes Convert.ToBoolean throw, which is
                    // reported as false; "True" from the setter parses fine.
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
}
