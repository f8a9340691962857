/*
 * Holds the server, database, user and password used to initialise one KWP accessor.
 */
namespace EinkaufsMonitor.BL.Data.KWP.Connection
{
	public class KWPServerInfo
	{
		public string? Server { get; set; }
		public string? DBName { get; set; }
		public string? User { get; set; }
		public string? Password { get; set; }
	}
}
