using SolmeRo.Common.Data.Types;
using Serilog;
using System.IO;

namespace SolmeRo.Common.Data;

/// <summary>
/// Service zur Verwaltung von Systemsperren mithilfe einer lokalen Datenbank.
/// Stellt sicher, dass immer nur eine Programminstanz einen bestimmten Dienst nutzt.
/// Die Sperre verfügt über einen Ablaufmechanismus.
/// </summary>
public class SystemLockingDbService : ISystemLockingDbService
{
    private readonly IDataStorage _dataStorage;

    private IGenericAccess<SystemLocking> _access;
    private Guid _instanceId;
    private bool _isInitialized;

    /// <summary>
    /// Initialisiert eine neue Instanz des SystemLockingDbService.
    /// </summary>
    /// <param name="dataStorage">Speicherverwaltungsobjekt zur Datenbankinteraktion.</param>
    public SystemLockingDbService(IDataStorage dataStorage)
    {
        _dataStorage = dataStorage;
    }

    /// <summary>
    /// Prüft, ob eine Sperre für einen Dienst gewährt werden kann.
    /// Eine Instanz kann nur ihre eigene Sperre erhalten, falls noch keine andere existiert oder
    /// die bestehende Sperre abgelaufen ist.
    /// </summary>
    /// <param name="serviceName">Name des zu verwaltenden Dienstes.</param>
    /// <param name="timeout">Zeitraum, nach dem eine Sperre automatisch freigegeben wird.</param>
    /// <returns>True, falls die Sperre erteilt wird oder bereits gehalten wird, ansonsten False.</returns>
    public bool SystemLockGranted(string serviceName, TimeSpan timeout)
    {
        // Initialisation is retried on every call until it succeeds, so a failed read of the
        // instance file only denies the lock and never throws.
        CheckInit();
        if (!_isInitialized) { return false; }

        try
        {
            var grantedSuccessful = false;

            // Only the first row per service name is looked at. If rows ever duplicate, the others
            // never change the outcome.
            var systemLocks = _access.GetWhere(sl => sl.LockedService == serviceName).ToList();
            if (!systemLocks.Any())
            {
                // Keine Sperre vorhanden, einfach anlegen

                var newSl = new SystemLocking
                {
                    InstanzId = _instanceId,
                    LockedService = serviceName,
                    LockDateTime = DateTime.Now
                };

                _access.Save(newSl);

                grantedSuccessful = true;
            }
            else
            {
                // Eine Sperre ist vorhanden

                var sysLocking = systemLocks.First();
                if (sysLocking.InstanzId == _instanceId)
                {
                    // Die vorhandene Sperre gehört dieser Programmminstanz, Zeitstempel aktualisieren
                    sysLocking.LockDateTime = DateTime.Now;
                    _access.Save(sysLocking);

                    grantedSuccessful = true;
                }
                else
                {
                    // Die Sperre gehört einer anderen Programmminstanz -> prüfen, ob sie abgelaufen ist
                    var lockDateTime = sysLocking.LockDateTime;
                    // The expiry compares local wall-clock times written by different instances,
                    // so both machines need matching clocks and time zones. A timeout of zero
                    // makes every foreign lock count as expired.
                    if (DateTime.Now - lockDateTime < timeout)
                    {
                        // Nicht abgelaufen -> Sperre verneinen
                        grantedSuccessful = false;
                    }
                    else
                    {
                        // Die Sperre ist bereits abgelaufen
                        sysLocking.InstanzId = _instanceId;
                        sysLocking.LockDateTime = DateTime.Now;
                        _access.Save(sysLocking);

                        grantedSuccessful = true;
                    }
                }
            }

            if (!grantedSuccessful)
            {
                return false;
            }

            // Sperre wurde evtl. gesetzt
            Task.Delay(100).Wait();

            // Prüfen, ob die Sperre noch existiert und bei dieser Instanz ist!

            systemLocks = _access.GetWhere(sl => sl.LockedService == serviceName).ToList();
            if (!systemLocks.Any())
            {
                return false;
            }

            // If another instance overwrote the row during the pause, this call returns false,
            // even though it had saved its own claim.
            if (systemLocks.First().InstanzId != _instanceId)
            {
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            // Any database error counts as "not granted", so a caller cannot tell a held lock from
            // a failed query.
            Log.Error(ex, "Fehler in SystemLockGranted");

            return false;
        }
    }

    /// <summary>
    /// Ruft die Instanz-ID für diese Programmminstanz ab.
    /// </summary>
    public Guid InstanceId
    {
        get
        {
            // Before initialisation succeeds this returns Guid.Empty.
            CheckInit();
            return _instanceId;
        }
    }

    private void CheckInit()
    {
        try
        {
            if (_isInitialized) { return; }

            _access = _dataStorage.GetGenericAccess<SystemLocking>();

            // Id von Programmminstanz holen und hier speichern

            // Erstmal versuchen, die Datei im Anwendungsdatenverzeichnis zu finden. In der Datei sollte die Id stehen.

            // Wenn die Id nicht da ist. Neue Id erstellen und im Anwendungsdatenverzeichnis speichern.

            var instancePath = Path.Combine(AppCommon.AppDataDirectory, "instanceId.txt");
            // The file keeps the ID stable across restarts of the same installation, so a
            // restarted instance gets back its own unexpired lock without waiting for the timeout.
            if (File.Exists(instancePath))
            {
                var id = File.ReadAllText(instancePath);
                // A file whose content is not a valid Guid throws here. Initialisation then stays
                // false, and every lock request is refused until the file is fixed.
                _instanceId = new Guid(id);
            }
            else
            {
                _instanceId = Guid.NewGuid();
                File.WriteAllText(instancePath, _instanceId.ToString());
            }


            _isInitialized = true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Initialisieren der SystemLocking-Id!");

            // Leaving the flag false makes the next call to CheckInit try again from the start.
            _isInitialized = false;
        }
    }

}
