/*
 * Maps the BstLagerBeleg table to SqlSugar, keyed by the string ProjektBeleg, which
 * BstLagerBuchung rows repeat in a column of the same name. No relation is declared, so loading a
 * Beleg together with its Buchungen takes a separate query or join.
 */
using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Auflistung aller BstLagerBelege
    /// </summary>
    [SugarTable("BstLagerBeleg")]
    public class BstLagerBeleg
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string ProjektBeleg { get; set; }
        public string ProjNr { get; set; }
        public string BelegNr { get; set; }
        public string BelegBez { get; set; }
        public DateTime? BelegDatum { get; set; }
        public string LieferantAdr { get; set; }
        public string Bezeichnung1 { get; set; }
        public string Bezeichnung2 { get; set; }
        public string Bezeichnung3 { get; set; }
        public string Bezeichnung4 { get; set; }
        public string Bezeichnung5 { get; set; }
        public string Bezeichnung6 { get; set; }
        public string Herkunft { get; set; }
        public string BezugsNr { get; set; }
        public string Fremdbeleg { get; set; }
        public DateTime? DatumErfasst { get; set; }
        public string UserErfasst { get; set; }
        public DateTime? DatumAenderung { get; set; }
        public string UserAenderung { get; set; }
        /// <summary>
        /// RegieUebergeben is bool?, so null is a third state beside true and false.
        /// </summary>
        public bool? RegieUebergeben { get; set; }
    }
}
