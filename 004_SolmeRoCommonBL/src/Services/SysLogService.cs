/*
 * Writes application event records to a SystemLog table and also sends each one to Serilog at a
 * matching level. Error, Info and Debug all go through LogSys, which stamps each record with the
 * Windows user and the current app user. CheckForErrors counts unacknowledged ERROR entries and
 * reports the count through SyslogErrorsChanged. AcknowledgeAllErrors marks those entries and then
 * reports the new count, and RemoveOutdated deletes entries older than 31 days.
 */
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.Types;
using Serilog;

namespace SolmeRo.CommonBL.Services;

using System;
using System.Collections.Generic;

public class SyslogErrorsChangedArgs : EventArgs
{
    /// <summary>
    /// Number of ERROR entries that were not yet acknowledged when the check ran.
    /// </summary>
    public int ErrorCount { get; set; }
}

public class SysLogService : ISysLogService
{
    public event EventHandler<SyslogErrorsChangedArgs>? SyslogErrorsChanged;

    private readonly IUserService _userService;
    private readonly IGenericAccess<SystemLog> _access;
    
    public SysLogService(IDataStorage storage, IUserService userService)
    {
        _userService = userService;
        _access = storage.GetGenericAccess<SystemLog>();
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

    public List<SystemLog> GetLog()
    {
        try
        {
            // Oldest first, by Created; a query error is logged and returns an empty list.
            return _access.GetItemsWhereOrderBy(x => true, x => x.Created).ToList();
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Abfragen des System-Logs aus der Datenbank.");
            return new List<SystemLog>();
        }
    }

    public void CheckForErrors()
    {
        try
        {
            List<SystemLog> logEntries = _access
                .GetItemsWhereOrderBy(x => x.EventLevel == "ERROR" && !x.Acknowledged, x => x.Created).ToList();

            // Raised on every successful check, including when the count is zero.
            SyslogErrorsChanged?.Invoke(this, new SyslogErrorsChangedArgs() { ErrorCount = logEntries.Count });
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Abfragen von Errors des System-Logs aus der Datenbank.");
        }
    }

    public void AcknowledgeAllErrors()
    {
        // Entries are saved one by one; an exception partway through leaves the earlier entries
        // acknowledged, reaches the caller and skips CheckForErrors.
        var logEntries = _access.GetItemsWhereOrderBy(x => x.EventLevel == "ERROR" && !x.Acknowledged, x => x.Created)
            .ToList();
        foreach (var systemLog in logEntries)
        {
            systemLog.Acknowledged = true;
            _access.Save(systemLog);
        }

        CheckForErrors();
    }

    public void RemoveOutdated()
    {
        // The cutoff is 31 days before the current local time, so an entry created 32 days ago is
        // deleted and one created 30 days ago is kept.
        DateTime dateLimit = DateTime.Now.AddDays(-31);
        _access.DeleteWhere(sl => sl.Created < dateLimit);
    }

    private void LogSys(string eventType, string eventLevel, string message, string details)
    {
        var appUser = string.Empty;
        var winUser = string.Empty;
        try
        {
            winUser = Environment.UserName;
            // The abbreviation is preferred, and UserName is used only when it is null or empty;
            // with no current user, appUser ends up null.
            appUser = _userService.CurrentUser?.Abbreviation;
            if (string.IsNullOrEmpty(appUser))
            {
                appUser = _userService.CurrentUser?.UserName;
            }
        }
        catch (Exception e)
        {
            // ignored
        }

        try
        {
            var log = new SystemLog()
            {
                EventType = eventType,
                EventLevel = eventLevel,
                Message = message,
                Details = details,
                WindowsUser = winUser,
                AppUser = appUser
            };

            // The record is saved before the Serilog call; if saving fails, the Serilog call is
            // skipped and only the failure is logged.
            _access.Save(log);
            
            switch (eventLevel)
            {
                case "ERROR":
                    Log.Error("SysLog: {Message} - {Details} - AppUser: {AppUser}", message, details, appUser);
                    break;
                case "INFO":
                    Log.Information("SysLog: {Message} - {Details} - AppUser: {AppUser}", message, details, appUser);
                    break;
                case "DEBUG":
                    Log.Debug("SysLog: {Message} - {Details} - AppUser: {AppUser}", message, details, appUser);
                    break;
                default:
                    Log.Information("SysLog: {EventType} - {Message} - {Details} - AppUser: {AppUser}", message, details, appUser);
                    break;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "SysLog Fehler.");
        }
    }
}
