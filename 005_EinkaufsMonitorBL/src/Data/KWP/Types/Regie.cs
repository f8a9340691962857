/*
 * Maps the KWP table Regie for SqlSugar, with one property per column of the same name; every
 * column except the key is nullable. Its three status properties are the ones for which KwpKeys
 * holds Regie status codes.
 */
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types;

[SugarTable("Regie")]
public class Regie
{
    /// <summary>
    /// ProjNr is a string key that is not marked as identity, so SqlSugar includes the caller's
    /// value in inserts.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public string ProjNr { get; set; }
    public DateTime? ProjAnlage { get; set; }
    public string? PreisKZ { get; set; }
    public string? ProjBezeichnung { get; set; }
    public string? ProjAdr { get; set; }
    public string? RechAdr { get; set; }
    public double? AbtNr { get; set; }
    public string? ZuProjNr { get; set; }
    public string? AuftragsNr { get; set; }
    public string? eCheck { get; set; }
    public string? Info1 { get; set; }
    public string? Info2 { get; set; }
    public string? Info3 { get; set; }
    public string? SachBearb { get; set; }
    public string? Kategorie { get; set; }
    public int? BAuftragStatus { get; set; }
    public int? AuftragStatus { get; set; }
    public int? AAuftragStatus { get; set; }
    public string? Createuser { get; set; }
    public DateTime? Createdate { get; set; }
    public string? Edituser { get; set; }
    public DateTime? Editdate { get; set; }
    public string? RechnungNr { get; set; }
    public string? Qualifikation { get; set; }
    /// <summary>
    /// SqlSugar leaves Offline_Sync_Id out of both INSERT and UPDATE statements but still fills it
    /// on queries, so a value set in code is never written back.
    /// </summary>
    [SugarColumn(IsOnlyIgnoreInsert = true, IsOnlyIgnoreUpdate = true)]
    public byte[]? Offline_Sync_Id { get; set; }
    public string? Benutzer1 { get; set; }
    public int? Kondition { get; set; }
    public string? Sammelrechnungsnummer { get; set; }
    public string? AnlagenNummer { get; set; }
    public string? HerkunftInfos { get; set; }
    public string? Detailbeschreibung { get; set; }
}
