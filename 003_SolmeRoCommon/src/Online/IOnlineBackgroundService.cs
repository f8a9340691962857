using SolmeRo.Common.Interfaces;

namespace SolmeRo.Common.Online;

/// <summary>
/// Background task that checks online for a newer version (OnlineBackgroundService).
/// </summary>
public interface IOnlineBackgroundService : IBackgroundService
{
}
