using SqlSugar;

namespace SolmeRo.Common.Data.Types;

/// <summary>
/// Datenbank-Objekt zur Speicherung von Lizenzinformationen.
/// Verwendet SqlSugar-Attribute, um bestimmte Spalten-Eigenschaften zu definieren.
/// </summary>
public class LicenseDb : Base
{
    /// <summary>
    /// Eindeutige Identifikationsnummer des Lizenzobjekts.
    /// </summary>
    public Guid LicenseId { get; set; }

    /// <summary>
    /// XML-Kodierung der eigentlichen Lizenz-Daten (bis zu 8192 Zeichen).
    /// </summary>
    [SugarColumn(Length = 8192, IsNullable = true)]
    public string LicenseXml { get; set; }

    /// <summary>
    /// Datum, bis zu dem die Lizenz gültig ist (Ablaufdatum).
    /// </summary>
    public DateTime ExpirationDate { get; set; }

}
