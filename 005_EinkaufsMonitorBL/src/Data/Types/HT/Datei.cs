using SolmeRo.CommonBL.Data.Types;
using SqlSugar;


namespace EinkaufsMonitorBL.Data.Types.HT
{
    /// <summary>
    /// Files are looked up by document, hence the same non-unique BelegId index as on positions.
    /// </summary>
    [SqlSugar.SugarIndex("{table}_index_BelegId", nameof(BelegId), OrderByType.Asc, false)]
    [SqlSugar.SugarTable($"Datei", $"Datei", IsDisabledDelete = true)]
    public class Datei : Base
    {
        public Guid BelegId { get; set; }

        /// <summary>
        /// Byte arrays are stored as a blob column; null means no content was kept.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, IsArray = true)]  // IsBlob automat aktiviert wenn Type byte[]
        public byte[]? DateiDaten { get; set; }

        [SqlSugar.SugarColumn(IsNullable = true)]
        public string? DateiTyp { get; set; }  // UGL | ZUGFeRD | XRechnung | PDF | XRechnung_PDF (Audit-Feld, Format der eingelesenen Quelldatei)

        [SqlSugar.SugarColumn(IsNullable = true)]
        public DateiKategorie? Kategorie { get; set; }  // Fachliche Entscheidungsgrundlage fuer Abgleich/HZAUF/Archiv

        /// <summary>
        /// Null for rows written before the hash was filled; compare hashes only when both sides
        /// are set.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public byte[]? FileHash { get; set; }  // Hash der Nutzinhalt-Datei; Nachgeführt Mantis 3950

        /// Effektive Kategorie, mit Fallback auf DateiTyp für Datensätze vor Mantis 3872 (Kategorie noch nicht gesetzt).
        [SqlSugar.SugarColumn(IsIgnore = true)]
        public DateiKategorie EffektiveKategorie => Kategorie ?? DateiKategorieHelper.FromDateiTyp(DateiTyp);
    }

    /// <summary>
    /// Maps the stored file-type text onto a category for rows that have no category of their own.
    /// </summary>
    public static class DateiKategorieHelper
    {
        /// Leitet die Kategorie für schon gespeicherte Alt-Dateien ohne Kategorie-Feld ab.  Nicht für Neu-Dateien erlaubt,
        /// die Neu-Pfade garantieren Kategorie.
        public static DateiKategorie FromDateiTyp(string? dateiTyp)
        {
            // Null, empty or blank type falls back to a viewing document rather than failing.
            if (string.IsNullOrWhiteSpace(dateiTyp))
                return DateiKategorie.Anschauungsdokument;
            // Matching ignores case and surrounding spaces, so " zugferd " maps the same as
            // "ZUGFeRD".
            switch (dateiTyp.Trim().ToUpperInvariant())
            {
                case "UGL":
                case "XRECHNUNG":
                    return DateiKategorie.StrukturierteDaten;
                case "ZUGFERD":
                    return DateiKategorie.BeidesKombiniert;
                case "PDF":
                case "XRECHNUNG_PDF":
                    return DateiKategorie.Anschauungsdokument;
                // Unknown types are treated as viewing documents, so they never feed structured
                // matching.
                default:
                    return DateiKategorie.Anschauungsdokument;
            }
        }
    }
}
