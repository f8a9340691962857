/*
 * Maps the Lieferung table to SqlSugar, keyed by the string LieferKey. Its BestKey and BestellNr
 * hold values that match the BestellPos and Bestellung keys by name, but no relation is declared.
 */
using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Auflistung aller Lieferungen
    /// </summary>
    [SugarTable("Lieferung")]
    public class Lieferung
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Lieferung()
        {
        }
        [SugarColumn(IsPrimaryKey = true)]
        public string LieferKey { get; set; }
        public string BestKey { get; set; }
        public string BestellNr { get; set; }
        public string LSNr { get; set; }
        public DateTime? LSDatum { get; set; }
        /// <summary>
        /// LieferMenge is float?, like BestellPos.BestMenge, while RechWert and RechRohstWert are
        /// double?. Comparing delivered and ordered quantities therefore works in float precision
        /// unless the values are converted.
        /// </summary>
        public float? LieferMenge { get; set; }
        public string Bemerkung { get; set; }
        public short? BuchungsMK { get; set; }
        public string BuchungAuf { get; set; }
        public string ErfasstDurch { get; set; }
        public DateTime? ErfasstAm { get; set; }
        public byte[] upsize_ts { get; set; }
        public double? RechWert { get; set; }
        public double? RechRohstWert { get; set; }
        public DateTime? GeprueftAm { get; set; }
        public string GeprueftDurch { get; set; }
        public DateTime? RechDatum { get; set; }
        public string RechNr { get; set; }
        /// <summary>
        /// KVDatum is a string, not DateTime?, so SqlSugar returns its stored text unparsed.
        /// </summary>
        public string KVDatum { get; set; }
        public string InfoFeld { get; set; }
        public bool? ERBChecked { get; set; }
        public string SerienNrGUID { get; set; }
    }
}
