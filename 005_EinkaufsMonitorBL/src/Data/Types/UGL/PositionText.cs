/*
 * Free-text lines for a UGL position, stored as rows linked to their Kopf and Rechnung through
 * indexed Guid keys. Each row carries up to three info texts plus position numbers.
 */
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.UGL;

public class PositionText : Base
{
    /// <summary>
    /// Both keys have their own index group, which supports lookups by header or by invoice.
    /// </summary>
    [SugarColumn(IndexGroupNameList = new [] {"PositionTextKopfDataIdIndex"})]
    public Guid KopfDataId { get; set; }
    [SugarColumn(IndexGroupNameList = new[] { "PositionTextRechnungDataIdIndex" })]
    public Guid RechnungDataId { get; set; }
    public decimal PosNrHw{ get; set; }
    public decimal PosNrGH{ get; set; }
    [SugarColumn(IsNullable = true)]
    public string Infotext1 { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string Infotext2 { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string Infotext3 { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string LeistungsverzeichnisNummer { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string KennzeichnungTextanfang { get; set; }  = string.Empty;
}
