using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "adrOrte" table in the database.
    ///
    /// Addresses: Location part of the master data
    /// </summary>
    [SugarTable("adrOrte")]
    public class adrOrte
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public adrOrte()
        {
            // OrtID is non-nullable but carries no key or identity attribute.
            ;
        }

        /// <summary>
        /// Gets or sets the OrtID value.
        /// </summary>
        public int OrtID { get; set; }

        /// <summary>
        /// Gets or sets the Land value.
        /// </summary>
        public string Land { get; set; }

        /// <summary>
        /// Gets or sets the PLZ value.
        /// </summary>
        public string PLZ { get; set; }

        /// <summary>
        /// Gets or sets the PLZN value.
        /// </summary>
        public string PLZN { get; set; }

        /// <summary>
        /// Gets or sets the Ort value.
        /// </summary>
        public string Ort { get; set; }

        /// <summary>
        /// Gets or sets the OrtTyp value.
        /// </summary>
        public int? OrtTyp { get; set; }
    }
}
