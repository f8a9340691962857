/*
 * Maps the Bestellung table to a SqlSugar entity keyed by the string BestellNr, which BestellPos
 * and Lieferung rows repeat in their own BestellNr column. Every other property binds by name to a
 * column. Every value-type property is nullable, so a NULL in the database comes back as null
 * rather than as 0, false or a default date.
 */
using SqlSugar;
using System;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Auflistung aller Bestellungen
    /// </summary>
    [SugarTable("Bestellung")]
    public class Bestellung
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Bestellung()
        {

        }
        /// <summary>
        /// Bestellung/Angebot
        /// </summary> 
        [SugarColumn(IsPrimaryKey = true)]
        public string BestellNr { get; set; }
        /// <summary>
        /// BestellAdr, KomAdr and LieferAdr are plain strings, and this class resolves none of them
        /// to an address record.
        /// </summary>
        public string BestellAdr { get; set; }
        public string LieferArt { get; set; }
        public DateTime? LieferTermin { get; set; }
        public string SachBearb { get; set; }
        public int? BestellFortschritt { get; set; }
        public DateTime? BestellungGedruckt { get; set; }
        public string KomAdr { get; set; }
        public string KomZusatz { get; set; }
        public string KomStr { get; set; }
        public string KomPlz { get; set; }
        public string KomOrt { get; set; }
        public string LieferAdr { get; set; }
        public string LieferStr { get; set; }
        public string LieferPlz { get; set; }
        public string LieferOrt { get; set; }
        public string LieferHinweis { get; set; }
        public string DelNotizen { get; set; }
        public byte[] upsize_ts { get; set; }
        public int? BestellArt { get; set; }
        public string LieferTerminInfo { get; set; }
        public string LieferZusatz { get; set; }
        public string UserCreate { get; set; }
        public string UserEdit { get; set; }
        public DateTime? DateCreate { get; set; }
        public DateTime? DateEdit { get; set; }
        public string Info1 { get; set; }
        public string Info2 { get; set; }
        public string Info3 { get; set; }
        public string Info2WFlow { get; set; }
        /// <summary>
        /// KonditionsNr is short? and AbteilungsNr is int?, while Projekt stores AbtNr as double?,
        /// so matching an order to a project by that number needs a conversion.
        /// </summary>
        public short? KonditionsNr { get; set; }
        public int? AbteilungsNr { get; set; }
        public string Kategorie { get; set; }
        public string RetourenBezugNr { get; set; }
        public short? RetourenBezugKennung { get; set; }
        public string AngebotsNrGH { get; set; }
        public string AuftragsBestNrGH { get; set; }
        public int? UebertragungsArt { get; set; }
        public int? fkIDBedarfsmeldung { get; set; }
        public string AbrufVereinbarungNr { get; set; }
        public string VorgangAnsprPartner { get; set; }
        public string KomName { get; set; }
        public string LieferName { get; set; }
        public string VorgangsNr2 { get; set; }
        public string AnsprPartner { get; set; }
        public DateTime? LieferTerminBestaetigt { get; set; }
        public string Endetext { get; set; }
        /// <summary>
        /// SummeBestellWert is a stored decimal. Nothing in this class derives it from the
        /// positions, so it is read and written exactly as given.
        /// </summary>
        public decimal? SummeBestellWert { get; set; }
        /// <summary>
        /// The three Ansprechpartner ids are long?, unlike the int? and short? numbers elsewhere in
        /// the class, so a variable receiving them must be able to hold a long.
        /// </summary>
        public long? BestellAnsprechpartnerId { get; set; }
        public long? KomAnsprechpartnerId { get; set; }
        public long? LieferAnsprechpartnerId { get; set; }
        public string BestellAnsprechpartnerZusatz { get; set; }
        public string KomAnsprechpartnerZusatz { get; set; }
        public string LieferAnsprechpartnerZusatz { get; set; }
        public string Bezeichnung { get; set; }
        public short? Anlagenart { get; set; }
        public string VorgangsNr {  get; set; }
    }
}
