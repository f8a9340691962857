using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "Archive" table in the database.
    ///
    /// Storage of archived data (archive header)
    /// </summary>
    [SugarTable("Archive")]
    public class Archive
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public Archive()
        {
            // Every Archive table class shares the same pattern: ID is primary key and identity,
            // so it is left out of inserts.
            ;
        }

        /// <summary>
        /// Gets or sets the ID value.
        /// ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the Name value.
        /// The name of the archive
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Pfad value.
        /// The path to the archive
        /// </summary>
        public string Pfad { get; set; }

        /// <summary>
        /// Gets or sets the Typ value.
        /// Type of archiving
        /// </summary>
        public int Typ { get; set; }

        /// <summary>
        /// Gets or sets the Bemerkung value.
        /// </summary>
        public string Bemerkung { get; set; }

        /// <summary>
        /// Gets or sets the Attribut value.
        /// </summary>
        public int Attribut { get; set; }

        /// <summary>
        /// Gets or sets the ErstelltVon value.
        /// Created by (User)
        /// </summary>
        public string ErstelltVon { get; set; }

        /// <summary>
        /// Gets or sets the ErstelltAm value.
        /// Created at
        /// </summary>
        public DateTime? ErstelltAm { get; set; }

        /// <summary>
        /// Gets or sets the GeaendertVon value.
        /// Changed by
        /// </summary>
        public string GeaendertVon { get; set; }

        /// <summary>
        /// Gets or sets the GeaendertAm value.
        /// Changed at
        /// </summary>
        public DateTime? GeaendertAm { get; set; }

        /// <summary>
        /// Gets or sets the IndizierungVon value.
        /// Indizised by
        /// </summary>
        public string IndizierungVon { get; set; }

        /// <summary>
        /// Gets or sets the IndizierungAm value.
        /// Indizised at
        /// </summary>
        public DateTime? IndizierungAm { get; set; }

        /// <summary>
        /// Gets or sets the IndizierungArt value.
        /// </summary>
        public int? IndizierungArt { get; set; }

        /// <summary>
        /// Gets or sets the FreiFeld1 value.
        /// </summary>
        public string FreiFeld1 { get; set; }

        /// <summary>
        /// Gets or sets the FreiFeld2 value.
        /// </summary>
        public int? FreiFeld2 { get; set; }

        /// <summary>
        /// Gets or sets the FreiFeld3 value.
        /// </summary>
        public DateTime? FreiFeld3 { get; set; }
    }
}
