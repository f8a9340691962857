/*
 * Loads the INI settings file into the static Settings struct, which other code reads after
 * GetAppSettings has run. The path comes from an environment variable if one is set. Otherwise it
 * points to a per-application folder under the common application data directory, so
 * ApplicationName must be set first. A switch is on only when its value is exactly "1", and SQL
 * Server and network credentials are read only when their switch is on. After a successful read,
 * the file gets a blank first line if it lacks one; a failure in that step is only logged.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using IniParser;
using IniParser.Model;
using Serilog;

namespace SolmeRo.CommonBL.Helper
{
    public static class AppSettingsHelper
    {
        /// <summary>
        /// Plain value holder. Settings is a field rather than a property, so GetAppSettings can
        /// assign its members in place.
        /// </summary>
        public struct AppSettings
        {
            public bool UserManagementEnabled { get; set; } 
            public bool DataTransferEnabled { get; set; }
            public string KwpDriveLetter { get; set; }
            public bool UseSQLite { get; set; }
            public bool UseSQLServer { get; set; }
            public string SQLServer { get; set; }
            public string SQLServerUser { get; set; }
            public string SQLServerPassword { get; set; }
            public bool NetworkAccessEnabled { get; set; }
            public string NetworkAccessUncPath { get; set; }
            public string NetworkAccessDriveLetter { get; set; }
            public string NetworkAccessUser { get; set; }
            public string NetworkAccessPassword { get; set; }
            /// <summary>
            /// Holds the first [NetworkAccess] entry, then any numbered NetworkAccessN sections.
            /// The single NetworkAccess* properties repeat the first entry.
            /// </summary>
            public List<NetworkAccess> NetworkAccessList { get; set; }
        }

        public class NetworkAccess
        {
            public string UncPath { get; set; }
            public string DriveLetter { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
        }

        public static string? ApplicationName { get; set; }

        public static AppSettings Settings;

        /// <summary>
        /// Einlesen des INI-Files.
        /// 
        /// </summary>
        /// <returns>False bei fatalem Fehler, True sonst.</returns>
        public static bool GetAppSettings()
        {
            string settingsFilePath = GetSettingFilePath();

            // Einlesen der INI-Datei
            try
            {
                var parser = new FileIniDataParser();
                // A read or parse failure jumps to the catch and makes the method return false.
                // Members assigned before the failure keep their new values.
                IniData? data = parser.ReadFile(settingsFilePath);

                string? temp = data["User"]["UserManagement"];
                // Any value other than exactly "1", such as "true" or a missing key, leaves the
                // switch off.
                Settings.UserManagementEnabled = temp == "1";

                temp = data["Data"]["DataTransfer"];
                Settings.DataTransferEnabled = temp == "1";

                temp = data["Data"]["KwpDrive"];
                // Without the key, KwpDriveLetter keeps its previous value, because Settings is
                // static and is not reset between calls.
                if (temp != null)
                {
                    Settings.KwpDriveLetter = temp;
                }

                temp = data["DB"]["UseSQLite"];
                Settings.UseSQLite = temp == "1";

                temp = data["DB"]["UseSQLServer"];
                Settings.UseSQLServer = temp == "1";

                // When SQL Server is off, the server, user and password members keep whatever they
                // held before.
                if (Settings.UseSQLServer)
                {
                    temp = data["SqlServer"]["Server"];
                    Settings.SQLServer = temp!;

                    temp = data["SqlServer"]["User"];
                    Settings.SQLServerUser = temp!;

                    temp = data["SqlServer"]["Password"];
                    Settings.SQLServerPassword = temp!;
                }

                temp = data["NetworkAccess"]["Enabled"];
                Settings.NetworkAccessEnabled = temp == "1";

                // Recreated on every call so repeated reads do not pile up entries. It stays empty
                // when network access is disabled.
                Settings.NetworkAccessList = new List<NetworkAccess>();

                if (Settings.NetworkAccessEnabled)
                {
                    temp = data["NetworkAccess"]["UncPath"];
                    Settings.NetworkAccessUncPath = temp!;

                    temp = data["NetworkAccess"]["DriveLetter"];
                    Settings.NetworkAccessDriveLetter = temp!;

                    temp = data["NetworkAccess"]["User"];
                    Settings.NetworkAccessUser = temp!;

                    temp = data["NetworkAccess"]["Password"];
                    Settings.NetworkAccessPassword = temp!;

                    Settings.NetworkAccessList.Add(new NetworkAccess
                    {
                        UncPath = Settings.NetworkAccessUncPath,
                        DriveLetter = Settings.NetworkAccessDriveLetter,
                        User = Settings.NetworkAccessUser,
                        Password = Settings.NetworkAccessPassword,
                    });

                    // Numbered sections are read from NetworkAccess2 upward, and the scan ends at
                    // the first missing number. With sections 2, 3 and 5, only 2 and 3 are read.
                    int i = 2;
                    string sectionName = $"NetworkAccess{i}";
                    while (data.Sections.ContainsSection(sectionName))
                    {
                        string uncPath = data[sectionName]["UncPath"];
                        // A section without a usable UncPath is logged and skipped, and the scan
                        // goes on with the next number.
                        if (string.IsNullOrWhiteSpace(uncPath))
                        {
                            Log.Warning("Abschnitt [" + sectionName + "] der Einstellungsdatei enthält keinen UncPath und wird übersprungen.");
                        }
                        else
                        {
                            Settings.NetworkAccessList.Add(new NetworkAccess
                            {
                                UncPath = uncPath,
                                DriveLetter = data[sectionName]["DriveLetter"],
                                User = data[sectionName]["User"],
                                Password = data[sectionName]["Password"],
                            });
                        }

                        i++;
                        sectionName = $"NetworkAccess{i}";
                    }
                }
            }
            catch (Exception ex)
            {
                // Ein Fehler mit der INI-Datei ist fatal, da hier z.B. der Connection-String für die DB herkommt.
                Log.Error(ex, "Fehler beim Lesen der Einstellungsdatei (" + settingsFilePath + ")");
                return false;
            }

            // Einfügen einer leeren ersten Zeile, falls die erste Zeile nicht leer ist (Korrektur einer früheren Version des Einstellungsdatei-Generators).
            try
            {
                // Runs in its own try so a failure here is only logged and the method still
                // returns true. A file with zero lines is left alone. Once the blank line exists,
                // later calls find it and write nothing.
                List<string> lines = File.ReadAllLines(settingsFilePath).ToList();
                if (lines.Count >= 1 && lines[0] != "")
                {
                    lines.Insert(0, "");
                    File.WriteAllLines(settingsFilePath, lines);
                }
            }
            catch (Exception ex)
            {
                // Ein Fehler beim Korrigieren der INI-Datei ist nicht fatal, da die Einstellungen bereits gelesen wurden.
                Log.Error(ex, "Fehler beim Überprüfen der Einstellungsdatei (" + settingsFilePath + ")");
            }

            return true;
        }

        /// <summary>
        /// A non-blank environment variable is returned unchanged as the path. Otherwise the result
        /// is Settings.ini in the ApplicationName folder below a fixed vendor folder under
        /// CommonApplicationData.
        /// </summary>
        public static string GetSettingFilePath()
        {
            var envPath = @Environment.GetEnvironmentVariable("EINKAUFSMONITOR_INI");
            if (!string.IsNullOrWhiteSpace(envPath))
            {
                return envPath;
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SolmeRo", ApplicationName, "Settings.ini");
        }
    }
}
