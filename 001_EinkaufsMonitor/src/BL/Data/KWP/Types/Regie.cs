using SqlSugar;

namespace EinkaufsMonitor.BL.Data.KWP.Types;

/// <summary>
/// Zur Verwendung von Daten aus der Tabelle "Regie" in KWP
/// </summary>
[SugarTable("Regie")]
public class Regie
{
    /// <summary>
    /// Project number (Account number)
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public string? ProjNr { get; set; }

    /// <summary>
    /// Record's date
    /// </summary>
    public DateTime? ProjAnlage { get; set; }

    /// <summary>
    /// Chargeable func is possible (??)
    /// </summary>
    public string? PreisKZ { get; set; }

    /// <summary>
    /// Project description
    /// </summary>
    public string? ProjBezeichnung { get; set; }

    /// <summary>
    /// Bill to (selbstfakturierende Firma)
    /// </summary>
    public string? ProjAdr { get; set; }

    /// <summary>
    /// Invoice to (Rechnungsempfänger)
    /// </summary>
    public string? RechAdr { get; set; }

    /// <summary>
    /// ?? (evtl. mehrfach Anhängen)
    /// </summary>
    public double? AbtNr { get; set; }

    /// <summary>
    /// ?? (evtl. mehrfach Anhängen)
    /// </summary>
    public string? ZuProjNr { get; set; }

    /// <summary>
    /// Client order number falls bei Hauptprojektanlage bereit ausgefüllt
    /// </summary>
    public string? AuftragsNr { get; set; }

    /// <summary>
    /// ??
    /// </summary>
    public string? eCheck { get; set; }

    /// <summary>
    /// Information-Field ??
    /// </summary>
    public string? Info1 { get; set; }

    /// <summary>
    /// Information-Field ??
    /// </summary>
    public string? Info2 { get; set; }

    /// <summary>
    /// Information-Field ??
    /// </summary>
    public string? Info3 { get; set; }

    /// <summary>
    /// Wer macht das Projekt, AN-Adr, wenn 1111 dann Bitte AP-Liste konsultieren
    /// </summary>
    public string? SachBearb { get; set; }

    /// <summary>
    /// Standard = S, Störung = M, Schaden = W
    /// </summary>
    public string? Kategorie { get; set; }

    /// <summary>
    /// BuchhaltungsStatus: 10=Neu, 20=Down.IN, 30=AN-U./.LI-U.; 40=LI-U. gebucht; 50=Up.OUT; 60=LI-U. an AG gesendet; 99=archiviert
    /// </summary>
    public int? BAuftragStatus { get; set; }

    /// <summary>
    /// Kann der Zahlungsfrei gegeben werden?(0=Nein, 1=AUFM-Rechnung Wartet auf Freigabe, 2=Freigeben und versenden)
    /// </summary>
    public int? AuftragStatus { get; set; }

    /// <summary>
    /// Auftragsstatus nach Aviso (Rechnungsfrei, erhalten von uns)
    /// </summary>
    public int? AAuftragStatus { get; set; }

    /// <summary>
    /// Project created by (user)
    /// </summary>
    public string? Createuser { get; set; }

    /// <summary>
    /// Project created at (datetime)
    /// </summary>
    public DateTime? Createdate { get; set; }

    /// <summary>
    /// Last change by (user)
    /// </summary>
    public string? Edituser { get; set; }

    /// <summary>
    /// Last change at (datetime)
    /// </summary>
    public DateTime? Editdate { get; set; }

    /// <summary>
    /// Falls dieses Projekt der Abrechnung dient Rechnungsnummer
    /// </summary>
    public string? RechnungNr { get; set; }

    /// <summary>
    /// Qualification (??)
    /// </summary>
    public string? Qualifikation { get; set; }

    /// <summary>
    /// Unique-key for offline sync (fpr Handhelds)
    /// </summary>
    [SugarColumn(IsOnlyIgnoreInsert = true, IsOnlyIgnoreUpdate = true)]
    public byte[]? Offline_Sync_Id { get; set; }

    /// <summary>
    /// ??
    /// </summary>
    public string? Benutzer1 { get; set; }

    /// <summary>
    /// Falls diese Regie einem EB-Auftrag angehängt ist wird hier die fkErb für das Monitoring hinterlegt.
    /// Verweis auf die Tabelle rebEinRechnung
    /// <example>pkER</example>
    /// Versuch so besser stabil in KWP.
    /// </summary>
    public int? Kondition { get; set; }

    /// <summary>
    /// Nullable string column mapped by its property name; SqlSugar writes null when no collective
    /// invoice number is set.
    /// </summary>
    public string? Sammelrechnungsnummer { get; set; }

    /// <summary>
    /// Nullable and mapped by name like the other unattributed columns; no length limit is checked
    /// here, so the column's own limit applies on insert and update.
    /// </summary>
    public string? AnlagenNummer { get; set; }

    /// <summary>
    /// Unlike Offline_Sync_Id, this column is included in both insert and update, so setting it to
    /// null clears the stored value.
    /// </summary>
    public string? HerkunftInfos { get; set; }

    /// <summary>
    /// Detailbeschreibung
    /// </summary>
    public string? Detailbeschreibung { get; set; }
}
