/*
 * Returns a WinScpClient for every Grosshaendler; no other IClient is built here.
 */
namespace EinkaufsMonitorBL.Transfer.FTP
{
    static class FTPClientFactory
    {
        public static IClient GetClient(Data.Types.Grosshaendler gh)
        {
            return new WinScpClient(gh);
        }
    }
}
