/*
 * Maps one row of the BestellPos table to a SqlSugar entity, and each public property binds to the
 * column of the same name. The class holds data only. Its BestellNr value matches a Bestellung key
 * by name, and Lieferung rows repeat its BestKey, but no relation is declared, so a join has to be
 * written in the query itself.
 */
using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Auflistung aller BestellPos
    /// </summary>
    [SugarTable("BestellPos")]
    public class BestellPos
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public BestellPos()
		{
		}
        /// <summary>
        /// BestKey is a string key with no identity flag, so the database does not generate it. The
        /// caller must set it before an insert, and SqlSugar updates and deletes of an entity match
        /// rows on it.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string BestKey { get; set; }
        public int? BestLfdNr { get; set; }
        public string BestellNr { get; set; }
        public string ProjNr { get; set; }
        public string PosTitel { get; set; }
        public string PosNr { get; set; }
        public string PosUNr { get; set; }
        public string ArtKat { get; set; }
        public string ArtNr { get; set; }
        public string sArtKat { get; set; }
        public string sArtNr { get; set; }
        /// <summary>
        /// BestMenge is float?, while BestAbrufMenge further down is double?. Comparing the two
        /// widens the float, which can show small rounding differences.
        /// </summary>
        public float? BestMenge { get; set; }
        public string Einheit { get; set; }
        public decimal? NettoEP { get; set; }
        public decimal? RohstAnteil { get; set; }
        public string Zuschlagssatz { get; set; }
        public DateTime? RueckGeliefertAm { get; set; }
        public bool? Konv2Euro { get; set; }
        public byte[] upsize_ts { get; set; }
        public int? PreisEH { get; set; }
        public string PosKey { get; set; }
        public string ArtLText { get; set; }
        public decimal? NNettoEP { get; set; }
        public float? Rabatt1 { get; set; }
        public float? Rabatt2 { get; set; }
        public float? Rabatt3 { get; set; }
        public string RabattMemo1 { get; set; }
        public string RabattMemo2 { get; set; }
        public string RabattMemo3 { get; set; }
        public int? Status { get; set; }
        public string UserCreate { get; set; }
        public string UserEdit { get; set; }
        public DateTime? DateCreate { get; set; }
        public DateTime? DateEdit { get; set; }
        public string ZusatzText { get; set; }
        public int? KoArt { get; set; }
        public double? BestAbrufMenge { get; set; }
        public string PosNrGH { get; set; }
        public string PosUNrGH { get; set; }
        public string AbrufVereinbarungPosKey { get; set; }
        public string ArtText1 { get; set; }
        public string PosSaKZ { get; set; }
        public string PosSaSZ { get; set; }
        public decimal? ImportPreis { get; set; }
        public short? ImportFlag { get; set; }
        public string ImportInfo { get; set; }
        public DateTime? LieferTerminBestaetigt { get; set; }
        public string ArtText2 { get; set; }
    }
}
