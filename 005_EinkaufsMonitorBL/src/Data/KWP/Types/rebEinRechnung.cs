/*
 * Maps the KWP table rebEinRechnung for SqlSugar, with one property per column covering amounts,
 * dates, status codes and several flag groups. Flags such as Freigabe, KeineZahlungen and
 * AbbuchungErstellt each come with a user column and a date column. Nothing in the class keeps the
 * flag, user and date of a group consistent with each other. Every column except the key is
 * nullable, so readers must handle null amounts and dates.
 */
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types;

[SugarTable("rebEinRechnung")]
public class rebEinRechnung
{
    /// <summary>
    /// pkER is an identity column: the database assigns it and SqlSugar omits it from inserts. The
    /// fkER column of rebZahlung is an int? of the matching type.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int pkER { get; set; }
    /// <summary>
    /// fkAdresse is a string, while the other fk columns of this class are int?.
    /// </summary>
    public string? fkAdresse { get; set; }
    public int? fkEinReStatus { get; set; }
    public int? fkKreditor { get; set; }
    public string? fkKonto { get; set; }
    public string? fkUserID { get; set; }
    public string? ID { get; set; }
    public string? Bezeichnung { get; set; }
    public string? RENr { get; set; }
    public DateTime? REDatum { get; set; }
    public DateTime? Eingangsdatum { get; set; }
    public DateTime? Valutadatum { get; set; }
    /// <summary>
    /// Netto, Mwst and Brutto are separate decimals; the class derives none of them from the
    /// others.
    /// </summary>
    public decimal? Netto { get; set; }
    public int? fkMwst { get; set; }
    public decimal? Mwst { get; set; }
    public decimal? Brutto { get; set; }
    /// <summary>
    /// SkontoPrz is a double while Skonto and Skontobasis are decimal, so arithmetic that mixes
    /// them needs an explicit conversion in C#.
    /// </summary>
    public double? SkontoPrz { get; set; }
    public decimal? Skonto { get; set; }
    public DateTime? Skontodatum { get; set; }
    public DateTime? Nettofaelligkeit { get; set; }
    public decimal? Korrekturbetrag { get; set; }
    public int? fkDBErloesgruppe { get; set; }
    public string? Kostenstelle { get; set; }
    public short? Kostenart { get; set; }
    public string? FibuUebgBenutzer { get; set; }
    public DateTime? FibuUebgDatum { get; set; }
    public string? BuchungBenutzer { get; set; }
    public DateTime? BuchungDatum { get; set; }
    public bool? KeineZahlungen { get; set; }
    public string? KeineZahlungenBenutzer { get; set; }
    public DateTime? KeineZahlungenDatum { get; set; }
    public bool? AbbuchungErstellt { get; set; }
    public DateTime? AbbuchungDatum { get; set; }
    public string? AbbuchungBenutzer { get; set; }
    public bool? Freigabe { get; set; }
    public string? FreigabeBenutzer { get; set; }
    public DateTime? FreigabeDatum { get; set; }
    public string? LBearbeitungBenutzer { get; set; }
    public DateTime? LBearbeitungDatum { get; set; }
    public string? Erfasser { get; set; }
    public short? RechTyp { get; set; }
    public string? LogHinweise { get; set; }
    public DateTime? TechPruefungAm { get; set; }
    public string? TechPruefungDurch { get; set; }
    public DateTime? WeiterberechnungDebitorAm { get; set; }
    public string? WeiterberechnungDebitorDurch { get; set; }
    public bool? WeiterberechnungDebitor { get; set; }
    public bool? PrivateER { get; set; }
    public decimal? Skontobasis { get; set; }
    public short? Rechnungsstatus { get; set; }
    public short? Buchungsstatus { get; set; }
    public short? Zahlungsstatus { get; set; }
    public short? Herkunft { get; set; }
}
