/*
 * Exception raised by FTPService that carries a message and wraps the original failure.
 */
using System;

namespace EinkaufsMonitor.BL.Transfer.FTP
{
    public class FTPServiceException : Exception
    {
        public FTPServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
