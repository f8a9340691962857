/*
 * Loads a ZUGFeRD XML file from a path and returns a new UglDaten with VomGH set to true. Load
 * errors are written to the console and rethrown unchanged.
 */
using EinkaufsMonitorBL.Data.Types.UGL;

namespace EinkaufsMonitor.BL.ZugFerd
{
    internal static class ZugFerdToUGL
    {
        internal static UglDaten? Get(string zugferdXMLFilePath)
        {
            try
            {
                var zugferdDescriptor = s2industries.ZUGFeRD.InvoiceDescriptor.Load(zugferdXMLFilePath);
                var uglData = new UglDaten();
                uglData.VomGH = true;
                foreach (var item in zugferdDescriptor.TradeLineItems)
                {
                }

                return uglData;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }

}
