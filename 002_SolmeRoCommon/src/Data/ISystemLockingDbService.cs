/*
 * Declares a named system lock requested with a timeout, plus the caller's instance identifier.
 */
namespace SolmeRo.Common.Data;

public interface ISystemLockingDbService
{
    bool SystemLockGranted(string serviceName, TimeSpan timeout);
    Guid InstanceId { get; }
}
