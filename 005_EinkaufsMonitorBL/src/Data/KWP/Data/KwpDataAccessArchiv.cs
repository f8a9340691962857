/*
 * Reads archive tables over the main KWP connection and reaches the archive blob table over a
 * second SQL Server connection whose parameters come from an Archive row. The blob access is built
 * lazily, needs the main connection open, and stays cached with its own scope until
 * DisconnectArchivDateiBlob clears both. ConnectArchivDateiBlob and DisconnectArchivDateiBlob
 * manage that second scope apart from the base Connect and Disconnect.
 */
using System;
using System.Linq;
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Types;
using SolmeRo.CommonBL.Data.SqlSugar;
using Serilog;
using SqlSugar;
using System.Linq.Expressions;

namespace EinkaufsMonitorBL.Data.KWP.Data
{
    public class KwpDataAccessArchiv : KwpDataAccessBase
    {
        private IKwpAccess<ArchivDateiBlob> _archivDateiBlobAccess;
        private IKwpAccess<Archive> _archiveAccess;
        private IKwpAccess<ArchivFiles> _archivFilesAccess;
        private IKwpAccess<ArchivFilesRevision> _archivFilesRevisionAccess;
        private IKwpAccess<ArchivHeader> _archivHeaderAccess;
        private IKwpAccess<ArchivRelations> _archivRelationsAccess;
        private int _activeArchivId;

        public IKwpAccess<Archive> ArchiveAccess
        {
            get { return _archiveAccess; }
        }

        public IKwpAccess<ArchivFiles> ArchivFilesAccess
        {
            get { return _archivFilesAccess; }
        }

        public IKwpAccess<ArchivFilesRevision> ArchivFilesRevisionAccess
        {
            get { return _archivFilesRevisionAccess; }
        }

        public IKwpAccess<ArchivHeader> ArchivHeaderAccess
        {
            get { return _archivHeaderAccess; }
        }

        public IKwpAccess<ArchivRelations> ArchivRelationsAccess
        {
            get { return _archivRelationsAccess; }
        }

        /// <summary>
        /// May query Archive and build the blob connection; null while not connected or when no row
        /// has Attribut 0.
        /// </summary>
        public IKwpAccess<ArchivDateiBlob> ArchivDateiBlobAccess => GetArchivDateiBlobAccess();

        public int ActiveArchivId => _activeArchivId;   

        /// <summary>
        /// Builds the blob scope on first use, then opens it; when the lazy build returns null the
        /// scope stays null and nothing is opened.
        /// </summary>
        public void ConnectArchivDateiBlob()
        {
            if (_archivBlobScope == null)
            {
                // Initialisierung 
                GetArchivDateiBlobAccess();
            }

            _archivBlobScope?.Open();
        }

        public void DisconnectArchivDateiBlob()
        {
            // Clearing the cached access first makes the next GetArchivDateiBlobAccess read the
            // Archive row again and create a fresh scope.
            _archivDateiBlobAccess = null;

            if (_archivBlobScope == null)
                return;

            _archivBlobScope.Close();
            _archivBlobScope.Dispose();
            _archivBlobScope = null;
        }

        protected override void Init()
        {
            // Only Archive takes the configured table name, and only when non-empty; the other
            // accesses keep their mapped names.
            _archiveAccess = GetGenericAccess<Archive>(TableName); // map Table
            _archivFilesAccess = GetGenericAccess<ArchivFiles>();
            _archivFilesRevisionAccess = GetGenericAccess<ArchivFilesRevision>();
            _archivHeaderAccess = GetGenericAccess<ArchivHeader>();
            _archivRelationsAccess = GetGenericAccess<ArchivRelations>();
        }

        /// <summary>
        /// Given only to the blob access, apart from the lock the base class hands to the other
        /// accesses.
        /// </summary>
        private readonly object _blobDbLock = new object();
        private SqlSugarScope _archivBlobScope { get; set; } 
        private IKwpAccess<ArchivDateiBlob> GetArchivDateiBlobAccess()
        {
            if (_archivDateiBlobAccess != null)
                return _archivDateiBlobAccess;

            // The Archive row is read over the main connection, so Connect must have run; the
            // first row with Attribut 0 then picks the archive database and sets ActiveArchivId,
            // which stays 0 until then.
            if(!IsConnected)
                return null;    

            var ergebnis = _archiveAccess.GetItemsWhere(a => a.Attribut == 0).FirstOrDefault();

            if (ergebnis != null)
            {
                _activeArchivId = ergebnis.ID;  // ID der Datenbank für Filteranzeige
                // Parameter für Verbindung holen
                string[] werte = ergebnis.Pfad.Split('|');
                // Fewer than six fields would make the index reads below throw, so this logs the
                // field count and stops with a clear message.
                if (werte.Length < 6)
                {
                    string message = "Die Anzahl der Verbindungsparameter zu 'KWP-ArchivDateiBlob' aus der Tabelle Archive ist ungültig. Bitte prüfen! Anzahl: " + werte.Length;
                    Log.Error(message);
                    throw new Exception(message);
                }
                // Fields 1, 2, 4 and 5 are read, 0 and 3 are not: a Pfad of a|b|c|d|e|f gives
                // server b, database c, user e, password f.
                string server = werte[1];
                string database = werte[2];
                string user = werte[4];
                string password = werte[5];

                Log.Debug($"Verbindungsaufbau KWP-ArchivDateiBlob mit Server={server};Database={database};user={user}");

                var connString = $"Server={server}; " +
                                 $"Database={database}; Connect Timeout=10;" +
                                 $"user id={user}; pwd={password}; Encrypt=False";

                var archivDB = new ConnectionConfig
                {
                    ConnectionString = connString,
                    DbType = DbType.SqlServer,
                    IsAutoCloseConnection = true,
                    LanguageType = LanguageType.English
                };

                _archivBlobScope = new SqlSugarScope(archivDB);
                // Unlike accesses from GetGenericAccess, this one gets no owning data-access
                // object and is bound to the blob scope through its Scope property.
                _archivDateiBlobAccess = new GenericKwpAccess2<ArchivDateiBlob>(null, _blobDbLock) { Scope = _archivBlobScope };
                return _archivDateiBlobAccess;
            }

            return null;
        }
    }
}
