/*
 * Database contract for UGL data: checking whether a file was already handled, listing unprocessed
 * records, searching by date, project, text or transaction number, loading positions and
 * surcharges, filling, and saving.
 */
using EinkaufsMonitorBL.Data.Types.UGL;
using System;
using System.Collections.Generic;

namespace EinkaufsMonitorBL.Services;

public interface IUglDbService
{
    bool CheckFileWasHandledAlready(string fileName, string ghKurz);

    List<UglDaten> GetNotProcessedUglData();

    List<Position> GetPositionenList(UglDaten uglData);

    List<PositionZuschlag> GetPositionenZuschlagList(UglDaten uglData);

    List<UglDaten> GetUglDatenForDate(DateTime date);

    List<UglDaten> GetUglDatenListForProjektNummer(string projectNr);

    List<UglDaten> GetUglDatenListForText(string text);

    List<UglDaten> GetUglDatenListForVorgangsNummer(string vorgangsNr);

    void FillUglDaten(UglDaten uglDaten);

    void SaveUglToDB(UglDaten uglDaten);
}
