using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "ArchivFiles" table in the database.
    ///
    /// Storage of archived data (file header)
    /// </summary>
    [SugarTable("ArchivFiles")]
    public class ArchivFiles
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ArchivFiles()
        {
            // Offline_Sync_Id is excluded from inserts and updates by SqlSugar, so any value set
            // on it is never written.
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
        public int fkArchivHeader { get; set; }

        /// <summary>
        /// Gets or sets the NurLink value.
        /// </summary>
        public bool NurLink { get; set; }

        /// <summary>
        /// Gets or sets the Offline_Sync_Id value.
        /// Primary key for offline synchronisation
        /// </summary>
        [SugarColumn(IsOnlyIgnoreInsert = true, IsOnlyIgnoreUpdate = true)]
        public byte[] Offline_Sync_Id { get; set; }
    }
}
