/*
 * Exception whose message is never null; null becomes empty.
 */
using System;

namespace EinkaufsMonitorBL.UGL.Processor
{
    public class UglException : Exception
    {
        public UglException(string message) : base(message ?? "")
        {
        }
    }
}
