/*
 * Exception that carries a message together with its underlying cause.
 */
using System;

namespace EinkaufsMonitor.BL.Transfer;

public class UglServiceException : Exception
{
    public UglServiceException(string message, Exception exception) : base(message, exception)
    {
    }
}
