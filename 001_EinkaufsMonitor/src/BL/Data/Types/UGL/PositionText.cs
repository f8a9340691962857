/*
 * Stores free text attached to a UGL position: three info lines, a Leistungsverzeichnis number and
 * a marker for the start of the text. It carries the same PosNrHw and PosNrGH numbers as Position
 * and is linked to Kopf and Rechnung through indexed Guid columns.
 */
using System;
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.UGL;

public class PositionText : Base
{
    #region public properties

    [SugarColumn(IndexGroupNameList = new[] { "PositionTextKopfDataIdIndex" })]
    public Guid KopfDataId { get; set; }

    [SugarColumn(IndexGroupNameList = new[] { "PositionTextRechnungDataIdIndex" })]
    public Guid RechnungDataId { get; set; }

    [SugarColumn(IsNullable = true)] public String Infotext1 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public String Infotext2 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public String Infotext3 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LeistungsverzeichnisNummer { get; set; } = string.Empty;
    public decimal PosNrHw { get; set; }
    public decimal PosNrGH { get; set; }
        [SugarColumn(IsNullable = true)] public string KennzeichnungTextanfang { get; set; } = string.Empty;

    #endregion
}
