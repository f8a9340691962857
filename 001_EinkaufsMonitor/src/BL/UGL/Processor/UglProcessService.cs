/*
 * Service entry point that runs the UGL import on lines already read from a file. It records the
 * file name on the result and wraps any failure in a UglProcessServiceException that names the
 * file.
 */
using System;
using EinkaufsMonitor.BL.Data.Types.UGL;
using EinkaufsMonitor.BL.Interfaces;
using EinkaufsMonitor.BL.UGL.Processor.Import;

namespace EinkaufsMonitor.BL.UGL.Processor
{
    public class UglProcessService : IUglProcessService
    {
        public UglDaten? GetUglDataFromFile(string fileName, string[] lines)
        {
            try
            {
                var uglData =  UglImport.Import(lines);
                uglData.DateinameOriginal = fileName;
                return uglData;
            }
            catch (Exception e)
            {
                // The UglException from the import is kept as the inner exception.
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
