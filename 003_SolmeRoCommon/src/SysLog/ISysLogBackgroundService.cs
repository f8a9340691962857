using SolmeRo.Common.Interfaces;

namespace SolmeRo.Common.SysLog;

/// <summary>
/// Background task that checks the system log for errors and removes outdated entries
/// (SysLogBackgroundService).
/// </summary>
public interface ISysLogBackgroundService : IBackgroundService
{
}
