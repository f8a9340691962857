/*
 * Maps the meldaviaAdressen table to SqlSugar with the string AdrKuerzel as key. AdrKuerzel is not
 * an identity column, so the caller must set it before an insert.
 */
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Auflistung aller Adressen
    /// </summary>
    [SugarTable("meldaviaAdressen")]
    public class meldaviaAdressen
    {
        /// <summary>
        /// Constructor
        /// </summary>
		public meldaviaAdressen()
		{
		}
        /// <summary>
        /// Adress-Kürzel
        /// </summary> 
        [SugarColumn(IsPrimaryKey = true)]
        public string AdrKuerzel { get; set; }
        public int? EDITyp { get; set; }
        /// <summary>
        /// The FTP and SFTP settings are two parallel sets of columns. The ports are int?, while
        /// the server, user, folder and flag fields are strings.
        /// </summary>
        public string FTPServer { get; set; }
        public string FTPBenutzer { get; set; }
        public string FTPPasswort { get; set; }
        public int? FTPPort { get; set; }
        public string FTPOrdner { get; set; }
        public string FTPLoeschen { get; set; }
        public string EDIKopiedrucken { get; set; }
        public int? EDIKopieAnz { get; set; }
        /// <summary>
        /// FTPAktiv, FTPPassivModus, FTPLoeschen and their SFTP counterparts are strings rather
        /// than bool, so any switch on them compares text.
        /// </summary>
        public string FTPAktiv { get; set; }
        public string FTPPassivModus { get; set; }
        public string MailAdrEbilling { get; set; }
        public string Ebilling_Id { get; set; }
        public string EDIDrucker { get; set; }
        public string mandantkwp_id { get; set; }
        public string SFTPAktiv { get; set; }
        public string SFTPServer { get; set; }
        public string SFTPBenutzer { get; set; }
        public string SFTPPasswort { get; set; }
        public int? SFTPPort { get; set; }
        public string SFTPOrdner { get; set; }
        public string SFTPLoeschen { get; set; }
        public string SFTPHostkey { get; set; }
        /// <summary>
        /// ftpssltyp and ZF1BSTNRfromLDIncludedNote are int?, and this class gives no named values
        /// for them.
        /// </summary>
        public int? ftpssltyp { get; set; }
        public int? ZF1BSTNRfromLDIncludedNote { get; set; }
    }
}
