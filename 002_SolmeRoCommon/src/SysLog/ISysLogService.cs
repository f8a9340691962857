/*
 * Declares a system log with error, info and debug entries, a readable log list, error checking
 * and acknowledgement, and removal of outdated entries. An event reports changes in logged errors.
 */
using SolmeRo.Common.Data.Types;

namespace SolmeRo.Common.SysLog;

public interface ISysLogService
{
    event EventHandler<SyslogErrorsChangedArgs> SyslogErrorsChanged;

    void Error(string eventType, string message, string details = "");

    void Info(string eventType, string message, string details = "");

    void Debug(string eventType, string message, string details = "");

    List<SystemLog> GetLog();

    void CheckForErrors();

    void AcknowledgeAllErrors();

    void RemoveOutdated();
}
