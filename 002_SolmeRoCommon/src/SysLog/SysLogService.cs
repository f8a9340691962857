/*
 * Records application events in a database table with a level, the Windows user and the signed-in
 * application user, and mirrors each entry to Serilog. Reading the log, counting unacknowledged
 * errors, acknowledging them and pruning old entries all work on that same table. CheckForErrors
 * raises SyslogErrorsChanged with the current count, and AcknowledgeAllErrors calls it afterwards,
 * so subscribers see the count drop. Failures while writing an entry are logged to Serilog, not
 * thrown to the caller.
 */
using System.Linq.Expressions;
using System;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using SolmeRo.Common.Interfaces;
using Serilog;
using SolmeRo.Common.SysLog;
namespace SolmeRo.Common.SysLog;

public class SysLogService : ISysLogService
{
    private readonly IUserService _userService;
    private readonly IGenericAccess<Data.Types.SystemLog> _access;

    public SysLogService(IDataStorage storage, IUserService userService)
    {
        _userService = userService;
        _access = storage.GetGenericAccess<Data.Types.SystemLog>();
    }

    public void Error(string eventType, string message, string details = "")
    {
        LogSys(eventType, "ERROR", message, details);
    }

    public void Info(string eventType, string message, string details = "")
    {
        LogSys(eventType, "INFO", message, details);
    }

    public void Debug(string eventType, string message, string details = "")
    {
        LogSys(eventType, "DEBUG", message, details);
    }

    private void LogSys(string eventType, string eventLevel, string message, string details)
    {
        string userName = string.Empty;
        string winUser = string.Empty;
        try
        {
            // User lookup is best effort: if it throws, the entry is still saved with whatever
            // names were read so far. The abbreviation is preferred, with the user name as
            // fallback, and both may be null when nobody is signed in.
            winUser = Environment.UserName;
            userName = _userService.CurrentUser?.Abbreviation;
            if (string.IsNullOrEmpty(userName))
                userName = _userService.CurrentUser?.UserName;
        }
        catch (Exception) {}
        try
        {
            var sysLog = new Data.Types.SystemLog
            {
                EventType = eventType,
                EventLevel = eventLevel,
                Message = message,
                Details = details,
                WindowsUser = winUser,
                AppUser = userName
            };
            // Saving comes before the Serilog line, so a failed save skips the mirror and only the
            // failure itself is logged.
            _access.Save(sysLog);
            switch (eventLevel)
            {
                case "ERROR":
                    Log.Error("SysLog: {Message} - {Details} - AppUser: {AppUser}", message, details, userName);
                    break;
                case "INFO":
                    Log.Information("SysLog: {Message} - {Details} - AppUser: {AppUser}", message, details, userName);
                    break;
                case "DEBUG":
                    Log.Debug("SysLog: {Message} - {Details} - AppUser: {AppUser}", message, details, userName);
                    break;
                default:
                    Log.Information("SysLog: {EventType} - {Message} - {Details} - AppUser: {AppUser}", message, details, userName);
                    break;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "SysLog Fehler.");
        }
    }

    /// <summary>
    /// Carries the number of ERROR entries not yet acknowledged.
    /// </summary>
    public event EventHandler<SyslogErrorsChangedArgs>? SyslogErrorsChanged;

    public List<Data.Types.SystemLog> GetLog()
    {
        try
        {
            // Returns every entry, oldest first; a query failure yields an empty list instead of
            // an exception.
            return _access
                .GetItemsWhereOrderBy(
                    x => true,
                    x => x.Created)
                .ToList();
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Abfragen des System-Logs aus der Datenbank.");
            return new List<Data.Types.SystemLog>();
        }
    }
    public void CheckForErrors()
    {
        try
        {
            var systemLogs = _access.GetItemsWhereOrderBy(
                    x=> x.EventLevel == "ERROR" && !x.Acknowledged,
                    x => x.Created)
                .ToList();
            SyslogErrorsChanged?.Invoke(this, new SyslogErrorsChangedArgs() { ErrorCount = systemLogs.Count });
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Abfragen von Errors des System-Logs aus der Datenbank.");
        }
    }
    public void AcknowledgeAllErrors()
    {
        // Each matching entry is saved separately. Unlike the other queries, this loop has no
        // catch, so database errors reach the caller.
        foreach (var systemLog in _access.GetItemsWhereOrderBy(
                     x=> x.EventLevel == "ERROR" && !x.Acknowledged,
                     x => x.Created).ToList())
        {
            systemLog.Acknowledged = true;
            _access.Save(systemLog);
        }
        CheckForErrors();
    }

    public void RemoveOutdated()
    {
        // Deletes entries created more than 31 days before the current moment, including the time
        // of day.
        var dateLimit = DateTime.Now.AddDays(-31);
        _access.DeleteWhere(sl => sl.Created < dateLimit);
    }
}
