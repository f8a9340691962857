/*
 * Stores the invoice part of a UGL data set, linked to UglDaten by the indexed UglDataId. Amounts
 * and rates are non-nullable decimal columns, while dates and codes stay as the source's strings.
 * Positions are not mapped; they must be loaded from Position through its RechnungDataId.
 */
using System;
using System.Collections.Generic;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.UGL;

public class Rechnung : Base
{
    #region public properties

    [SugarColumn(IndexGroupNameList = new[] { "RechnungUglDataIdIndex" })]
    public Guid UglDataId { get; set; }
    
    [SugarColumn(IsNullable = true)] public string RechnungsNrGH { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Belegart { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Belegdatum { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string WaehrungKennzeichen { get; set; } = string.Empty;
    public decimal BruttoRechnungsBetrag { get; set; }
    public decimal MWSTBetrag { get; set; }
    public decimal MWSTProzent { get; set; }
    public decimal NettoWarenwert { get; set; }
    /// <summary>
    /// Each Skonto term is an amount, a date string and a percent. An unset term is stored as 0
    /// rather than NULL, unlike in Beleg.
    /// </summary>
    public decimal SkontoBetrag1 { get; set; }
    [SugarColumn(IsNullable = true)] public string SkontoDatum1 { get; set; } = string.Empty;
    public decimal SkontoProzent1 { get; set; }
    public decimal SkontoBetrag2 { get; set; }
    [SugarColumn(IsNullable = true)] public string SkontoDatum2 { get; set; } = string.Empty;
    public decimal SkontoProzent2 { get; set; }
    /// <summary>
    /// Base amount to which the two Skonto terms above refer.
    /// </summary>
    public decimal SkontofaehigerBetrag { get; set; }
    [SugarColumn(IsNullable = true)] public string NettoFaelligkeitsDatum { get; set; } = string.Empty;

    [SugarColumn(IsIgnore = true)] public List<Position> Positionsdaten { get; set; } = new();

    #endregion
}
