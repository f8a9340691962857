/*
 * Keeps all settings in one in-memory list backed by a Settings.json file under the machine-wide
 * common application data folder. The constructor loads the file, then registers every entry of
 * SettingsDefaultValues.Defaults, saving the whole file after each one. Later changes edit the
 * list and rewrite the whole file, and the public SetValue also raises SettingChanged.
 * RemoveUnusedSettings drops entries whose keys were never registered, apart from the Hidden
 * group. A load error other than a missing file or folder blocks every save, so the unreadable
 * file is not overwritten.
 */
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.Common.Setting;
using SolmeRo.CommonBL.Services;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolmeRo.Common.Data
{
    /// <summary>
    /// Diese Klasse stellt Zugriff auf die Programm-Einstellungen per Fluent API zur Verfügung.
    /// </summary>
    public class SettingServiceJson : ISettingsService
    {
        /// <summary>
        /// Never null after construction; GetAllSettings hands out this same list, so changes made
        /// by callers act directly on the service state.
        /// </summary>
        private List<Settings> _settings;
        /// <summary>
        /// Set only when the file existed but could not be read or parsed; every save is then
        /// skipped.
        /// </summary>
        private bool _loadFailed = false;

        public event EventHandler<SettingsChangedArgs>? SettingChanged;
        /// <summary>
        /// Keys registered through EnsureSettingIsAvailable; RemoveSetting takes keys out again.
        /// </summary>
        private readonly List<string> _validSettings = [];

        public SettingServiceJson()
        {
            LoadSettingsFile();
            //Ausführen, wenn durch Start der ClassInstanz angefordert
            foreach (var defaultSetting in SettingsDefaultValues.Defaults)
            {
                EnsureSettingIsAvailable(defaultSetting);
            }
        }

        /// <summary>
        /// Static, so the file can be checked without a service instance. It returns false for a
        /// missing, unparsable or empty file, and settings is never null afterwards.
        /// </summary>
        public static bool GetSettingsFromJson(out List<Settings> settings)
        {
            settings = new List<Settings>();
            var pfad = GetSettingFilePath();
            if (!File.Exists(pfad))
            {
                return false;
            }
            //Lade Setting-Datei falls vorhanden
            try
            {
                var text = File.ReadAllText(GetSettingFilePath()!);
                settings = JsonConvert.DeserializeObject<List<Settings>>(text);
            }
            catch (Exception e)
            {
                settings = new List<Settings>();
            }
            settings ??= new List<Settings>();
            return settings.Any();
        }

        public List<Settings> GetAllSettings()
        {
            return _settings;
        }
        
        public List<Settings> GetSettingsForGroup(string group)
        {
            // Unlike GetSettingGroups, this includes entries whose GroupTabOrder is 0.
            return _settings.FindAll(x => x.Group == group).OrderBy(s => s.Order).ToList();
        }
        
        /// <summary>
        /// Stelle sicher, dass Einstellung im System vorhanden ist und erstellen sie ggf.
        /// </summary>
        /// <param name="defaultSetting">Einstellung mit Default-Werten initialisiert</param>
        public void EnsureSettingIsAvailable(Settings defaultSetting)
        {
            try
            {
                Settings setting = null;
                setting = _settings.FirstOrDefault(s => s.Key == defaultSetting.Key);
                if (setting == null)
                {
                    // A key not found in the file adds the default object itself to the list, so
                    // later value changes also show up in that default instance.
                    setting = defaultSetting;
                    _settings.Add(setting);
                }
                else
                {
                    //Aktualiere ggf. veränderliche Setting-Eigenschaften
                    setting.ShortText = defaultSetting.ShortText;
                    setting.LongText = defaultSetting.LongText;
                    setting.Order = defaultSetting.Order;
                    setting.Type = defaultSetting.Type;
                    setting.Group = defaultSetting.Group;
                    setting.GroupTabOrder = defaultSetting.GroupTabOrder;
                    setting.Options = defaultSetting.Options;
                }
                // The whole file is written once per call, so the constructor writes it once per
                // default entry.
                SaveSettingsFile();
                SettingChanged?.Invoke(this, new SettingsChangedArgs{Setting=setting});
                // Skipped when anything above throws, which leaves the key unregistered for
                // RemoveUnusedSettings.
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
            // Iterates over a copy because entries are removed from _settings inside the loop,
            // which would break enumeration of the live list.
            var allSettings = new List<Settings>(_settings);
            foreach (var setting in allSettings)
            {
                // Call only after all components have registered their defaults, or their stored
                // values are dropped from the file.
                if (!_validSettings.Contains(setting.Key)&&setting.Group != "Hidden")
                {
                    _settings.Remove(setting);
                }
            }

            SaveSettingsFile();

        }
        
        public string GetValue(string key, string defaultValue = "")
        {
            var setting = _settings.FirstOrDefault(s => s.Key == key);
            if (setting == null) return defaultValue;
            return setting.Value;
        }
        
        /// <summary>
        /// Reads the value from the file instead of the list in memory, and updates the list with it.
        /// </summary>
        public string GetValueUncached(string key, string defaultValue = "")
        {
            // Reads and parses the whole file on every call. A key missing from the file returns
            // defaultValue even when the list has it, and leaves the list untouched.
            GetSettingsFromJson(out var fileSettings);
            var fileSetting = fileSettings.FirstOrDefault(s => s.Key == key);
            if (fileSetting == null) return defaultValue;
            var setting = _settings.FirstOrDefault(s => s.Key == key);
            if (setting != null) setting.Value = fileSetting.Value;
            return fileSetting.Value;
        }

        /// <summary>
        /// Takes the setting out of the list and out of the keys in use, as SettingServiceDb does with
        /// its cache; the file loses it with the next save.
        /// </summary>
        public void RemoveSetting(Settings setting)
        {
            var settingToRemove = _settings.FirstOrDefault(s => s.Key == setting.Key);
            if (settingToRemove != null)
            {
                _settings.Remove(settingToRemove);
                _validSettings.Remove(settingToRemove.Key);
            }
        }

        public void SetValue(string key, string value, string group="Standard")
        {
            var setting = _settings.FirstOrDefault(s => s.Key == key);
            // Unknown keys are ignored without error and the group argument is not used, so a key
            // must first come from EnsureSettingIsAvailable or a SetHidden method.
            if (setting == null) return;
            setting.Value = value;
            SaveSettingsFile();
            SettingChanged?.Invoke(this, new SettingsChangedArgs{Setting=setting});
        }
        
        public void SetValueWithoutEvent(string key, string value)
        {
            // Same as SetValue, but raises no SettingChanged.
            var setting = _settings.FirstOrDefault(s => s.Key == key);
            if (setting == null) return;
            setting.Value = value;
            SaveSettingsFile();
        }
        
        public bool GetBoolValue(string key)
        {
            return GetValue(key, "false").ToLower().Trim().Equals("true");
        }
        
        public void SetBoolValue(string key, bool value)
        {
            // Stores lowercase "true" or "false"; like SetValue, it does nothing for an unknown
            // key.
            SetValue(key, value ? "true" : "false");
        }
        
        public void SetHiddenBoolValue(string key, bool value)
        {
            // New entries go into the "Hidden" group, which RemoveUnusedSettings keeps even though
            // the key is never registered; no event is raised.
            var setting = _settings.FirstOrDefault(s => s.Key == key);
            if (setting == null)
            {
                setting = new()
                {
                    Key = key,
                    Group = "Hidden",
                    Type = "bool",
                    Value = "false",
                };
                _settings.Add(setting);
            }
            setting.Value = value?"true":"false";
            SaveSettingsFile();
        }
        
        public void SetHiddenValue(string key, string value)
        {
            // An existing key keeps its group and type, even when it is not hidden; only its value
            // changes.
            var setting = _settings.FirstOrDefault(s => s.Key == key);
            if (setting == null)
            {
                setting = new()
                {
                    Key = key,
                    Group = "Hidden",
                    Type = "text",
                    Value = value,
                };
                _settings.Add(setting);
            }
            setting.Value = value;
            SaveSettingsFile();
        }
        
        public string[] GetSettingGroups()
        {
            // A group appears as soon as one member has a non-zero GroupTabOrder, and groups are
            // sorted by that value.
            return _settings.Where(s=>s.GroupTabOrder!=0).OrderBy(s => s.GroupTabOrder).Select(s=>s.Group).Distinct().ToArray();
        }
        
        public string LogLevel
        {
            get => GetValue(SettingDefinitions.LogLevel);
            set => SetValue(SettingDefinitions.LogLevel, value);
        }
        
        public bool DarkMode
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(GetValue(SettingDefinitions.DarkTheme));
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            // Writes "True" or "False", which GetBoolValue also reads because it lowercases first.
            set => SetValue(SettingDefinitions.DarkTheme, value.ToString());
        }
        
        public bool FirstStartAfterInstall
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(GetValue(SettingDefinitions.FirstStartAfterInstall));
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            set => SetValue(SettingDefinitions.FirstStartAfterInstall, value.ToString());
        }
        
        private void LoadSettingsFile()
        {
            try
            {
                var text = File.ReadAllText(GetSettingFilePath());
                _settings = JsonConvert.DeserializeObject<List<Settings>>(text);
                // A file with no content or the literal null deserializes to null and becomes an
                // empty list.
                if (_settings == null)
                {
                    _settings = new List<Settings>();
                }
            }
            catch (Exception e)
            {
                _settings = new List<Settings>();
                // A missing file or folder is treated as a first start: it stays silent and saving
                // remains allowed.
                if (e is not FileNotFoundException && e is not DirectoryNotFoundException)
                {
                    Log.Error(e, "Fehler beim Laden der Settings");
                    _loadFailed = true;
                }
            }

        }

        private void SaveSettingsFile()
        {
            if (_loadFailed)
            {
                Log.Error("Settings wurden nicht gespeichert, da die Settings-Datei nicht geladen werden konnte");
                return;
            }

            try
            {
                // Written without indentation; a missing target folder makes the write throw, and
                // that is only logged.
                var text = JsonConvert.SerializeObject(_settings);
                File.WriteAllText(GetSettingFilePath(), text);
            }
            catch (Exception e)
            {
                Log.Error(e,"Fehler beim Speichern der Settings");
            }
        }
        
        private static string GetSettingFilePath()
        {
            // Used by both the instance and the static GetSettingsFromJson, so both always work on
            // the same file.
            var folderBase = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(folderBase, "SolmeRo", AppCommon.ApplicationName, "Settings.json");
        }
    }
}
