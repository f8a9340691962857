/*
 * Wraps storage failures in UglDbService with a message and the original exception.
 */
namespace EinkaufsMonitor.BL.Data
{
    public class UglDbServiceException : Exception
    {
        public UglDbServiceException(string message, Exception e) : base(message, e)
        {
        }
    }
}
