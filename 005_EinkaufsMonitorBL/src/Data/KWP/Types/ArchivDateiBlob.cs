using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "ArchivDateiBlob" table in the database.
    ///
    /// Storage of archived data (file as Blob)
    /// </summary>
    [SugarTable("ArchivDateiBlob")]
    public class ArchivDateiBlob
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ArchivDateiBlob()
        {
            // ID is an identity column without IsPrimaryKey, so the database assigns it on insert
            // but SqlSugar has no primary key for this table.
            ;
        }

        /// <summary>
        /// Gets or sets the ID value.
        /// ID
        /// </summary>
        [SugarColumn(IsIdentity = true)]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the fkArchivFilesRevision value.
        /// Reference to the file
        /// </summary>
        public int? fkArchivFilesRevision { get; set; }

        /// <summary>
        /// Gets or sets the fkArchive value.
        /// One archiving parameter
        /// </summary>
        public int? fkArchive { get; set; }

        /// <summary>
        /// Gets or sets the Datei value.
        /// The archived document
        /// </summary>
        public byte[] Datei { get; set; }

        /// <summary>
        /// Gets or sets the DateiGuid value.
        /// </summary>
        public Guid DateiGuid { get; set; }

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
        /// Gets or sets the CheckHash value.
        /// </summary>
        public string CheckHash { get; set; }

        /// <summary>
        /// Gets or sets the ServerTime value.
        /// </summary>
        public DateTime? ServerTime { get; set; }
    }
}
