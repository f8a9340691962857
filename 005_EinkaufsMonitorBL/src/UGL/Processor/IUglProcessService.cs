/*
 * Builds UglDaten from a file name and its lines, which have already been read.
 */
using EinkaufsMonitorBL.Data.Types.UGL;

namespace EinkaufsMonitorBL.UGL.Processor;

public interface IUglProcessService
{
    UglDaten GetUglDataFromFile(string fileName, string[] lines);
}
