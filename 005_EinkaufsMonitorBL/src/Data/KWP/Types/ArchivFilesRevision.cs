using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "ArchivFilesRevision" table in the database.
    ///
    /// File contents of the archived data
    /// </summary>
    [SugarTable("ArchivFilesRevision")]
    public class ArchivFilesRevision
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ArchivFilesRevision()
        {
            // fkArchive is non-nullable here, while ArchivDateiBlob.fkArchive is nullable.
            ;
        }

        /// <summary>
        /// Gets or sets the ID value.
        /// ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the fkArchivFiles value.
        /// Reference to the file header table
        /// </summary>
        public int? fkArchivFiles { get; set; }

        /// <summary>
        /// Gets or sets the fkArchive value.
        /// Archive reference
        /// </summary>
        public int fkArchive { get; set; }

        /// <summary>
        /// Gets or sets the Revision value.
        /// Revision number
        /// </summary>
        public int Revision { get; set; }

        /// <summary>
        /// Gets or sets the Dateiname value.
        /// File name
        /// </summary>
        public string Dateiname { get; set; }

        /// <summary>
        /// Gets or sets the DateiLfdNr value.
        /// Any kind of sequence number if a file is split
        /// </summary>
        public int? DateiLfdNr { get; set; }

        /// <summary>
        /// Gets or sets the Dateiendung value.
        /// Extension/suffix of the file type TIFF, JPG, PDF etc.
        /// </summary>
        public string Dateiendung { get; set; }

        /// <summary>
        /// Gets or sets the ZipName value.
        /// Name of the zip file
        /// </summary>
        public string ZipName { get; set; }

        /// <summary>
        /// Gets or sets the ZipLocked value.
        /// </summary>
        public bool ZipLocked { get; set; }

        /// <summary>
        /// Gets or sets the Bemerkung value.
        /// Private remark
        /// </summary>
        public string Bemerkung { get; set; }

        /// <summary>
        /// Gets or sets the NurLinkURL value.
        /// An internet page that should be shown
        /// </summary>
        public string NurLinkURL { get; set; }

        /// <summary>
        /// Gets or sets the Alt value.
        /// </summary>
        public bool Alt { get; set; }

        /// <summary>
        /// Gets or sets the AltURL value.
        /// </summary>
        public string AltURL { get; set; }

        /// <summary>
        /// Gets or sets the AltInfo value.
        /// </summary>
        public string AltInfo { get; set; }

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
        /// Gets or sets the Offline_Sync_Id value.
        /// Primary key for offline synchronisation
        /// </summary>
        [SugarColumn(IsOnlyIgnoreInsert = true, IsOnlyIgnoreUpdate = true)]
        public byte[] Offline_Sync_Id { get; set; }

        /// <summary>
        /// Gets or sets the IsUploaded value.
        /// Status if file is uploaded
        /// 0 eq false, 1 eq true, null in werte gleich true
        /// </summary>
        public bool? IsUploaded { get; set; }
    }
}
