/*
 * Maps the KWP table rebZahlung for SqlSugar, covering amounts, release and paid flags, and bank
 * details for both the source and the target account. pkZahlung is an identity column assigned by
 * the database.
 */
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types;

[SugarTable("rebZahlung")]
public class rebZahlung
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int pkZahlung { get; set; }
    /// <summary>
    /// fkER has the same int? type as rebEinRechnung.pkER; the class declares no navigation
    /// property, so any join on it is written in the query.
    /// </summary>
    public int? fkER { get; set; }
    public int? ZahlungZeilenNr { get; set; }
    public decimal? Betrag { get; set; }
    public decimal? Zahlbetrag { get; set; }
    public decimal? Skonto { get; set; }
    public decimal? Nachlass { get; set; }
    /// <summary>
    /// freigegeben and bezahlt each come with a date column and a user column, and the class does
    /// not keep them consistent with the flag.
    /// </summary>
    public bool? freigegeben { get; set; }
    public DateTime? freigegebenAm { get; set; }
    public string? freigegebenDurch { get; set; }
    public bool? bezahlt { get; set; }
    public DateTime? bezahltAm { get; set; }
    public string? bezahltDurch { get; set; }
    public int? fkZahlungart { get; set; }
    public int? fkBankVon { get; set; }
    public string? BLZVon { get; set; }
    public string? BankVon { get; set; }
    public string? KontoVon { get; set; }
    public int? fkBankAuf { get; set; }
    public string? BLZAuf { get; set; }
    public string? BankAuf { get; set; }
    public string? KontoAuf { get; set; }
}
