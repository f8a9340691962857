using SqlSugar;

namespace EinkaufsMonitor.BL.Data.KWP.Types;

/// <summary>
/// Zahlungen EB
/// </summary>
[SugarTable("rebZahlung")]
public class rebZahlung
{
    /// <summary>
    /// Laufende Nummer für Zahlung
    /// </summary>
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int pkZahlung { get; set; }

    /// <summary>
    /// Fremdschlüssel Eingangsrechnung
    /// </summary>
    public int? fkER { get; set; }

    /// <summary>
    /// Zahlungszeilennummer falls bei einer Rechnung mehr Zahlungen anfallen
    /// </summary>
    public int? ZahlungZeilenNr { get; set; }

    /// <summary>
    /// Betragsnetto der Zeile
    /// </summary>
    public decimal? Betrag { get; set; }

    /// <summary>
    /// Zu zahlender Betrag nach evtl. Skontoabzug
    /// </summary>
    public decimal? Zahlbetrag { get; set; }

    /// <summary>
    /// Errechneter Skontobetrag in Euro. Kann im Bezahlvorgang manuell überschrieben werden.
    /// </summary>
    public decimal? Skonto { get; set; }

    /// <summary>
    /// Sonstiger Nachlass in Euro. Kann im Bezahlvorgang manuell überschrieben werden.
    /// </summary>
    public decimal? Nachlass { get; set; }

    /// <summary>
    /// Wurde dieser Vorgang schon vom Auftraggeber zur Bezahlung freigegeben (Ja/Nein)
    /// </summary>
    public bool? freigegeben { get; set; }

    /// <summary>
    /// Datum wann der Vorgang frigegeben wurde
    /// </summary>
    public DateTime? freigegebenAm { get; set; }

    /// <summary>
    /// Watsendnummer des Users der die Zahlung freigegeben hat
    /// </summary>
    public string? freigegebenDurch { get; set; }

    /// <summary>
    /// Wurde der Vorgang schon bezahlt (Ja/Nein)
    /// </summary>
    public bool? bezahlt { get; set; }

    /// <summary>
    /// Datum wann der Vorgang bezahlt wurde
    /// </summary>
    public DateTime? bezahltAm { get; set; }

    /// <summary>
    /// Watsendnummer des Users der den Vorgang bezahlt hat
    /// </summary>
    public string? bezahltDurch { get; set; }

    /// <summary>
    /// Fremdschlüssel Zahlart
    /// </summary>
    public int? fkZahlungart { get; set; }

    /// <summary>
    /// Fremdschlüssel zur Bank des Auftragnehmers von der die Bezahlung kommt
    /// </summary>
    public int? fkBankVon { get; set; }

    /// <summary>
    /// Bankleitzahl
    /// </summary>
    public string? BLZVon { get; set; }

    /// <summary>
    /// Name der Bank
    /// </summary>
    public string? BankVon { get; set; }

    /// <summary>
    /// Kontonummer
    /// </summary>
    public string? KontoVon { get; set; }

    /// <summary>
    /// Fremdschlüssel zur Bank des Auftragnehmers auf die die Bezahlung geht
    /// </summary>
    public int? fkBankAuf { get; set; }

    /// <summary>
    /// Bankleitzahl
    /// </summary>
    public string? BLZAuf { get; set; }

    /// <summary>
    /// Name der Bank
    /// </summary>
    public string? BankAuf { get; set; }

    /// <summary>
    /// Kontonummer
    /// </summary>
    public string? KontoAuf { get; set; }
}
