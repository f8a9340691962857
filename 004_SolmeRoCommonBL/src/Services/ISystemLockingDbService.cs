/*
 * Contract for per-service system locks held by an instance ID, with a timed request, a forced
 * takeover and a data directory setting.
 */
using System;
using SqlSugar;

namespace SolmeRo.CommonBL.Services
{
    public interface ISystemLockingDbService
    {
        Guid InstanceId { get; }

        void SetDataDirectory(string directory);

        bool SystemLockGranted(string serviceName, TimeSpan timeout);

        bool ForceSystemLock(string serviceName, Guid instanceId);

    }

}
