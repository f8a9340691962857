/*
 * Builds one UglDaten from a file name and its lines.
 */
using EinkaufsMonitor.BL.Data.Types.UGL;

namespace EinkaufsMonitor.BL.Interfaces;

public interface IUglProcessService
{
    UglDaten GetUglDataFromFile(string fileName, string[] lines);
}
