/*
 * Stores key/value settings as a JSON list in Settings.json, in the directory given to
 * SetDataDirectory. That call must come before the first read or write, because the file path is
 * built from it. The first call to GetValue, SetValue or DeleteValue loads the list once and then
 * keeps it in memory, and each SetValue and DeleteValue rewrites the whole file. A missing file or
 * directory starts an empty list, but any other load error blocks every later save, so the file
 * that could not be read is left as it was. The scrambled and bool accessors wrap GetValue and
 * SetValue, using Base64 text and "true"/"false" text.
 */
using SolmeRo.CommonBL.Data.Types;
using Newtonsoft.Json;
using Serilog;

namespace SolmeRo.CommonBL.Services;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Event payload carrying the Settings entry that was just written.
/// </summary>
public class SettingsChangedArgs : EventArgs
{
    public Settings? Setting { get; set; }
}

public class LocalSettingServiceJson : ILocalSettingsService
{
    public event EventHandler<SettingsChangedArgs>? SettingChanged;
    
    /// <summary>
    /// In-memory copy of the file; it stays null until the first lazy load assigns it.
    /// </summary>
    private List<Settings> _settings;
    private string? _directory = null;
    
    /// <summary>
    /// Set after the first load attempt, whether it worked or not, so the file is read at most once
    /// per instance.
    /// </summary>
    private bool isFileLoaded = false;
    /// <summary>
    /// Set only for load errors other than a missing file or directory; from then on
    /// SaveSettingsFile writes nothing for the life of this instance.
    /// </summary>
    private bool _loadFailed = false;
    
    
    public string? GetValue(string key, string? defaultValue = "")
    {
        if (!isFileLoaded)
        {
            LoadSettingsFile();
            isFileLoaded = true;
        }
        
        var setting = _settings.FirstOrDefault(s => s.Key == key);
        if (setting == null)
        {
            return defaultValue;
        }
        
        return setting.Value;
    }

    public void SetValue(string key, string value)
    {
        if (!isFileLoaded)
        {
            LoadSettingsFile();
            isFileLoaded = true;
        }

        var setting = _settings.FirstOrDefault(s => s.Key == key);
        if (setting == null)
        {
            // New keys are appended to the end of the list, so the order in the file follows
            // insertion order.
            setting = new Settings() { Key = key };
            _settings.Add(setting);
        }

        setting.Value = value;
        // The file is rewritten before listeners are told; if saving is blocked or fails, the
        // event still fires with the in-memory value.
        SaveSettingsFile();

        SettingChanged?.Invoke(this, new SettingsChangedArgs() { Setting = setting });
    }

    /// <summary>
    /// Reverses SetScambledValue by turning Base64 text back into a UTF-8 string, so a stored
    /// "aGk=" returns "hi"; a value that isn't valid Base64 returns an empty string, not the
    /// default.
    /// </summary>
    public string GetScambledValue(string key, string? defaultValue = "")
    {
        var encodedValue = GetValue(key, defaultValue);
        Span<byte> encryptedBytes;

        try
        {
            encryptedBytes = Convert.FromBase64String(encodedValue);
            return System.Text.Encoding.UTF8.GetString(encryptedBytes);
        }
        catch (Exception e)
        {
            return string.Empty;
        }
    }

    public void SetScambledValue(string key, string value) {
        try
        {
            // For example "hi" becomes the UTF-8 bytes 68 69, which are stored as "aGk=".
            var encodedValue = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
            SetValue(key, encodedValue);
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Setzen des Scambled Values für Key {Key}", key);
        }
    }

    public bool GetBoolValue(string key)
    {
        var boolString = GetValue(key, "false");
        // Only "true" counts, in any letter case and with surrounding spaces allowed; "1" or "yes"
        // read as false.
        return boolString.ToLower().Trim().Equals("true");
    }

    public void SetBoolValue(string key, bool value)
    {
        SetValue(key, value ? "true" : "false");
    }

    public void DeleteValue(string key)
    {
        if (!isFileLoaded)
        {
            LoadSettingsFile();
            isFileLoaded = true;
        }

        var setting = _settings.FirstOrDefault(s => s.Key == key);
        if (setting == null)
        {
            return;
        }
        // Deleting a key that isn't there returns before saving, so the file is left untouched.
        _settings.Remove(setting);
        
        SaveSettingsFile();
    }

    public void SetDataDirectory(string directory)
    {
        _directory = directory;
    }
    
    private void LoadSettingsFile()
    {
        try
        {
            var jsonString = File.ReadAllText(GetSettingFilePath());
            _settings = JsonConvert.DeserializeObject<List<Settings>>(jsonString) ?? new List<Settings>();
        }
        catch (Exception e)
        {
            _settings = new List<Settings>();
            // A missing file or directory is treated as a fresh start: nothing is logged and saves
            // stay allowed, so the first SetValue creates the file if the directory exists.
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
            var jsonString = JsonConvert.SerializeObject(_settings, Formatting.Indented);
            File.WriteAllText(GetSettingFilePath(), jsonString);
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Speichern der Settings");
        }
    }

    private string GetSettingFilePath()
    {
        return Path.Combine(_directory, "Settings.json");
    }
}
