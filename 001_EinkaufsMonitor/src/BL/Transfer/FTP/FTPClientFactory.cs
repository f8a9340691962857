/*
 * Creates the IClient for a Grosshaendler; each call returns a new WinScpClient.
 */
using EinkaufsMonitor.BL.Data.Types;

namespace EinkaufsMonitor.BL.Transfer.FTP;

internal static class FTPClientFactory
{
    public static IClient GetClient(Grosshaendler gh)
    {
        return new WinScpClient(gh);
    }
}
