/*
 * Loads the KWP database connection data from the settings service and uses it to open a
 * KWPDataStorage, which it then exposes as Db. GetDBConnectionInfosFromSettings reads four
 * settings and decodes the stored password into a KWPServerInfo. Connect chains that read with
 * ConnectToKWP_DB, and both report failure as false rather than throwing. GetGenericAccess only
 * forwards to Db, so one of the connect methods has to have run first.
 */
using System.Runtime.InteropServices;

using SolmeRo.CommonBL.Services;

using SqlSugar;

using EinkaufsMonitorBL.Data.KWP.Connection;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using Serilog;
using System;

namespace EinkaufsMonitorBL.Data.KWP
{
    public class KWPDataHandler
    {
        /// <summary>
        /// Source of the server, database, user and encoded password values read in
        /// GetDBConnectionInfosFromSettings.
        /// </summary>
        private readonly ISettingsService _settingsService;

        public KWPDataHandler(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Null until ConnectToKWP_DB runs; every call then replaces it with a new storage, even
        /// when the connect that follows fails.
        /// </summary>
        public KWPDataStorage Db { get; private set; } = null;

        public bool CheckDbConnectionSettings()
        {
            // Runs the full read, including password decoding, but discards the result and reports
            // only whether all four values are present.
            return GetDBConnectionInfosFromSettings(out var _);
        }

        public bool Connect()
        {
            if (!GetDBConnectionInfosFromSettings(out var kwpServerInfo))
            {
                return false;
            }

            return ConnectToKWP_DB(kwpServerInfo);
        }

        public bool ConnectToKWP_DB(KWPServerInfo kwpServerInfo)
        {
            try
            {
                // Db is assigned before Connect, so after a failed connect it still holds the
                // unconnected storage.
                Db = new KWPDataStorage();
                Db.KWPServerInfo = kwpServerInfo;
                Db.Connect();
                return true;
            }
            catch (Exception ex)
            {
                // KWPDataStorage.Connect logs its error and rethrows it as DbException; this catch
                // turns that into a false return.
                Log.Error(ex, "Error connecting to KWP-DB");
                return false;
            }
        }

        public void Disconnect()
        {
            // Db is still null if no connect has been attempted, so there is nothing to close.
            if (Db == null)
            {
                return;
            }
            // Db stays assigned afterwards; only its Scope is closed and cleared by
            // KWPDataStorage.Disconnect.
            Db.Disconnect();
        }

        public bool GetDBConnectionInfosFromSettings(out KWPServerInfo kwpServerInfo)
        {
            // Set first so every false return leaves the out value null.
            kwpServerInfo = null;
            var server = _settingsService.GetValue(KwpKeys.KwpDbServer, string.Empty);
            var databaseName = _settingsService.GetValue(KwpKeys.KwpDbDatabase, string.Empty);
            var usr = _settingsService.GetValue(KwpKeys.KwpDbUser, string.Empty);
            var pwd = _settingsService.GetValue(KwpKeys.KwpDbPassword, string.Empty);

            // A missing key yields the string.Empty default, so missing and empty settings both
            // count as incomplete.
            if (string.IsNullOrEmpty(server) ||
                string.IsNullOrEmpty(databaseName) ||
                string.IsNullOrEmpty(usr) ||
                string.IsNullOrEmpty(pwd))
            {
                return false;
            }

            kwpServerInfo = new KWPServerInfo()
            {
                Server = server,
                DBName = databaseName,
                User = usr,
                Password = PasswordHelper.Decode(pwd)
            };
            return true;
        }

        public EinkaufsMonitorBL.Data.KWP.Access.IKwpAccess<T> GetGenericAccess<T>(string tableName = "") where T : class, new()
        {
            return Db.GetGenericAccess<T>(tableName);
        }
    }
}
