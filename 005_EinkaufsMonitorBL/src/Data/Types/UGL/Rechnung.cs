/*
 * Invoice record of a UGL data set, linked to its UglDaten row by an indexed Guid. Dates are kept
 * as raw text. Amounts are non-nullable decimals, so an absent amount reads as 0. The position
 * list is ignored by SqlSugar and must be filled by the caller.
 */
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.UGL;

public class Rechnung : Base
{
    [SugarColumn(IndexGroupNameList = new [] {"RechnungUglDataIdIndex"})]
    public Guid UglDataId { get; set; }
    [SugarColumn(IsNullable = true)]
    public string RechnungsNrGH { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string Belegart { get; set; } = string.Empty;
    /// <summary>
    /// Belegdatum, the two discount dates and the due date are text columns and are not parsed
    /// here.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Belegdatum { get; set; } = string.Empty;
    public decimal BruttoRechnungsBetrag { get; set; }
    public decimal MWSTBetrag { get; set; }
    public decimal MWSTProzent { get; set; }
    [SugarColumn(IsNullable = true)]
    public string WaehrungKennzeichen { get; set; } = string.Empty;
    public decimal NettoWarenwert { get; set; }
    /// <summary>
    /// Unlike the nullable discount fields on Beleg, these default to 0, so a missing tier cannot
    /// be told apart from a zero amount.
    /// </summary>
    public decimal SkontoBetrag1 { get; set; }
    public decimal SkontoProzent1 { get; set; }
    [SugarColumn(IsNullable = true)]
    public string SkontoDatum1 { get; set; } = string.Empty;
    public decimal SkontoBetrag2 { get; set; }
    public decimal SkontoProzent2 { get; set; }
    [SugarColumn(IsNullable = true)]
    public string SkontoDatum2 { get; set; } = string.Empty;
    public decimal SkontofaehigerBetrag { get; set; }
    [SugarColumn(IsNullable = true)]
    public string NettoFaelligkeitsDatum { get; set; } = string.Empty;
    /// <summary>
    /// Not a column: the list starts empty and stays empty after a query unless the caller loads
    /// the positions.
    /// </summary>
    [SugarColumn(IsIgnore = true)]
    public List<Position> Positionsdaten { get; set; } = new ();
}
