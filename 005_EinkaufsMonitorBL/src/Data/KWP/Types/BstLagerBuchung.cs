/*
 * Maps each row of BstLagerBuchung to a SqlSugar entity with a database-generated long ID.
 * ProjektBeleg, ProjNr and BelegNr repeat values from the BstLagerBeleg head row. Every quantity
 * and price column here is decimal?, unlike the float and double amounts in BestellPos and
 * Lieferung.
 */
using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Auflistung aller BstLagerBuchungen
    /// </summary>
    [SugarTable("BstLagerBuchung")]
    public class BstLagerBuchung
    {
        /// <summary>
        /// IsIdentity makes the database assign ID, so SqlSugar leaves it out of inserts. A new
        /// object's ID stays 0 until the generated value is read back.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true,IsIdentity = true)]
        public long ID { get; set; }
        public string ProjektBeleg { get; set; }
        public string ProjNr { get; set; }
        public string BelegNr { get; set; }
        public string Titel { get; set; }
        public string PosNr { get; set; }
        public string UPosNr { get; set; }
        public string PosKey { get; set; }
        public string Katalog { get; set; }
        public string ArtNr { get; set; }
        public string Kurztext1 { get; set; }
        public string Kurztext2 { get; set; }
        public string BemerkungIntern { get; set; }
        public string LagerNr { get; set; }
        public string HerkunftPosKey { get; set; }
        public string SerienNrGUID { get; set; }
        public string PosBebuchLagerOrt { get; set; }
        public string FremdbelegBstlg { get; set; }
        /// <summary>
        /// KoArt is short? here, int? in BestellPos and a string in Projekt, so comparing the field
        /// across these classes needs a conversion.
        /// </summary>
        public short? KoArt { get; set; }
        public string MengenEinh { get; set; }
        public decimal? Menge { get; set; }
        public DateTime? CheckDate { get; set; }
        public int? PreisEH { get; set; }
        public decimal? NettoMatpEH { get; set; }
        public decimal? NettoRohstpEH { get; set; }
        public decimal? NettoMat { get; set; }
        public decimal? NettoRohst { get; set; }
        public decimal? NettoPreis { get; set; }
        public decimal? BruttoPrs { get; set; }
        public DateTime? DatumErfasst { get; set; }
        public string UserErfasst { get; set; }
        public DateTime? DatumAenderung { get; set; }
        public string UserAenderung { get; set; }
        public string InRegieUebernommen { get; set; }
        public string MMInfo { get; set; }
        public DateTime? DatumBuchung { get; set; }
        public string Herkunft { get; set; }
    }
}
