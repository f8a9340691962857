using SolmeRo.CommonBL.Data.Types;
using System;
using System.Collections.Generic;

namespace SolmeRo.CommonBL.Services
{
    public interface ISysLogService
    {
        /// <summary>
        /// Handlers receive SyslogErrorsChangedArgs.
        /// </summary>
        event EventHandler<SyslogErrorsChangedArgs> SyslogErrorsChanged;

        void AcknowledgeAllErrors();

        void CheckForErrors();

        /// <summary>
        /// eventType is a free-form category, stored separately from the level.
        /// </summary>
        void Debug(string eventType, string message, string details = "");

        /// <summary>
        /// Logs an error with the details.
        /// </summary>
        /// <param name="message">Message of the error</param>
        /// <param name="details">Optional details of this error</param>
        void Error(string eventType, string message, string details="");

        List<SystemLog> GetLog();

        void Info(string eventType, string message, string details = "");
        void RemoveOutdated();
    }
}
