/*
 * Maps the Projekt table to SqlSugar, keyed by the string ProjNr. BestellPos, BstLagerBeleg and
 * BstLagerBuchung repeat this value in their own ProjNr columns without a declared relation.
 */
using SqlSugar;
using System;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    [SugarTable("Projekt")]
    public class Projekt
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string ProjNr { get; set; }
        public DateTime? ProjAnlage { get; set; }
        public string ProjAdr { get; set; }
        public string RechAdr { get; set; }
        /// <summary>
        /// KoArt is a string in this table, so it must be converted before it is compared with the
        /// numeric KoArt of the other classes.
        /// </summary>
        public string KoArt { get; set; }
        public string Sperrvermerk { get; set; }
        /// <summary>
        /// AuftragStatus is short?, while AAuftragStatus and BAuftragStatus are int?, so code
        /// copying between them must widen or narrow the value.
        /// </summary>
        public short? AuftragStatus { get; set; }
        public DateTime? CheckDate { get; set; }
        public double? AbtNr { get; set; }
        public string AuftragsNr { get; set; }
        public string SachBearb { get; set; }
        public string Info1 { get; set; }
        public string Info2 { get; set; }
        public string Info3 { get; set; }
        public string Kategorie { get; set; }
        public int? AAuftragStatus { get; set; }
        public int? BAuftragStatus { get; set; }
        public string Vertrieb { get; set; }
        public string Benutzer1 { get; set; }
        public string Benutzer2 { get; set; }
        public string Benutzer3 { get; set; }
        public string Benutzer4 { get; set; }
        public string Benutzer5 { get; set; }
        public string Benutzer6 { get; set; }
        public string Benutzer7 { get; set; }
        public string Benutzer8 { get; set; }
        public string Benutzer9 { get; set; }
        public string Benutzer10 { get; set; }
        public string Createuser { get; set; }
        public DateTime? Createdate { get; set; }
        public string Edituser { get; set; }
        public DateTime? Editdate { get; set; }
        public string ProjBezeichnung { get; set; }
    }
}
