/*
 * Coordinates several app instances that share one database, so that only one of them at a time
 * runs a named service. Each instance has a persistent GUID kept in instanceId.txt under the data
 * directory, so SetDataDirectory must be called before the first lock request or InstanceId read.
 * For each service, a SystemLocking row holds the owning instance and the time of its last
 * renewal. SystemLockGranted takes a lock that is free or expired, renews one it already owns, and
 * re-reads the row after a short pause to confirm it still owns it. ForceSystemLock hands a lock
 * to any given instance without those checks.
 */
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.Types;
using Serilog;

namespace SolmeRo.CommonBL.Services;

public class SystemLockingDbService : ISystemLockingDbService
{
    private readonly IDataStorage _dataStorage;
    private string? _appDataDirectory;
    private IGenericAccess<SystemLocking>? _access;
    /// <summary>
    /// Identity of this installation, read from or created in instanceId.txt; it stays Guid.Empty
    /// until CheckInit succeeds.
    /// </summary>
    private Guid _instanceId;
    /// <summary>
    /// True only once both database access and the instance id are set up; if setup fails, it is
    /// tried again on the next call.
    /// </summary>
    private bool _isInitialized;
    private bool _isDbInitialized;

    public SystemLockingDbService(IDataStorage dataStorage)
    {
        _dataStorage = dataStorage;
    }

    /// <summary>
    /// Each granted call refreshes LockDateTime, so the owner must call again within timeout to
    /// keep the lock; for example, with a 30 s timeout and a last renewal 40 s ago, another
    /// instance takes over.
    /// </summary>
    public bool SystemLockGranted(string serviceName, TimeSpan timeout)
    {
        CheckInit();
        if (!_isInitialized)
        {
            return false;
        }

        try
        {
            bool unlocked = false;
            var lockedEntries = _access.GetWhere(sl => sl.LockedService == serviceName).ToList();

            if (!lockedEntries.Any())
            {
                // unlocked, because no entries for the service
                var entry = new SystemLocking()
                {
                    InstanzId = _instanceId,
                    LockedService = serviceName,
                    LockDateTime = DateTime.Now
                };

                _access.Save(entry);
                unlocked = true;
            }
            else
            {
                // Only the first row for the service is considered; any further rows are ignored.
                var currentLocked = lockedEntries.First();
                if (currentLocked.InstanzId == _instanceId)
                {
                    currentLocked.LockDateTime = DateTime.Now;
                    _access.Save(currentLocked);
                    unlocked = true;
                }
                else
                {
                    var lockTime = currentLocked.LockDateTime;
                    // The stored time comes from whichever instance last wrote it, so this
                    // comparison relies on the machines' local clocks agreeing.
                    if (DateTime.Now - lockTime < timeout)
                    {
                        // service is currently locked by other instance
                        unlocked = false;
                    }
                    else
                    {
                        // service is locked but we can unlock it by this instance
                        currentLocked.InstanzId = _instanceId;
                        currentLocked.LockDateTime = DateTime.Now;
                        _access.Save(currentLocked);
                        unlocked = true;
                    }
                }
            }

            if (!unlocked)
            {
                return false;
            }

            // Warte kurz bis ein anderer Dienst nicht auch den Lock gesetzt hat
            Thread.Sleep(100);

            // Re-read after the pause: if another instance wrote the same row in the meantime, the
            // last writer owns it and this call returns false.
            lockedEntries = _access.GetWhere(sl => sl.LockedService == serviceName).ToList();
            if (!lockedEntries.Any())
            {
                return false;
            }

            if (lockedEntries.First().InstanzId != _instanceId)
            {
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler in SystemLockGranted");
            return false;
        }
    }
    
    public bool ForceSystemLock(string serviceName, Guid instanceId)
    {
        // Only database access is set up here; the instance id file isn't needed, because the
        // caller supplies the owner id. If setup fails, _access stays null, and the resulting
        // exception is logged and returns false.
        CheckDbInit();
        
        try
        {
            var lockedEntries = _access.GetWhere(sl => sl.LockedService == serviceName).ToList();
            if (!lockedEntries.Any())
            {
                var entry = new SystemLocking()
                {
                    InstanzId = instanceId,
                    LockedService = serviceName,
                    LockDateTime = DateTime.Now
                };

                _access.Save(entry);
            }
            else
            {
                var currentLocked = lockedEntries.First();
                currentLocked.InstanzId = instanceId;
                currentLocked.LockDateTime = DateTime.Now;
                _access.Save(currentLocked);
            }

            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler in ForceSystemLock");
            return false;
        }
    }

    public void SetDataDirectory(string directory)
    {
        _appDataDirectory = directory;
    }

    public Guid InstanceId
    {
        get
        {
            // This triggers setup, so reading it before SetDataDirectory logs an error and returns
            // Guid.Empty.
            CheckInit();
            return _instanceId;
        }
    }

    private void CheckDbInit()
    {
        try
        {
            if (_isDbInitialized)
            {
                return;
            }

            _access = _dataStorage.GetGenericAccess<SystemLocking>();
            _isDbInitialized = true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Initialisieren der Datenbankzugriffe!");
            _isDbInitialized = false;
        }
    }

    private void CheckInit()
    {
        try
        {
            if (_isInitialized)
            {
                return;
            }
            CheckDbInit();
            var instanceFilePath = Path.Combine(_appDataDirectory, "instanceId.txt");
            if (File.Exists(instanceFilePath))
            {
                var instanceId = File.ReadAllText(instanceFilePath);
                // If the file's text isn't a GUID, this throws; setup then stays incomplete and
                // every lock request returns false.
                _instanceId = new Guid(instanceId);
            }
            else
            {
                _instanceId = Guid.NewGuid();
                // The directory must exist for the new id to be written; otherwise setup fails and
                // is tried again on the next call, creating a fresh GUID each attempt.
                File.WriteAllText(instanceFilePath, _instanceId.ToString());
            }

            _isInitialized = true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Initialisieren der SystemLocking-Id!");
            _isInitialized = false;
        }
    }
}
