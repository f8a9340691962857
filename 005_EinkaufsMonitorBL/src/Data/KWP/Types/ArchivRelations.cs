using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "ArchivRelations" table in the database.
    ///
    /// Storage of archived data - External payment from Bill / POs etc.
    /// </summary>
    [SugarTable("ArchivRelations")]
    public class ArchivRelations
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ArchivRelations()
        {
            // fkArchivHeader is nullable here but non-nullable in ArchivFiles.
            ;
        }

        /// <summary>
        /// Gets or sets the ID value.
        /// ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the fkArchivHeader value.
        /// A reference to the dispatch header
        /// </summary>
        public int? fkArchivHeader { get; set; }

        /// <summary>
        /// Gets or sets the BezugsArt value.
        /// Type of the Related object
        /// </summary>
        public int? BezugsArt { get; set; }

        /// <summary>
        /// Gets or sets the BezugsNr value.
        /// Related object's Artikelnr etc.
        /// </summary>
        public string BezugsNr { get; set; }

        /// <summary>
        /// Gets or sets the BezugsBemerkung value.
        /// Remark for the reference
        /// </summary>
        public string BezugsBemerkung { get; set; }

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
        /// Gets or sets the ErstelltVon value.
        /// Created by
        /// </summary>
        public string ErstelltVon { get; set; }

        /// <summary>
        /// Gets or sets the ErstelltAm value.
        /// Creted at
        /// </summary>
        public DateTime? ErstelltAm { get; set; }

        /// <summary>
        /// Gets or sets the BezugsArtWartung value.
        /// </summary>
        public int BezugsArtWartung { get; set; }
    }
}
