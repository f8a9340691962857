/*
 * Surcharge entries for a UGL position, stored as rows linked to a Kopf and a Rechnung by indexed
 * Guid keys. Each entry holds a type, a label, a daily price and a net value.
 */
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.UGL;

public class PositionZuschlag : Base
{
    [SugarColumn(IndexGroupNameList = new [] {"PositionZuschlagKopfDataIdIndex"})]
    public Guid KopfDataId { get; set; }
    [SugarColumn(IndexGroupNameList = new[] { "PositionZuschlagRechnungDataIdIndex" })]
    public Guid RechnungDataId { get; set; }
    public decimal PosNrHw{ get; set; }
    public decimal PosNrGH{ get; set; }
    [SugarColumn(IsNullable = true)]
    public string Zuschlagstyp { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string Zuschlagsbezeichnung { get; set; }  = string.Empty;
    public decimal Tagespreis{ get; set; }
    public decimal NettoPositionswert{ get; set; }
}
