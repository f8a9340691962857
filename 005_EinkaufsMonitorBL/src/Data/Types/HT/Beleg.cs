/*
 * Describes a stored purchasing document (Beleg) as one SqlSugar table row, together with the
 * small types around it. Position, file and file-list data sit in ignored properties and are never
 * written with the row, so whoever loads or saves a Beleg must fill or persist them separately.
 * The three address-supplement lists are stored as JSON text inside the row, each item an
 * Adresszusatz pair. BelegArtHandler is independent of the row and turns a BelegArt enum value
 * into its short text code.
 */
using SolmeRo.CommonBL.Data.Types;
using Serilog;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.HT
{
    /// <summary>
    /// All indexes are non-unique, ascending and single-column. SqlSugar replaces {table} with the
    /// table name. The table attribute sets IsDisabledDelete, so SqlSugar's code-first sync will
    /// not drop columns that are removed from this class.
    /// </summary>
    [SugarIndex("{table}_index_BelegArt", "BelegArt", OrderByType.Asc, false)]
    [SugarIndex("{table}_index_BelegNummer", "BelegNummer", OrderByType.Asc, false)]
    [SugarIndex("{table}_index_BestellNummer", "BelegNummer", OrderByType.Asc, false)]
    [SugarIndex("{table}_index_ProjektNummer", "ProjektNummer", OrderByType.Asc, false)]
    [SugarIndex("{table}_index_VorgangsNummer", "VorgangsNummer", OrderByType.Asc, false)]
    [SugarIndex("{table}_index_BelegDatum", "BelegDatum", OrderByType.Asc, false)]
    [SugarIndex("{table}_index_KundenauftragsNummer", "KundenauftragsNummer", OrderByType.Asc, false)]
    [SugarIndex("{table}_index_KundenauftragsText", "KundenauftragsText", OrderByType.Asc, false)]
    [SugarIndex("{table}_index_DateiNameNeu", "DateiNameNeu", OrderByType.Asc, false)]
    [SugarTable("Beleg", "Beleg", IsDisabledDelete = true)]
    public class Beleg : Base
    {
        /// <summary>
        /// Ignored properties are not columns: they stay null after a query until the caller
        /// assigns them, and saving a Beleg does not save them.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public List<BelegPosition> Positionen { get; set; }
        [SugarColumn(IsIgnore = true)]
        public Datei Datei { get; set; }
        [SugarColumn(IsIgnore = true)]
        public List<Datei> Dateien { get; set; }
        /// <summary>
        /// Unlike most text fields here, Mandant has no initializer, so it is null until assigned.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Mandant { get; set; } 
        [SugarColumn(IsNullable = true)]
        public string BelegNummer { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string BestellNummer { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string ProjektNummer { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string VorgangsNummer { get; set; } = string.Empty;
        /// <summary>
        /// BelegArt is kept as plain text rather than as the enum, and is null until set.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string BelegArt { get; set; }
        [SugarColumn(IsNullable = true)]
        public string Kommision { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string Waehrung { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public bool? BelegVonLieferant { get; set; }
        /// <summary>
        /// The column allows NULL, but the property is a plain DateTime, so an unset value in
        /// memory is DateTime.MinValue.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime BelegDatum { get; set; }
        [SugarColumn(IsNullable = true)]
        public DateTime? LieferDatum { get; set; }
        [SugarColumn(IsNullable = true)]
        public DateTime? BestellDatum { get; set; }
        [SugarColumn(IsNullable = true)]
        public DateTime? FaelligkeitsDatum { get; set; }
        [SugarColumn(IsNullable = true)]
        public bool? Komplett { get; set; }
        [SugarColumn(IsNullable = true)]
        public string KundenNummer { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string KundenauftragsNummer { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string KundenauftragsText { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string KundenName1 { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string KundenName2 { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string KundenName3 { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string Besteller { get; set; } = string.Empty;
        /// <summary>
        /// The three totals are non-nullable decimals and default to 0 when not assigned.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public decimal BruttoGesamtBetrag { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal NettoGesamtBetrag { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal MwStGesamtBetrag { get; set; }
        /// <summary>
        /// Discount data comes in two optional tiers, each with an amount, a percent and a date.
        /// Every part is nullable, so a missing tier stays null instead of 0.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public decimal? SkontoBasis { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? SkontoBetrag1 { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? SkontoProzent1 { get; set; }
        [SugarColumn(IsNullable = true)]
        public DateTime? SkontoDatum1 { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? SkontoBetrag2 { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? SkontoProzent2 { get; set; }
        [SugarColumn(IsNullable = true)]
        public DateTime? SkontoDatum2 { get; set; }
        [SugarColumn(IsNullable = true)]
        public bool? Abbuchung { get; set; }
        [SugarColumn(IsNullable = true)]
        public string KundenAdressePLZ { get; set; }
        [SugarColumn(IsNullable = true)]
        public string KundenAdresseOrt { get; set; }
        [SugarColumn(IsNullable = true)]	
        public string KundenAdresseStrasse { get; set; }
        /// <summary>
        /// IsJson makes SqlSugar serialize the whole list into one text column of length 8192. A
        /// long list of supplements must fit within that length when serialized.
        /// </summary>
        [SugarColumn(IsJson = true, Length = 8192, IsNullable = true)]
        public List<Adresszusatz> KundenAdresseZusatzJson { get; set; }
        [SugarColumn(IsNullable = true)]
        public string LieferAdressePLZ { get; set; }
        [SugarColumn(IsNullable = true)]
        public string LieferAdresseOrt { get; set; }
        [SugarColumn(IsNullable = true)]            
        public string LieferAdresseStrasse { get; set; }
        [SugarColumn(IsNullable = true)]	
        public string LieferAdresseName1 { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]	
        public string LieferAdresseName2 { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]	
        public string LieferAdresseName3 { get; set; } = string.Empty;
        [SugarColumn(IsJson = true, Length = 8192, IsNullable = true)]
        public List<Adresszusatz> LieferAdresseZusatzJson { get; set; }
        [SugarColumn(IsNullable = true)]
        public string LieferantenNummer { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string LieferantKatalogName { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]	
        public string LieferantAdressKuerzel { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]	
        public string LieferantName1 { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]	
        public string LieferantName2 { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]	
        public string LieferantName3 { get; set; } = string.Empty;
        [SugarColumn(IsNullable = true)]
        public string LieferantAdressePLZ { get; set; }
        [SugarColumn(IsNullable = true)]
        public string LieferantAdresseOrt { get; set; }
        [SugarColumn(IsNullable = true)]	
        public string LieferantAdresseStrasse { get; set; }
        [SugarColumn(IsNullable = true)]	
        public string LieferantUsStId { get; set; }
        [SugarColumn(IsJson = true, Length = 8192, IsNullable = true)]
        public List<Adresszusatz> LieferantAdresseZusatzJson { get; set; }
        [SugarColumn(IsNullable = true)]
        public string DateiNameNeu { get; set; }
        [SugarColumn(IsNullable = true)]
        public string DateiNameOriginal { get; set; }
        [SugarColumn(IsNullable = true)]	
        public string Sachbearbeiter { get; set; } = string.Empty;
        /// <summary>
        /// StatusJson is stored as a raw string, not with IsJson, so callers serialize and parse
        /// its content themselves.
        /// </summary>
        [SugarColumn(IsNullable = true, Length = 8192)]
        public string StatusJson { get; set; }
        [SugarColumn(IsNullable = true, Length = 8192)]
        public string Info { get; set; }
        [SugarColumn(IsNullable = true)]
        public bool? PruefungKomplett { get; set; }
        /// <summary>
        /// KeinePruefung is non-nullable and defaults to false, while PruefungKomplett next to it
        /// can be null.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool KeinePruefung { get; set; }
        /// <summary>
        /// EingangStatus defaults to 0 when not assigned.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int EingangStatus { get; set; }
        /// <summary>
        /// FileHash is stored as a binary value and is null when no hash was set.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public byte[] FileHash { get; set; }
        [SugarColumn(IsNullable = true)]
        public string ExterneAuftragsNummer { get; set; }
        [SugarColumn(IsNullable = true)]
        public string ReferenzBeleg { get; set; }
    }
    /// <summary>
    /// Label and value pair that is serialized into the JSON address-supplement columns of Beleg.
    /// </summary>
    public class Adresszusatz
    {
        public string Bezeichnung { get; set; }
        public string Inhalt { get; set; }
    }
    /// <summary>
    /// Maps BelegArt enum values to short codes. There is no reverse lookup.
    /// </summary>
    public static class BelegArtHandler
    {
        /// <summary>
        /// The table is static and shared by all callers. The code strings are what FromBelegArt
        /// returns.
        /// </summary>
        private static Dictionary<BelegArt, string> belegArtListe = new()
        {
            {BelegArt.Unbekannt,"UNBEKANNT"},
            {BelegArt.Rechnung,"RNG"},
            {BelegArt.Gutschrift,"GS"},
            {BelegArt.Anfrage_AN,"AN"},
            {BelegArt.Preisangebot_PA,"PA"},
            {BelegArt.Bestellung_BE,"BE"},
            {BelegArt.Eingangsbestaetigung_OR,"OR"},
            {BelegArt.Auftragsbestätigung_AB,"AB"},
            {BelegArt.Lieferavis_LS,"LS"},
            {BelegArt.Lieferschein_LF,"LF"},
            {BelegArt.Abrufauftrag_TB,"TB"},
            {BelegArt.AntwortAbrufauftrag_AA,"AA"},
            {BelegArt.AbrufAusAbrufauftrag_A0,"A0"},
            {BelegArt.AbrufAusPreisangebot_A1,"A1"},
            {BelegArt.AbrufauftragAusAngebot_A2,"A2"},
            {BelegArt.Preisreferenz_Projekt,"PRP"},
            {BelegArt.Preisreferenz_Lieferant,"PRL"}
        };

        /// <summary>
        /// For example, BelegArt.Gutschrift yields "GS". An enum value cast from a number that has
        /// no entry falls back to the Unbekannt code, "UNBEKANNT".
        /// </summary>
        public static string FromBelegArt(BelegArt belegArt)
        {
            // The fallback reads the Unbekannt entry through the indexer, so that key must stay in
            // the table or the fallback throws KeyNotFoundException.
            if (belegArtListe.ContainsKey(belegArt))
                return belegArtListe[belegArt];
            return belegArtListe[BelegArt.Unbekannt];
        }
    }
}
