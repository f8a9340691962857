using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "BankVerbindungen" table in the database.
    ///
    /// Bank account data for employee, customer and supplier
    /// </summary>
    [SugarTable("BankVerbindungen")]
    public class BankVerbindungen
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public BankVerbindungen()
        {
            // ID is primary key and identity, so it is assigned by the database on insert.
            ;
        }

        /// <summary>
        /// Gets or sets the ID value.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the KtoNr value.
        /// </summary>
        public string KtoNr { get; set; }

        /// <summary>
        /// Gets or sets the KtoBezeichnung value.
        /// </summary>
        public string KtoBezeichnung { get; set; }

        /// <summary>
        /// Gets or sets the BLZ value.
        /// Bank code
        /// </summary>
        public string BLZ { get; set; }

        /// <summary>
        /// Gets or sets the BankName value.
        /// </summary>
        public string BankName { get; set; }

        /// <summary>
        /// Gets or sets the BankOrt value.
        /// </summary>
        public string BankOrt { get; set; }

        /// <summary>
        /// Gets or sets the IBAN value.
        /// </summary>
        public string IBAN { get; set; }

        /// <summary>
        /// Gets or sets the BIC value.
        /// </summary>
        public string BIC { get; set; }

        /// <summary>
        /// Gets or sets the ErfasstDurch value.
        /// </summary>
        public string ErfasstDurch { get; set; }

        /// <summary>
        /// Gets or sets the ErfasstAm value.
        /// </summary>
        public DateTime? ErfasstAm { get; set; }

        /// <summary>
        /// Gets or sets the GeaendertDurch value.
        /// </summary>
        public string GeaendertDurch { get; set; }

        /// <summary>
        /// Gets or sets the GeaendertAm value.
        /// </summary>
        public DateTime? GeaendertAm { get; set; }

        /// <summary>
        /// Gets or sets the DefaultAbbuchKto value.
        /// Default account for customer or supplier
        /// </summary>
        public short? DefaultAbbuchKto { get; set; }
    }
}
