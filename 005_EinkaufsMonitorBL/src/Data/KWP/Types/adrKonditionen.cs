using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "adrKonditionen" table in the database.
    ///
    /// Addresses: Condition part of the master data
    /// </summary>
    [SugarTable("adrKonditionen")]
    public class adrKonditionen
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public adrKonditionen()
        {
            // KonditionsNr is non-nullable but carries no key attribute.
            ;
        }

        /// <summary>
        /// Gets or sets the KonditionsNr value.
        /// </summary>
        public short KonditionsNr { get; set; }

        /// <summary>
        /// Gets or sets the Skonto value.
        /// </summary>
        public double? Skonto { get; set; }

        /// <summary>
        /// Gets or sets the SkontoTage value.
        /// </summary>
        public short? SkontoTage { get; set; }

        /// <summary>
        /// Gets or sets the NettoTage value.
        /// </summary>
        public short? NettoTage { get; set; }

        /// <summary>
        /// Gets or sets the SkontoText value.
        /// </summary>
        public string SkontoText { get; set; }

        /// <summary>
        /// Gets or sets the SkontoArt value.
        /// </summary>
        public int? SkontoArt { get; set; }

        /// <summary>
        /// Gets or sets the SkontoUmfang value.
        /// </summary>
        public int? SkontoUmfang { get; set; }

        /// <summary>
        /// Gets or sets the NichtSkontoFaehigeKostenArten value.
        /// </summary>
        public string NichtSkontoFaehigeKostenArten { get; set; }

        /// <summary>
        /// Gets or sets the SkontoKurzText value.
        /// </summary>
        public string SkontoKurzText { get; set; }

        /// <summary>
        /// Gets or sets the MahnSperre value.
        /// </summary>
        public bool? MahnSperre { get; set; }

        /// <summary>
        /// Gets or sets the SkontoTextAngebot value.
        /// </summary>
        public string SkontoTextAngebot { get; set; }

        /// <summary>
        /// Gets or sets the Abbuchung value.
        /// </summary>
        public bool Abbuchung { get; set; }
    }
}
