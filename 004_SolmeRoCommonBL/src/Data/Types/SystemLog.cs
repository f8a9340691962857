/*
 * Stored log entry with the instance, event type, level, message, details, Windows and app user,
 * and an acknowledged flag. EventLevel supplies the level strings.
 */
using SqlSugar;
using System;

namespace SolmeRo.CommonBL.Data.Types
{
    public class SystemLog : Base
    {
        public Guid InstanzId { get; set; }

        public string EventType { get; set; }

        public string EventLevel { get; set; }

        [SugarColumn(IsNullable = true, Length = 8192)]
        public string Message { get; set; }

        [SugarColumn(IsNullable = true, Length = 8192)]
        public string Details { get; set; }

        [SugarColumn(IsNullable = true)]
        public string WindowsUser { get; set; }

        [SugarColumn(IsNullable = true)]
        public string AppUser { get; set; }

        public bool Acknowledged { get; set; }
    }

    /// <summary>
    /// Level strings for SystemLog.EventLevel, stored as plain upper-case text.
    /// </summary>
    public static class EventLevel
    {
        public const string ERROR = "ERROR";
        public const string INFO = "INFO";
        public const string DEBUG = "DEBUG";
    }
}
