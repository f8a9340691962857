using System;
using System.Collections.Generic;
using System.IO;
using SolmeRo.CommonBL.Helper;
using Newtonsoft.Json;
using Serilog;

namespace EinkaufsMonitorBL.Mandanten;

/// <summary>
/// Root object of mandanten.json; the list is get-only, so Json.NET fills the existing instance.
/// </summary>
public class MandantenInfos
{
    public List<MandantenInfo> Mandanten { get; } = new();
}

public class MandantenInfo
{
    public string MandantenId { get; set; } = null!;
    public string MandantenName { get; set; } = null!;
    public string DatenVerzeichnis { get; set; } = null!;

    public string EmDbName { get; set; } = null!;

    public string KwpDbName { get; set; } = null!;
    public string KwpDbUser { get; set; } = null!;
    public string KwpDbPassword { get; set; } = null!;
    public string KwpSqlServer { get; set; } = null!;

    public KwpDetailInfo KwpDetailInfos { get; set; } = null!;

    public LieferantenInfo LieferantenInfo { get; set; } = null!;
}

public class KwpDetailInfo
{
    public KwpDetailInfoItem KwpAdressen { get; set; } = null!;
    public KwpDetailInfoItem KwpProjekt { get; set; } = null!;
    public KwpDetailInfoItem KwpRegie { get; set; } = null!;
    public KwpDetailInfoItem KwpBestellung { get; set; } = null!;
    public KwpDetailInfoItem KwpEingangsRechnungsBuch { get; set; } = null!;
    public KwpDetailInfoItem KwpBaustellenlager { get; set; } = null!;
    public KwpDetailInfoItem KwpBenutzer { get; set; } = null!;
    public KwpDetailInfoItem KwpArchiv { get; set; } = null!;
}

public class KwpDetailInfoItem
{
    public string KwpDbName { get; set; } = null!;
    public string KwpTabellenName { get; set; } = null!;
    public string KwpDbUser { get; set; } = null!;
    public string KwpDbPassword { get; set; } = null!;
    public string KwpSqlServer { get; set; } = null!;
}

/// <summary>
/// 2025-05-05:  Filter für die Lieferanten, die in der EINKAUF.EXE angezeigt werden.
/// </summary>
public class LieferantenInfo
{
    public string FilterADR_KST { get; set; } = null!;
    public string FilterADR_Benutzerfeld1 { get; set; } = null!;
}

/// <summary>
/// Process-wide static state for the company configuration; all members share the fields below.
/// </summary>
public static class MandantenInfoService
{
    private static string? _mandantenPath;
    private static MandantenInfos? _mandantenInfos;
    private static string? _kwpDriveLetter;
    private static MandantenInfo? _currentMandant;

    /// <summary>
    /// Initializes all mandant-related information by checking the path and loading data.
    /// </summary>
    /// <param name="kwpDriveLetter">The drive letter of the KWP share.</param>
    /// <returns>True if initialization was successful, otherwise false.</returns>
    public static bool InitMandantenInfos(string? kwpDriveLetter)
    {
        SetKwpDriveLetter(kwpDriveLetter);
        // Only clears the old list; if loading fails later, _mandantenInfos keeps the emptied
        // previous instance rather than becoming null.
        _mandantenInfos?.Mandanten.Clear();

        // Check if mandant path and configuration file exist.
        if (!CheckMandantenPath())
        {
            // A missing Mandanten directory is accepted; a directory without configuration file is not.
            return string.IsNullOrEmpty(_mandantenPath);
        }

        // Path exists, now load the configuration.
        return GetMandantenInfos();
    }

    public static void SetKwpDriveLetter(string? kwpDriveLetter)
    {
        _kwpDriveLetter = kwpDriveLetter;
    }

    /// <summary>
    /// Checks for the existence of the Mandanten directory and its JSON configuration file.
    /// </summary>
    /// <returns>True if the configuration file is found, otherwise false.</returns>
    public static bool CheckMandantenPath()
    {
        // Empty path signals "no Mandanten directory", non-empty but false signals "directory
        // without mandanten.json".
        _mandantenPath = string.Empty; // Reset path
        var mandantenDir = Path.Combine(GetDataDir(), "Mandanten");

        if (!Directory.Exists(mandantenDir))
        {
            return false;
        }

        _mandantenPath = Path.Combine(mandantenDir, "mandanten.json");
        if (!File.Exists(_mandantenPath))
        {
            Log.Error("Mandanten-Verzeichnis vorhanden, aber keine mandanten.json!");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets the base data directory, e.g., X:\EinkaufsMonitor.
    /// </summary>
    /// <returns>The full path to the base data directory.</returns>
    public static string GetDataDir()
    {
        var driveLetter = _kwpDriveLetter;
        if (string.IsNullOrEmpty(driveLetter))
        {
            // With no drive letter, the data directory becomes C:\EinkaufsMonitor.
            driveLetter = "C:\\"; // Fallback for local development
        }

        return Path.Combine(driveLetter, "EinkaufsMonitor");
    }

    /// <summary>
    /// Requires CheckMandantenPath to have set _mandantenPath first. DeserializeObject returns null
    /// for an empty or "null" file, which still counts as success here.
    /// </summary>
    public static bool GetMandantenInfos()
    {
        try
        {
            var fileContents = File.ReadAllText(_mandantenPath!);
            _mandantenInfos = JsonConvert.DeserializeObject<MandantenInfos>(fileContents);
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Einlesen der mandanten.Json Datei");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Explicit DatenVerzeichnis wins; otherwise the folder is &lt;data
    /// dir&gt;\&lt;MandantenId&gt;, e.g. X:\EinkaufsMonitor\01. Empty means no company selected.
    /// </summary>
    public static string GetMainDirectoryPath()
    {
        if (_currentMandant == null)
        {
            return string.Empty;
        }

        if (!string.IsNullOrWhiteSpace(_currentMandant.DatenVerzeichnis))
        {
            return _currentMandant.DatenVerzeichnis;
        }

        return Path.Combine(GetDataDir(), _currentMandant.MandantenId);
    }

    /// <summary>
    /// Like GetMainDirectoryPath but also creates the folder; an unreachable folder is logged and
    /// yields an empty string instead of an exception.
    /// </summary>
    public static string GetMainDirectory()
    {
        // 1. Get the desired path without side effects
        var mainDir = GetMainDirectoryPath();

        if (string.IsNullOrEmpty(mainDir))
        {
            return string.Empty;
        }

        // 2. Now try to create the directory
        try
        {
            FileEx.EnsureDirectoryExists(mainDir);
        }
        catch (Exception e)
        {
            Log.Error(e, "Das Datenverzeichnis {Verzeichnis} für den Mandanten {MandantenId} ist nicht erreichbar.",
                mainDir, _currentMandant!.MandantenId);
            return string.Empty;
        }

        return mainDir;
    }

    public static string GetEmDatabaseName()
    {
        if (_currentMandant == null)
        {
            // Without a selected company the default database name is used.
            return "EinkaufsMonitor";
        }

        return _currentMandant.EmDbName;
    }

    public static MandantenInfos? AllMandantenInfos => _mandantenInfos;

    public static MandantenInfo? CurrentMandant
    {
        get => _currentMandant;
        set => _currentMandant = value;
    }

    public static string? MandantenPath => _mandantenPath;
}
