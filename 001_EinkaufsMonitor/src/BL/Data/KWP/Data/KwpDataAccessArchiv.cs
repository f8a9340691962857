/*
 * Provides accessors for the archive tables on the main connection, plus a lazily built accessor
 * for a second database that holds file blobs. That database's server, database, user and password
 * come from the Pfad column of an Archive row with Attribut 0, so the main connection must be open
 * before the blob accessor can exist. ConnectArchivDateiBlob builds and opens the second scope.
 * DisconnectArchivDateiBlob closes it and drops the cached accessor, so the next use reads the
 * Archive row again.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Types;
using SolmeRo.Common.Data;
using Serilog;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.KWP.Data;

public class KwpDataAccessArchiv : KwpDataAccessBase
{
    #region -- Deklarationen --
    private IKwpAccess<ArchivDateiBlob>? _archivDateiBlobAccess;
    private IKwpAccess<Archive>? _archiveAccess;
    private IKwpAccess<ArchivFiles>? _archivFilesAccess;
    private IKwpAccess<ArchivFilesRevision>? _archivFilesRevisionAccess;
    private IKwpAccess<ArchivHeader>? _archivHeaderAccess;
    private IKwpAccess<ArchivRelations>? _archivRelationsAccess;
    /// <summary>
    /// ID of the Archive row the blob connection was built from; stays 0 until
    /// GetArchivDateiBlobAccess finds such a row.
    /// </summary>
    private int _activeArchivId;
    #endregion

    #region -- Properties --
    public IKwpAccess<Archive> ArchiveAccess
    {
        get => _archiveAccess!;
    }

    public IKwpAccess<ArchivFiles> ArchivFilesAccess
    {
        get => _archivFilesAccess!;
    }

    public IKwpAccess<ArchivFilesRevision> ArchivFilesRevisionAccess
    {
        get => _archivFilesRevisionAccess!;
    }

    public IKwpAccess<ArchivHeader> ArchivHeaderAccess
    {
        get => _archivHeaderAccess!;
    }

    public IKwpAccess<ArchivRelations> ArchivRelationsAccess
    {
        get => _archivRelationsAccess!;
    }


    public IKwpAccess<ArchivDateiBlob> ArchivDateiBlobAccess
    {
        // Can yield null despite the non-null type, when the main connection is closed or no
        // Archive row has Attribut 0.
        get => GetArchivDateiBlobAccess()!;
    }

    public int ActiveArchivId
    {
        get => _activeArchivId;
    }

    #endregion

    #region -- interne methoden ---
    public void ConnectArchivDateiBlob()
    {
        // Builds the scope on first use; if it is still null afterwards, the null-conditional Open
        // below does nothing.
        if (_archivBlobScope is null)
        {
            GetArchivDateiBlobAccess();
        }

        _archivBlobScope?.Open();
    }

    public void DisconnectArchivDateiBlob()
    {
        // Cleared even when no scope exists, so the next GetArchivDateiBlobAccess call rebuilds
        // the accessor against a fresh scope.
        _archivDateiBlobAccess = null;

        if (_archivBlobScope is null)
        {
            return;
        }

        _archivBlobScope.Close();
        _archivBlobScope.Dispose();
        _archivBlobScope = null;
    }

    protected override void Init()
    {
        _archiveAccess = GetGenericAccess<Archive>(TableName);
        _archivFilesAccess = GetGenericAccess<ArchivFiles>();
        _archivFilesRevisionAccess = GetGenericAccess<ArchivFilesRevision>();
        _archivHeaderAccess = GetGenericAccess<ArchivHeader>();
        _archivRelationsAccess = GetGenericAccess<ArchivRelations>();
    }

    private SqlSugarScope? _archivBlobScope { get; set; }
    private readonly object _blobDbLock = new();

    private IKwpAccess<ArchivDateiBlob>? GetArchivDateiBlobAccess()
    {
        if (_archivDateiBlobAccess != null)
        {
            return _archivDateiBlobAccess;
        }

        if (!IsConnected)
        {
            // Die zweite Datenbank kann erst nach Connect des Archivs verwendet werden
            return null;
        }

        // Only the first row with Attribut 0 is used; further matches are ignored.
        var archive = _archiveAccess!.GetItemsWhere(a => a.Attribut == 0).FirstOrDefault();
        if (archive != null)
        {
            _activeArchivId = archive!.ID;

            var archivPfad = archive.Pfad;
            // Pfad holds pipe-separated fields: index 1 is the server, 2 the database, 4 the user
            // and 5 the password, while 0 and 3 are not read. For example "a|srv|db|b|usr|pw"
            // yields server srv and user usr, and fewer than six fields throw.
            string[] teile = archivPfad.Split('|');
            if (teile.Length < 6)
            {
                var message = $"Die Anzahl der Verbindungsparameter zu 'KWP-ArchivDateiBlob' aus " +
                              $"der Tabelle Archive ist ungültig. Bitte prüfen! Anzahl: {teile.Length}";

                Log.Error(message);
                throw new Exception(message);
            }

            var server = teile[1];
            var database = teile[2];
            var user = teile[4];
            var password = teile[5];

            Log.Debug($"Verbindungsaufbau KWP-ArchivDateiBlob mit " +
                             $"Server={server};Database={database};user={user}");


            string connectionString =
                $"Server={server}; " +
                $"Database={database}; Connect Timeout=10;" +
                $"user id={user}; pwd={password}; Encrypt=False";

            var db = new ConnectionConfig
            {
                ConnectionString = connectionString,
                DbType = DbType.SqlServer,
                IsAutoCloseConnection = true,
                LanguageType = LanguageType.English
            };

            _archivBlobScope = new SqlSugarScope(db);
            // The owner argument is null and Scope is set directly, so this accessor runs on the
            // second database and locks on _blobDbLock rather than the base class lock.
            _archivDateiBlobAccess = new GenericKwpAccess2<ArchivDateiBlob>(null, _blobDbLock)
            {
                Scope = _archivBlobScope
            };

            return _archivDateiBlobAccess;
        }

        return null;
    }
    #endregion
}
