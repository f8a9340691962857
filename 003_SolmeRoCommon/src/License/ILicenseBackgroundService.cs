using SolmeRo.Common.Interfaces;

namespace SolmeRo.Common.License;

/// <summary>
/// Background task that re-reads the licence at intervals (LicenseBackgroundService).
/// </summary>
public interface ILicenseBackgroundService : IBackgroundService
{
}
