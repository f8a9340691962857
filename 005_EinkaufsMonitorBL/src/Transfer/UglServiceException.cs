/*
 * Exception type that keeps a message and the causing exception as InnerException.
 */
using System;

namespace EinkaufsMonitorBL.Transfer
{
    public class UglServiceException : Exception
    {
        public UglServiceException(string message, Exception exception)
            : base(message, exception)
        {

        }
    }
}
