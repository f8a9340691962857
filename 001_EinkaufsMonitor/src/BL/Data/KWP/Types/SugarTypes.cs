/*
 * Maps rows of KWP database tables to plain property classes for SqlSugar, one class per table
 * named in its SugarTable attribute, with no behaviour of their own. Nullable properties take
 * columns that may hold NULL, while non-nullable value types fall back to their defaults when not
 * set. Each class declares its own key handling: most archive classes and BankVerbindungen mark ID
 * as primary key and identity, ArchivDateiBlob marks it identity only, and adrAdressen,
 * adrKonditionen and adrOrte declare no key. Of these classes, only adrAdressen is queried by the
 * import workflows in this document.
 */
using SqlSugar;
using System;

namespace EinkaufsMonitor.BL.Data.KWP.Types
{
  /// <summary>
  /// The supplier import reads the first row whose AdrNrGes equals a supplier's AdrKuerzel and
  /// copies EigeneKundenNr, DebitKreditNr and Name from it.
  /// </summary>
  [SugarTable("adrAdressen")]
  public class adrAdressen
  {
    public string? AdrNrGes { get; set; }
    public string? AdrNrA { get; set; }
    public short? AdrNrN { get; set; }
    public short? AdressArt { get; set; }
    public int? Anrede { get; set; }
    public string? Name { get; set; }
    public string? Vorname { get; set; }
    public string? Zusatz { get; set; }
    public string? Strasse { get; set; }
    public string? StrassePstf { get; set; }
    public int? Ort { get; set; }
    public int? OrtPstf { get; set; }
    public int? SperrVermerk { get; set; }
    public string? SperrVermerkText { get; set; }
    public string? Hinweis { get; set; }
    public int? Briefanrede { get; set; }
    public int? Selekt1 { get; set; }
    public int? Selekt2 { get; set; }
    /// <summary>
    /// Stored as double and turned into text by the supplier import with ToString, so a NULL column
    /// gives an empty string and 70001 gives "70001".
    /// </summary>
    public double? DebitKreditNr { get; set; }
    public bool MahnSperre { get; set; }
    public bool MwStPflicht { get; set; }
    public string? Waehrung { get; set; }
    public int? AbteilungsNr { get; set; }
    public string? KST { get; set; }
    public short? SonderFaktor { get; set; }
    public float? GenerellerNachlass { get; set; }
    public short? ZahlungsKondition { get; set; }
    public string? UserErfasst { get; set; }
    public DateTime? DatumErfasst { get; set; }
    public string? UserAenderung { get; set; }
    public DateTime? DatumAenderung { get; set; }
    public string? UserLetzterZugriff { get; set; }
    public DateTime? DatumLetzterZugriff { get; set; }
    public string? SyncDate { get; set; }
    public int? Kontakt1 { get; set; }
    public int? Kontakt2 { get; set; }
    public int? Kontakt3 { get; set; }
    public string? UmsatzSteuerID { get; set; }
    public string? EigeneKundenNr { get; set; }
    public decimal? KreditLimit { get; set; }
    public int? Bank { get; set; }
    public string? KtoNr { get; set; }
    public string? KtoNrN { get; set; }
    public string? InfoText { get; set; }
    public string? BenutzerFeld1 { get; set; }
    public string? BenutzerFeld2 { get; set; }
    public string? BenutzerFeld3 { get; set; }
    public string? BenutzerFeld4 { get; set; }
    public string? BenutzerFeld5 { get; set; }
    public short? FibuStatus { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public string? AusgenommeneKostenarten { get; set; }
    public string? IBAN { get; set; }
  }

  /// <summary>
  /// Declares no key; KonditionsNr and Abbuchung are the only members that cannot hold NULL, while
  /// MahnSperre here is bool? rather than bool as in adrAdressen.
  /// </summary>
  [SugarTable("adrKonditionen")]
  public class adrKonditionen
  {
    public short KonditionsNr { get; set; }
    public double? Skonto { get; set; }
    public short? SkontoTage { get; set; }
    public short? NettoTage { get; set; }
    public string? SkontoText { get; set; }
    public int? SkontoArt { get; set; }
    public int? SkontoUmfang { get; set; }
    public string? NichtSkontoFaehigeKostenArten { get; set; }
    public string? SkontoKurzText { get; set; }
    public bool? MahnSperre { get; set; }
    public string? SkontoTextAngebot { get; set; }
    public bool Abbuchung { get; set; }
  }

  /// <summary>
  /// OrtID is the only number that cannot be null, and the four text columns are declared without
  /// '?', unlike most text columns in this file.
  /// </summary>
  [SugarTable("adrOrte")]
  public class adrOrte
  {
    public int OrtID { get; set; }
    public string Land { get; set; }
    public string PLZ { get; set; }
    public string PLZN { get; set; }
    public string Ort { get; set; }
    public int? OrtTyp { get; set; }
  }


  /// <summary>
  /// ID is marked identity, so SqlSugar leaves it out of inserts and the database assigns it;
  /// unlike the other archive classes it carries no IsPrimaryKey flag.
  /// </summary>
  [SugarTable("ArchivDateiBlob")]
  public class ArchivDateiBlob
  {
    [SugarColumn(IsIdentity = true)]
    public int ID { get; set; }
    public int? fkArchivFilesRevision { get; set; }
    public int? fkArchive { get; set; }
    public byte[]? Datei { get; set; }
    /// <summary>
    /// Non-nullable, so a new instance holds Guid.Empty until a value is assigned before insert.
    /// </summary>
    public Guid DateiGuid { get; set; }
    public string? ErstelltVon { get; set; }
    public DateTime? ErstelltAm { get; set; }
    public string? CheckHash { get; set; }
    public DateTime? ServerTime { get; set; }
  }

  [SugarTable("Archive")]
  public class Archive
  {
    /// <summary>
    /// Primary key and identity: the database assigns ID on insert, and SqlSugar uses it to find
    /// the row when updating or deleting an entity.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int ID { get; set; }
    public string? Name { get; set; }
    public string? Pfad { get; set; }
    public int Typ { get; set; }
    public string? Bemerkung { get; set; }
    public int Attribut { get; set; }
    public string? ErstelltVon { get; set; }
    public DateTime? ErstelltAm { get; set; }
    public string? GeaendertVon { get; set; }
    public DateTime? GeaendertAm { get; set; }
    public string? IndizierungVon { get; set; }
    public DateTime? IndizierungAm { get; set; }
    public int? IndizierungArt { get; set; }
    public string? FreiFeld1 { get; set; }
    public int? FreiFeld2 { get; set; }
    public DateTime? FreiFeld3 { get; set; }
  }

  [SugarTable("ArchivFiles")]
  public class ArchivFiles
  {
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int ID { get; set; }
    public int fkArchivHeader { get; set; }
    public bool NurLink { get; set; }
    /// <summary>
    /// Excluded from both INSERT and UPDATE statements, so the value only ever comes back from the
    /// database; assigning it in code does not change the stored row.
    /// </summary>
    [SugarColumn(IsOnlyIgnoreInsert = true, IsOnlyIgnoreUpdate = true)]
    public byte[]? Offline_Sync_Id { get; set; }
  }

  [SugarTable("ArchivFilesRevision")]
  public class ArchivFilesRevision
  {
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int ID { get; set; }
    public int? fkArchivFiles { get; set; }
    public int fkArchive { get; set; }
    public int Revision { get; set; }
    public string? Dateiname { get; set; }
    public int? DateiLfdNr { get; set; }
    public string? Dateiendung { get; set; }
    public string? ZipName { get; set; }
    public bool ZipLocked { get; set; }
    public string? Bemerkung { get; set; }
    public string? NurLinkURL { get; set; }
    public bool Alt { get; set; }
    public string? AltURL { get; set; }
    public string? AltInfo { get; set; }
    public string? ErstelltVon { get; set; }
    public DateTime? ErstelltAm { get; set; }
    /// <summary>
    /// Read-only to SqlSugar, as in ArchivFiles.
    /// </summary>
    [SugarColumn(IsOnlyIgnoreInsert = true, IsOnlyIgnoreUpdate = true)]
    public byte[]? Offline_Sync_Id { get; set; }
    public bool? IsUploaded { get; set; }
  }

  [SugarTable("ArchivHeader")]
  public class ArchivHeader
  {
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int ID { get; set; }
    public string? Betreff { get; set; }
    public string? Bemerkung { get; set; }
    public string? DokumentTyp { get; set; }
    public int? StrukturFix { get; set; }
    public int? HVorgangsArt { get; set; }
    public string HVorgangsNr { get; set; }
    public string? HAdrNrGes1 { get; set; }
    public string? HAdrNrGes2 { get; set; }
    public string? HAdrNrGes3 { get; set; }
    public int? HBezugsArt1 { get; set; }
    public string? HBezugsNr1 { get; set; }
    public int? HBezugsArt2 { get; set; }
    public string? HBezugsNr2 { get; set; }
    public string? Kategorie { get; set; }
    public string? Benutzerfeld1 { get; set; }
    public string? Benutzerfeld2 { get; set; }
    public string? Benutzerfeld3 { get; set; }
    public string? Benutzerfeld4 { get; set; }
    public string? Benutzerfeld5 { get; set; }
    public bool Privat { get; set; }
    public bool ManuellArchiviert { get; set; }
    public bool Geloescht { get; set; }
    public string? GeaendertVon { get; set; }
    public DateTime? GeaendertAm { get; set; }
    public string? ErstelltVon { get; set; }
    public DateTime? ErstelltAm { get; set; }
    /// <summary>
    /// Read-only to SqlSugar, as in ArchivFiles.
    /// </summary>
    [SugarColumn(IsOnlyIgnoreInsert = true, IsOnlyIgnoreUpdate = true)]
    public byte[]? Offline_Sync_Id { get; set; }
    /// <summary>
    /// Unlike Offline_Sync_Id, this long is written on insert and update like any other column and
    /// is 0 when not set.
    /// </summary>
    public long Child_Offline_Sync_Id { get; set; }
    public bool? Indiziert { get; set; }
    public int? OrdnerId { get; set; }
    /// <summary>
    /// These three ints are non-nullable and are written as 0 unless set, while the HVorgangsArt
    /// and HBezugsArt columns next to them are nullable.
    /// </summary>
    public int HVorgangsArtWartung { get; set; }
    public int HBezugsArtWartung1 { get; set; }
    public int HBezugsArtWartung2 { get; set; }
  }

  /// <summary>
  /// fkArchivHeader is a plain nullable int; no relation to ArchivHeader is declared, so any link
  /// rests only on the stored values.
  /// </summary>
  [SugarTable("ArchivRelations")]
  public class ArchivRelations
  {
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int ID { get; set; }
    public int? fkArchivHeader { get; set; }
    public int? BezugsArt { get; set; }
    public string BezugsNr { get; set; }
    public string? BezugsBemerkung { get; set; }
    public string? GeaendertVon { get; set; }
    public DateTime? GeaendertAm { get; set; }
    public string? ErstelltVon { get; set; }
    public DateTime? ErstelltAm { get; set; }
    public int BezugsArtWartung { get; set; }
  }

  /// <summary>
  /// KtoNr, BLZ and BankName are the text columns declared without '?'; ID is key and identity as
  /// in the archive tables.
  /// </summary>
  [SugarTable("BankVerbindungen")]
  public class BankVerbindungen
  {
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int ID { get; set; }
    public string KtoNr { get; set; }
    public string? KtoBezeichnung { get; set; }
    public string BLZ { get; set; }
    public string BankName { get; set; }
    public string? BankOrt { get; set; }
    public string? IBAN { get; set; }
    public string? BIC { get; set; }
    public string? ErfasstDurch { get; set; }
    public DateTime? ErfasstAm { get; set; }
    public string? GeaendertDurch { get; set; }
    public DateTime? GeaendertAm { get; set; }
    public short? DefaultAbbuchKto { get; set; }
  }
}
