/*
 * Stores the closing record of a UGL data set: up to four free text lines, linked to UglDaten
 * through the indexed UglDataId.
 */
using System;
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.UGL;

public class Ende : Base
{
    #region public properties

    [SugarColumn(IndexGroupNameList = new[] { "EndeUglDataIdIndex" })]
    public Guid UglDataId { get; set; }

    [SugarColumn(IsNullable = true)] public string Zusatztext1 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Zusatztext2 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Zusatztext3 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Zusatztext4 { get; set; } = string.Empty;

    #endregion
}
