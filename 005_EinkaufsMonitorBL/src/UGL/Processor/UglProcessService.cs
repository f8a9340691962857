/*
 * GetUglDataFromFile runs UglImport.Import on the already read lines, records the file name on the
 * result and wraps any failure in UglProcessServiceException, which names the file and keeps the
 * original error as inner exception.
 */
using System;
using EinkaufsMonitorBL.Data.Types.UGL;
using EinkaufsMonitorBL.UGL.Processor.Import;

namespace EinkaufsMonitorBL.UGL.Processor
{
    /// <summary>
    /// Class: UglProcessService
    /// </summary>
    public class UglProcessService : IUglProcessService
    {
        public UglDaten GetUglDataFromFile(string fileName, string[] lines)
        {
            try
            {
                UglDaten uglData = UglImport.Import(lines);
                uglData.DateinameOriginal = fileName;
                return uglData;
            }
            catch (Exception e)
            {
                throw new UglProcessServiceException("Fehler beim Parsen der UGL-Datei " + fileName, e);
            }
        }

    }

    public class UglProcessServiceException : Exception
    {
        public UglProcessServiceException(string message, Exception exception) : base(message, exception)
        {
        }
    }

}
