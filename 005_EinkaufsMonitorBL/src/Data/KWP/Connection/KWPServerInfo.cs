/*
 * Carries server, database, user and password for building one SQL Server connection string.
 */
namespace EinkaufsMonitorBL.Data.KWP.Connection
{
    public class KWPServerInfo
    {
        public string Server { get; set; }

        public string DBName { get; set; }

        public string User { get; set; }

        public string Password { get; set; }
    }
}
