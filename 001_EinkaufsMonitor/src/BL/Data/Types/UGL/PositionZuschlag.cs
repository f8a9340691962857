/*
 * Stores a surcharge line for a UGL position with type, label, day price and net value. It carries
 * the same position numbers as Position and is linked to Kopf and Rechnung through indexed Guid
 * columns.
 */
using System;
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.UGL;

public class PositionZuschlag : Base
{
    #region public properties

    [SugarColumn(IndexGroupNameList = new[] { "PositionZuschlagKopfDataIdIndex" })]
    public Guid KopfDataId { get; set; }

    [SugarColumn(IndexGroupNameList = new[] { "PositionZuschlagRechnungDataIdIndex" })]
    public Guid RechnungDataId { get; set; }

    public decimal PosNrHw { get; set; }
    public decimal PosNrGH { get; set; }
    [SugarColumn(IsNullable = true)] public string Zuschlagstyp { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Zuschlagsbezeichnung { get; set; } = string.Empty;
    public decimal Tagespreis { get; set; }
    public decimal NettoPositionswert { get; set; }

    #endregion
}
