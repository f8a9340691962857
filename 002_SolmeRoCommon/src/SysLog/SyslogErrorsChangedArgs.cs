/*
 * Event data holding the count of unacknowledged error log entries.
 */
namespace SolmeRo.Common.SysLog;

public class SyslogErrorsChangedArgs : EventArgs
{
    public int ErrorCount { get; set; }
}
