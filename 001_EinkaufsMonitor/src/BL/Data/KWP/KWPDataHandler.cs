/*
 * Finds connection details for a KWP SQL Server database and opens a KWPDataStorage with them,
 * keeping the storage in Db. Details come from two sources. Connect reads four values from the
 * settings service. ConnectToKWP_DB(mandant) instead goes through GetKWPServerInfo: it resolves a
 * directory (a settings override or an INI file under the 32-bit program files folder), loads
 * bnSettings.xml from it, finds the matching mandant element and splits its Projekt path. Failures
 * along either path are logged and reported as false or null rather than thrown. GetGenericAccess
 * and Disconnect act on Db, so a connect call has to run first.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Connection;
using EinkaufsMonitor.BL.Data.KWP.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SolmeRo.Common.Data;
using SolmeRo.Common.Extensions;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.Misc;
using Serilog;

namespace EinkaufsMonitor.BL.Data.KWP;

/// <summary>
/// With this class Winsoft2local (KWP) database will be handled
/// </summary>
public class KWPDataHandler
{
    /// <summary>
    /// Supplies the four connection values and the optional bnSettings.xml directory override.
    /// </summary>
    private readonly ISettingsService _settingsService;

    public KWPDataHandler(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Replaced by every ConnectToKWP_DB call, and assigned before Db.Connect runs, so after a
    /// failed connect it holds an unconnected storage.
    /// </summary>
    public KWPDataStorage? Db { get; private set; }

    /// <summary>
    /// True only when server, database, user and password settings are all non-empty; the built
    /// info is discarded.
    /// </summary>
    public bool CheckDbConnectionSettings()
    {
        return GetDBConnectionInfosFromSettings(out _);
    }

    /// <summary>
    /// Uses only the stored settings, never the XML file.
    /// </summary>
    public bool Connect()
    {
        if (!GetDBConnectionInfosFromSettings(out var kwpServerInfo)) return false;

        return ConnectToKWP_DB(kwpServerInfo);
    }

    /// <summary>
    /// Resolves the server info from the installed settings XML for the given mandant id.
    /// </summary>
    public bool ConnectToKWP_DB(string mandant)
    {
        var kwpServerInfo = GetKWPServerInfo(mandant);

        if (kwpServerInfo == null)
        {
            Log.Error("Could not get KWP-DB infos, no DB connection!");
            return false;
        }

        return ConnectToKWP_DB(kwpServerInfo);
    }

    /// <summary>
    /// Any exception from the storage's Connect, including its DbException, is logged and turned
    /// into false.
    /// </summary>
    public bool ConnectToKWP_DB(KWPServerInfo? kwpServerInfo)
    {
        try
        {
            Db = new KWPDataStorage
            {
                KWPServerInfo = kwpServerInfo
            };
            Db.Connect();
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error connecting to KWP-DB");
            return false;
        }
    }

    /// <summary>
    /// Closes the storage's scope but leaves the Db object in place.
    /// </summary>
    public void Disconnect()
    {
        if (Db == null) return;
        Db.Disconnect();
    }

    /// <summary>
    /// On a false return kwpServerInfo stays null. The stored password goes through
    /// PasswordHelper.Decode, whereas the XML path uses its password field as read.
    /// </summary>
    public bool GetDBConnectionInfosFromSettings(out KWPServerInfo? kwpServerInfo)
    {
        kwpServerInfo = null;

        var dbServer = _settingsService.GetValue(KwpKeys.KwpDbServer, "");
        var dbDatabase = _settingsService.GetValue(KwpKeys.KwpDbDatabase, "");
        var dbUserName = _settingsService.GetValue(KwpKeys.KwpDbUser, "");
        var dbUserPwd = _settingsService.GetValue(KwpKeys.KwpDbPassword, "");

        if (string.IsNullOrEmpty(dbServer) || string.IsNullOrEmpty(dbDatabase) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbUserPwd)) return false;

        kwpServerInfo = new KWPServerInfo
        {
            Server = dbServer,
            DBName = dbDatabase,
            User = dbUserName,
            Password = PasswordHelper.Decode(dbUserPwd)
        };
        return true;
    }

    /// <summary>
    /// Delegates to the storage; an empty tableName leaves the access's own table mapping
    /// unchanged.
    /// </summary>
    public IKwpAccess<T> GetGenericAccess<T>(string tableName = "") where T : class, new()
    {
        return Db.GetGenericAccess<T>(tableName);
    }

    /// <summary>
    /// Resolution order: a non-blank settings override wins; otherwise the INI files are checked
    /// and the second one takes precedence when both exist, because it is tested last.
    /// </summary>
    public string GetKWPLocalDirectoryFromInstalledIniFiles()
    {
        try
        {
            // Check in the settings first
            var kpwLocalDir = _settingsService.GetValue(KwpKeys.BnSettingsXmlDirectory, "");
            if (!string.IsNullOrWhiteSpace(kpwLocalDir))
            {
                Log.Information($"Directory of the bnSettings.xml was taken from the settings; {kpwLocalDir} ");
                return kpwLocalDir;
            }

            // ini file is searched in the x86 program files directory
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

            // Lexware classic
            var bnwinlocalIni2008 = Path.Combine(programFiles, @"bnwinlocal\bnwinlocal.ini");

            // Since around 2012 the winsoft2local installs this path:
            var winsoft2localIni = Path.Combine(programFiles, @"winsoft2local\bnwinlocal.ini");

            var has2008 = File.Exists(bnwinlocalIni2008);
            var hasWinsoft = File.Exists(winsoft2localIni);

            // Stays empty when neither INI file exists, which leads to the "not found" return
            // below.
            var iniPath = string.Empty;
            if (has2008)
            {
                iniPath = bnwinlocalIni2008;
                Log.Information($"{bnwinlocalIni2008} gefunden (KWP).");
            }

            // Runs after the first check, so it overwrites iniPath when both files are present.
            if (hasWinsoft)
            {
                iniPath = winsoft2localIni;
                Log.Information($"{winsoft2localIni} gefunden (Winsoft2).");
            }

            if (!string.IsNullOrEmpty(iniPath))
            {
                var ini = new IniFile(iniPath, ";");
                // Reads AppPath from the StartUp section, defaulting to empty.
                var path = ini.GetValue("StartUp", "AppPath", "");

                // Only the second install layout keeps the XML one level deeper, e.g. AppPath
                // "C:\App" becomes "C:\App\Angebot".
                if (hasWinsoft) path = Path.Combine(path, "Angebot");

                Log.Information("Path to bnSettings.xml is " + path);
                return path;
            }
        }
        catch (Exception e)
        {
            // Any exception yields an empty string, the same result as finding nothing, so callers
            // can't tell the two apart.
            Log.Error(e, $"Fehler:GetAppPathFromInstalledIniFiles {e.Message}");
            return string.Empty;
        }

        Log.Information("No KWP or Winsoft program directory found!");
        return string.Empty;
    }

    /// <summary>
    /// Returns null if the directory, the XML file or the mandant entry can't be resolved.
    /// </summary>
    public KWPServerInfo? GetKWPServerInfo(string? mandant)
    {
        var dir = GetKWPLocalDirectoryFromInstalledIniFiles();
        if (string.IsNullOrEmpty(dir))
        {
            Log.Error("Could not KWP Server infos, maybe KWP/Winsoft not installed!");
            return null;
        }

        var doc = GetKWPSettingsXmlFile(dir);
        if (doc == null) return null;

        return GetDatabaseAccessInfoForMandant(mandant, doc);
    }

    /// <summary>
    /// Returns the id attribute of every mandant element, or null when the directory or file is
    /// unavailable.
    /// </summary>
    public List<string>? GetMandanten()
    {
        var dir = GetKWPLocalDirectoryFromInstalledIniFiles();
        if (string.IsNullOrEmpty(dir))
            return null;

        var doc = GetKWPSettingsXmlFile(dir);
        if (doc == null) return null;
        return GetMandantenListFromXML(doc);
    }

    private KWPServerInfo? GetDatabaseAccessInfoForMandant(string? mandant, XDocument doc)
    {
        // Matches the id attribute by exact, case-sensitive string equality and takes the first
        // match.
        var mandantSec = doc.Descendants("mandant")
            .Where(m => m.Attribute("id")?.Value == mandant)
            .ToList().FirstOrDefault();

        // A null mandant is rejected here even if an element without an id attribute matched
        // above.
        if (mandant == null || mandantSec == null) return null;

        // Winsoft2Local here the access would be different
        var result = mandantSec
            .Descendants("section")
            .FirstOrDefault(s => s.Attribute("name")?.Value == "Projekt")?
            .Attribute("pfad")?.Value;

        if (result == null) return null;

        // The "pfad" value is split on '|'; fields 1, 2, 4 and 5 are server, database, user and
        // password, e.g. "x|srv|db|x|usr|pw". Fewer than six fields yields null.
        var dbArr = result.Split('|');
        if (dbArr.Length < 6) return null;
        return new KWPServerInfo
        {
            Server = dbArr[1],
            DBName = dbArr[2],
            User = dbArr[4],
            Password = dbArr[5]
        };
    }

    private List<string> GetMandantenListFromXML(XDocument? doc)
    {
        var list = new List<string>();

        // A mandant element without an id attribute adds a null entry to the list.
        var doc2 = doc.Descendants("mandant").ToList();

        foreach (var med in doc2)
            list.Add(med.Attribute("id")?.Value);

        return list;
    }


    private XDocument? GetKWPSettingsXmlFile(string dir)
    {
        try
        {
            // The file name is fixed; a missing file or malformed XML is logged and gives null.
            string settingsFile = "bnSettings.xml";
            var doc = XDocument.Load(Path.Combine(dir, settingsFile));
            return doc;
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler:GetKWPSettingsXmlFile {e.Message}");
            return null;
        }
    }
}
