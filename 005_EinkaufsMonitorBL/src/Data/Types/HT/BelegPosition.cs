/*
 * Defines one line item of a Beleg as a SqlSugar entity, stored in table BelegPosition and linked
 * to its Beleg through BelegId. Most fields take the supplier's line data: article numbers, texts,
 * discounts, quantities, prices and VAT. A few fields hold matching state: EffektiveMenge,
 * BstLagerGebucht, AbgleichStatus and BestKey. BestellungAbgleichEintrag uses this type as
 * UglPosition and has a Status of the same PositionAbgleichStatus type as AbgleichStatus.
 */
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.HT
{
    /// <summary>
    /// SqlSugar replaces {table} with the table name. The last argument false makes the BelegId
    /// index non-unique, since one Beleg has many positions.
    /// </summary>
    [SqlSugar.SugarIndex("{table}_index_BelegId", nameof(BelegId), OrderByType.Asc, false)]
    [SqlSugar.SugarTable($"BelegPosition", $"BelegPosition", IsDisabledDelete = true)]
    public class BelegPosition : Base
    {
        /// <summary>
        /// Foreign key to the owning Beleg; it is not marked nullable, so every position belongs to
        /// one Beleg.
        /// </summary>
        public Guid BelegId { get; set; }
       
        public PositionsArt PositionsArt { get; set; }

        /// <summary>
        /// IsNullable affects only the database column. Because the property defaults to
        /// string.Empty or 0, new rows are written with values rather than NULL.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public string ArtikelNummerLieferant { get; set; } = string.Empty; // Artikelnummer Lieferant

        /// <summary>
        /// A decimal rather than an integer, so position numbers with fractional parts can be
        /// stored.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal PositionsNummerLieferant { get; set; } = 0; // Position Lieferant

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string ArtikelNummerKunde { get; set; } = string.Empty; // ArtikelNummer Kunde

        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal PositionsNummerKunde { get; set; } = 0;  // Position Kunde

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string ArtikelName { get; set; } = string.Empty;  // Artikelname

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string ArtikelBeschreibung1 { get; set; } = string.Empty;  // Artikelbeschreibung1

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string ArtikelBeschreibung2 { get; set; } = string.Empty;  // Artikelbeschreibung2

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string Infotext1 { get; set; } = string.Empty; // Infotext1

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string Infotext2 { get; set; } = string.Empty; // Infotext2

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string Infotext3 { get; set; } = string.Empty; // Infotext3

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string LeistungsVerzeichnisNummer { get; set; } = string.Empty; // LV Nummer

        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal Rabatt1 { get; set; } = 0; // Rabatt1

        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal Rabatt2 { get; set; } = 0; // Rabatt2

        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal ZuschlagTagespreis { get; set; } = 0; // Zuschlag Tagespreis

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string PositionsKennzeichen { get; set; } = string.Empty; // Positions-Kennzeichen

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string PositionsTyp { get; set; } = string.Empty; // Positions-Typ

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string TechnischeKlaerung { get; set; } = string.Empty; // technische Klärung

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string LagerKennzeichen { get; set; } = string.Empty; // Lagerkennz.

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string Abschlagskennzeichen { get; set; } = string.Empty; // Abschlagskennzeichen

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string Mengeneinheit { get; set; } = string.Empty; // Mengeneinheit

        /// <summary>
        /// Quantity as the document gives it; EffektiveMenge below is the separate, optional
        /// adjusted quantity.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal Menge { get; set; } = 0.0m; // Menge

        /// <summary>
        /// The quantity that the unit price refers to; NettoBetragEinzelpreisJePE is the price per
        /// this many units.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal PreiseinheitMenge { get; set; } = 0.0m; // Preiseinheitsmenge

        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal NettoBetragGesamt { get; set; } = 0.0m; // Nettobetrag Gesamt

        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal NettoBetragEinzelpreisJePE { get; set; } = 0.0m; // Nettobetrag Einzelpreis je Einzelpreis-einheit

        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal MwStProzent { get; set; } = 0.0m; // MwSt.-Prozentsatz

        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal MwStBetrag { get; set; } = 0.0m; // MwSt.- Betrag
       
        [SqlSugar.SugarColumn(IsNullable = true)]
        public string Zuschlagstyp { get; set; } = string.Empty; // Art des Zuschlags

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string Zuschlagbezeichnung { get; set; } = string.Empty; // Zuschlagsbezeichnung

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string LieferscheinNummer { get; set; } = string.Empty; // Lieferschein-Nummer

        /// <summary>
        /// Unlike Menge it defaults to null rather than 0, so an unset value can be told apart from
        /// a quantity of zero.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public decimal? EffektiveMenge { get; set; } = null;

        /// <summary>
        /// A per-position flag, separate from the Beleg-level KwpBstLagerGebucht status key that is
        /// set through KwpBelegExtensions.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public bool BstLagerGebucht { get; set; } = false; // Flag ob Artikel ins Bestelllager gebucht wurde
        
        /// <summary>
        /// Has no initializer, so a new position starts with the enum's default value.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public PositionAbgleichStatus AbgleichStatus { get; set; } // Abgleichstatus

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string BestKey { get; set; } = string.Empty; // Link zwischen UGL-Pos und KWP-Vorlieferung via BestKey (aus BestKey-übername bei Datenübernahme befüllt)
    }
}
