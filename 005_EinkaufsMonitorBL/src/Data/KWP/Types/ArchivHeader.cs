using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "ArchivHeader" table in the database.
    ///
    /// Storage of archived data
    /// </summary>
    [SugarTable("ArchivHeader")]
    public class ArchivHeader
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ArchivHeader()
        {
            // Offline_Sync_Id is never written by SqlSugar, while Child_Offline_Sync_Id is an
            // ordinary column that is written.
            ;
        }

        /// <summary>
        /// Gets or sets the ID value.
        /// ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the Betreff value.
        /// Subject
        /// </summary>
        public string Betreff { get; set; }

        /// <summary>
        /// Gets or sets the Bemerkung value.
        /// Private remark
        /// </summary>
        public string Bemerkung { get; set; }

        /// <summary>
        /// Gets or sets the DokumentTyp value.
        /// Kind of document
        /// </summary>
        public string DokumentTyp { get; set; }

        /// <summary>
        /// Gets or sets the StrukturFix value.
        /// Unique structure of management Fix1, Fix2, FIx3 (sorting fields PNG 2007)
        /// </summary>
        public int? StrukturFix { get; set; }

        /// <summary>
        /// Gets or sets the HVorgangsArt value.
        /// </summary>
        public int? HVorgangsArt { get; set; }

        /// <summary>
        /// Gets or sets the HVorgangsNr value.
        /// </summary>
        public string HVorgangsNr { get; set; }

        /// <summary>
        /// Gets or sets the HAdrNrGes1 value.
        /// First address
        /// </summary>
        public string HAdrNrGes1 { get; set; }

        /// <summary>
        /// Gets or sets the HAdrNrGes2 value.
        /// Second address
        /// </summary>
        public string HAdrNrGes2 { get; set; }

        /// <summary>
        /// Gets or sets the HAdrNrGes3 value.
        /// Third address
        /// </summary>
        public string HAdrNrGes3 { get; set; }

        /// <summary>
        /// Gets or sets the HBezugsArt1 value.
        /// First Related object type
        /// </summary>
        public int? HBezugsArt1 { get; set; }

        /// <summary>
        /// Gets or sets the HBezugsNr1 value.
        /// First Related object's number Artikelnr etc.
        /// </summary>
        public string HBezugsNr1 { get; set; }

        /// <summary>
        /// Gets or sets the HBezugsArt2 value.
        /// Second Related object type
        /// </summary>
        public int? HBezugsArt2 { get; set; }

        /// <summary>
        /// Gets or sets the HBezugsNr2 value.
        /// Second Related object's number Artikelnr etc.
        /// </summary>
        public string HBezugsNr2 { get; set; }

        /// <summary>
        /// Gets or sets the Kategorie value.
        /// Document type TIFF, DMS, PDF, XLS, DOC
        /// </summary>
        public string Kategorie { get; set; }

        /// <summary>
        /// Gets or sets the Benutzerfeld1 value.
        /// User field 1
        /// </summary>
        public string Benutzerfeld1 { get; set; }

        /// <summary>
        /// Gets or sets the Benutzerfeld2 value.
        /// User field 2
        /// </summary>
        public string Benutzerfeld2 { get; set; }

        /// <summary>
        /// Gets or sets the Benutzerfeld3 value.
        /// User field 3
        /// </summary>
        public string Benutzerfeld3 { get; set; }

        /// <summary>
        /// Gets or sets the Benutzerfeld4 value.
        /// User field 4
        /// </summary>
        public string Benutzerfeld4 { get; set; }

        /// <summary>
        /// Gets or sets the Benutzerfeld5 value.
        /// User field 5
        /// </summary>
        public string Benutzerfeld5 { get; set; }

        /// <summary>
        /// Gets or sets the Privat value.
        /// If a saved document is private
        /// </summary>
        public bool Privat { get; set; }

        /// <summary>
        /// Gets or sets the ManuellArchiviert value.
        /// Manually archived
        /// </summary>
        public bool ManuellArchiviert { get; set; }

        /// <summary>
        /// Gets or sets the Geloescht value.
        /// </summary>
        public bool Geloescht { get; set; }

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
        /// Gets or sets the Child_Offline_Sync_Id value.
        /// </summary>
        public long Child_Offline_Sync_Id { get; set; }

        /// <summary>
        /// Gets or sets the Indiziert value.
        /// </summary>
        public bool? Indiziert { get; set; }

        /// <summary>
        /// Gets or sets the OrdnerId value.
        /// </summary>
        public int? OrdnerId { get; set; }

        /// <summary>
        /// Gets or sets the HVorgangsArtWartung value.
        /// </summary>
        public int HVorgangsArtWartung { get; set; }

        /// <summary>
        /// Gets or sets the HBezugsArtWartung1 value.
        /// </summary>
        public int HBezugsArtWartung1 { get; set; }

        /// <summary>
        /// Gets or sets the HBezugsArtWartung2 value.
        /// </summary>
        public int HBezugsArtWartung2 { get; set; }
    }
}
