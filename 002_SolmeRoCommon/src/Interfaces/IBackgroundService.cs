/*
 * Declares starting and stopping a service's background task as a pair of calls.
 */
namespace SolmeRo.Common.Interfaces;

public interface IBackgroundService
{
    void StartBackgroundTask();

    void StopBackgroundTask();
}
