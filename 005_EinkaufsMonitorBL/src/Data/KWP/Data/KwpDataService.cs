/*
 * Creates one data-access object per KWP area, wires each to a server and an optional table name,
 * and offers a connection test over all of them. The constructor builds the eight objects and then
 * calls Init once, which takes connection data from the current mandant when there is one and
 * otherwise from the application settings. For a mandant each value is chosen per area: the area's
 * detail info first, then the mandant's own value, then the setting. CheckConnections opens each
 * main connection and closes it again in a finally block.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Connection;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Mandanten;
using SolmeRo.CommonBL.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Data.KWP.Data
{
    public class KwpDataService : IKwpDataService
    {
        private readonly IMandantenService _mandantenService;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Für atomare Operationen Archive.       siehe Archive.ToArchiv()
        ///                                        siehe auch in StoredProcedures.cs changeArchiveId_Document() innerhalb eines Scopes
        /// </summary>
        public static object KwpDbLock = new object();

        public KwpDataAccessAdressen Adressen { get; private set; }
        public KwpDataAccessProjekte Projekte { get; private set; }
        public KwpDataAccessRegie Regie { get; private set; }
        public KwpDataAccessERB EingangsRechungsbuch { get; private set; }
        public KwpDataAccessBstLager BstLager { get; private set; }
        public KwpDataAccessBestellungen Bestellungen { get; private set; }
        public KwpDataAccessBenutzer Benutzer { get; private set; }
        public KwpDataAccessArchiv Archiv { get; private set; }


        /// <summary>
        /// Runs synchronously, since nothing inside is awaited. Every object is tried even after a
        /// failure, so one run logs all failing areas; the Archiv check covers its main connection
        /// only, not the blob connection.
        /// </summary>
        public async Task<bool> CheckConnections()
        {
            try
            {
                var dataAccessOBjects = new List<IKwpDataAccessBase>();
                dataAccessOBjects.Add(Adressen);
                dataAccessOBjects.Add(Projekte);
                dataAccessOBjects.Add(Regie);
                dataAccessOBjects.Add(EingangsRechungsbuch);
                dataAccessOBjects.Add(BstLager);
                dataAccessOBjects.Add(Bestellungen);
                dataAccessOBjects.Add(Benutzer);
                dataAccessOBjects.Add(Archiv);

                bool connectError = false;

                foreach (var dataAccess in dataAccessOBjects)
                {
                    try
                    {
                        dataAccess.Connect();
                    }
                    catch (Exception ex)
                    {
                        string name = dataAccess.GetType().FullName;
                        Log.Error(ex, "Fehler Test-Verbindungsaufbau " + name);
                        connectError = true;
                    }
                    finally
                    {
                        // immer wieder zumachen
                        dataAccess.Disconnect();
                    }
                }

                // False when at least one connect failed; an unexpected error outside the loop
                // also yields false.
                if (connectError)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler KwpDataService.CheckConnections");
                return false;
            }
        }

        public KwpDataService(IMandantenService mandantenService, ISettingsService settingsService)
        {
            _mandantenService = mandantenService;
            _settingsService = settingsService;

            Adressen = new KwpDataAccessAdressen();
            Projekte = new KwpDataAccessProjekte();
            Regie = new KwpDataAccessRegie();
            Bestellungen = new KwpDataAccessBestellungen();
            BstLager = new KwpDataAccessBstLager();
            EingangsRechungsbuch = new KwpDataAccessERB();
            Benutzer = new KwpDataAccessBenutzer();
            Archiv = new KwpDataAccessArchiv();

            // Init must come after all eight objects exist, because both init paths call Init on
            // each of them.
            Init();
        }

        private void Init()
        {
            // The source of connection data is chosen only here, called from the constructor.
            if (_mandantenService.CurrentMandant != null)
                InitFromMandant();
            else
                InitFromSettings();
        }

        // fallback Default Info
        private void InitFromSettings()
        {
            // Missing settings come back as empty strings; the stored password is passed through
            // PasswordHelper.Decode before use.
            string kwpSqlServer = _settingsService.GetValue(KwpKeys.KwpDbServer, "");
            string kwpDbName = _settingsService.GetValue(KwpKeys.KwpDbDatabase, "");
            string kwpDbUser = _settingsService.GetValue(KwpKeys.KwpDbUser, "");
            string kwpDbPassword = _settingsService.GetValue(KwpKeys.KwpDbPassword, "");

            var kwpServerInfo = new KWPServerInfo
            {
                Server = kwpSqlServer,
                DBName = kwpDbName,
                User = kwpDbUser,
                Password = PasswordHelper.Decode(kwpDbPassword)
            };

            // An empty table name leaves every area on its mapped table names.
            Adressen.Init(kwpServerInfo, "");
            Projekte.Init(kwpServerInfo, "");
            Regie.Init(kwpServerInfo, "");
            Bestellungen.Init(kwpServerInfo, "");
            BstLager.Init(kwpServerInfo, "");
            EingangsRechungsbuch.Init(kwpServerInfo, "");
            Benutzer.Init(kwpServerInfo, "");
            Archiv.Init(kwpServerInfo, "");
        }

        private void InitFromMandant()
        {
            MandantenInfo mandant = _mandantenService.CurrentMandant;

            // When KwpDetailInfos is null each area gets a null detail info and falls back to the
            // mandant and setting values.
            InitFromKwpDetailInfo(Adressen, mandant.KwpDetailInfos?.KwpAdressen, mandant);
            InitFromKwpDetailInfo(Projekte, mandant.KwpDetailInfos?.KwpProjekt, mandant);
            InitFromKwpDetailInfo(Regie, mandant.KwpDetailInfos?.KwpRegie, mandant);
            InitFromKwpDetailInfo(Bestellungen, mandant.KwpDetailInfos?.KwpBestellung, mandant);
            InitFromKwpDetailInfo(BstLager, mandant.KwpDetailInfos?.KwpBaustellenlager, mandant);
            InitFromKwpDetailInfo(EingangsRechungsbuch, mandant.KwpDetailInfos?.KwpEingangsRechnungsBuch, mandant);
            InitFromKwpDetailInfo(Benutzer, mandant.KwpDetailInfos?.KwpBenutzer, mandant);
            InitFromKwpDetailInfo(Archiv, mandant.KwpDetailInfos?.KwpArchiv, mandant);
        }

        private void InitFromKwpDetailInfo(KwpDataAccessBase kwpDataAccess, KwpDetailInfoItem kwpDetailInfo, MandantenInfo mandant )
        {
            // Each mandant value counts only when non-empty, else the matching setting is used;
            // only the setting password is decoded, a mandant password is taken as it is.
            string kwpSqlServer = mandant.KwpSqlServer;
            if (string.IsNullOrEmpty(kwpSqlServer))
                kwpSqlServer = _settingsService.GetValue(KwpKeys.KwpDbServer, "");

            string kwpDbName = mandant.KwpDbName;
            if (string.IsNullOrEmpty(kwpDbName))
                kwpDbName = _settingsService.GetValue(KwpKeys.KwpDbDatabase, "");

            string kwpDbUser = mandant.KwpDbUser;
            if (string.IsNullOrEmpty(kwpDbUser))
                kwpDbUser = _settingsService.GetValue(KwpKeys.KwpDbUser, "");

            string kwpDbPassword = mandant.KwpDbPassword;
            if (string.IsNullOrEmpty(kwpDbPassword))
                kwpDbPassword = PasswordHelper.Decode(_settingsService.GetValue(KwpKeys.KwpDbPassword, ""));

            // A detail value overrides whenever it is not null, even when empty. Example: mandant
            // server empty, setting S1, detail server null gives S1; detail server S2 gives S2.
            var kwpServerInfo = new KWPServerInfo
            {
                Server = kwpDetailInfo?.KwpSqlServer ?? kwpSqlServer,
                DBName = kwpDetailInfo?.KwpDbName ?? kwpDbName,
                User = kwpDetailInfo?.KwpDbUser ?? kwpDbUser,
                Password = kwpDetailInfo?.KwpDbPassword ?? kwpDbPassword
            };

            // A null detail info or table name hands null on, which keeps the mapped table name.
            kwpDataAccess.Init(kwpServerInfo, kwpDetailInfo?.KwpTabellenName);
        }

    }
}
