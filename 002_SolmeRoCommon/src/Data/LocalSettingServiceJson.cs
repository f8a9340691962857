/*
 * Keeps key/value settings in an in-memory list. The list is loaded once from Settings.json in
 * AppCommon.AppDataDirectory when the service is constructed, and the whole file is rewritten on
 * every change. Reads return the value of the first entry with a matching key. Writes add the
 * entry if it is missing, save the file, then raise SettingChanged with the changed entry. A load
 * error other than a missing file or folder blocks all later saves, so an unreadable file is not
 * replaced by a near-empty list.
 */
using SolmeRo.Common.Data.Types.Setting;
using SolmeRo.Common.Interfaces;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolmeRo.Common.Data
{
    public class LocalSettingServiceJson : ILocalSettingsService
    {
        /// <summary>
        /// Never null after construction: a missing, empty or unparsable file leaves it as an empty
        /// list.
        /// </summary>
        private List<Settings> _settings;
        /// <summary>
        /// Set only when the file existed but could not be read or parsed; SaveSettingsFile then
        /// refuses to write.
        /// </summary>
        private bool _loadFailed = false;

        public event EventHandler<SettingsChangedArgs>? SettingChanged;

        public LocalSettingServiceJson()
        {
            LoadSettingsFile();
        }
        
        public string GetValue(string key, string defaultValue = "")
        {
            var setting = _settings.FirstOrDefault(s => s.Key == key);
            if (setting == null) return defaultValue;
            return setting.Value;
        }

        public void SetValue(string key, string value)
        {
            var setting = _settings.FirstOrDefault(s => s.Key == key);
            if (setting == null)
            {
                setting = new ()
                {
                    Key = key,
                };
                _settings.Add(setting);
            }
            // The event below fires even when the save was skipped or failed, so listeners see the
            // in-memory value, not necessarily what is on disk.
            setting.Value = value;
            SaveSettingsFile();
            SettingChanged?.Invoke(this, new SettingsChangedArgs{Setting=setting});
        }

        public bool GetBoolValue(string key)
        {
            // Only "true" counts, ignoring case and surrounding spaces: " True " gives true, while
            // "1", "yes" or a missing key give false.
            return GetValue(key, "false").ToLower().Trim().Equals("true");
        }

        public void SetBoolValue(string key, bool value)
        {
            SetValue(key, value ? "true" : "false");
        }

        public bool DarkMode
        {
            get
            {
                try
                {
                    // Convert.ToBoolean accepts "True" and "true" alike, so values from this
                    // setter and from SetBoolValue both read back; an empty value from a missing
                    // key throws and maps to false.
                    return Convert.ToBoolean(GetValue(SettingDefinitions.DarkTheme));
                }
                catch (Exception e)
                {
                    return false;
                }
            }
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
                if (_settings == null)
                {
                    _settings = [];
                }
            }
            catch (Exception e)
            {
                _settings = [];
                // A missing file or folder is the normal first start, so it stays silent and
                // saving remains allowed.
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
                var text = JsonConvert.SerializeObject(_settings, Formatting.Indented);
                // If the target folder does not exist, the write throws and is only logged; the
                // list in memory keeps the change.
                File.WriteAllText(GetSettingFilePath(), text);
            }
            catch (Exception e)
            {
                Log.Error(e,"Fehler beim Speichern der Settings");
            }
        }
        
        private string GetSettingFilePath()
        {
            return Path.Combine(AppCommon.AppDataDirectory, "Settings.json");
        }
    }
}
