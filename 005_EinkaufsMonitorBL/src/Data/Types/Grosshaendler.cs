/*
 * Defines the stored supplier record and a flat transfer object used to build one. Grosshaendler
 * maps to the Grosshaendler table. Two of its properties use column names that differ from the
 * property names. The FTP password is kept only in encoded form, with a decoded view that is not
 * persisted. LieferantInfos carries supplier, payment-condition and FTP data, and its static
 * GetGhFromLieferantenInfo copies part of that data into a new Grosshaendler.
 */
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using Newtonsoft.Json;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types
{
    [SugarTable(tableName: "Grosshaendler", tableDescription: "Grosshaendler", IsDisabledDelete = true)]
    public class Grosshaendler : Base
    {
        public bool Aktiv { get; set; }

        /// <summary>
        /// The property KatalogName is stored in the column Kurzbezeichnung, and AdrKuerzel below
        /// in the column Name, so raw SQL against this table must use the column names.
        /// </summary>
        [SugarColumn(ColumnName = "Kurzbezeichnung")]
        public string KatalogName { get; set; }

        [SugarColumn(ColumnName = "Name")]
        public string AdrKuerzel { get; set; }
        [SugarColumn(IsNullable = true)]
        public string Info { get; set; }


        /// <summary>
        /// Both encoding settings are plain strings that default to "850" on every new instance.
        /// This includes instances built by GetGhFromLieferantenInfo, which does not set them.
        /// </summary>
        public string VomGHEncoding { get; set; } = "850";
        public string ZumGHEncoding { get; set; } = "850";

        //Medienpfad
        public bool SFTP { get; set; }
        [SugarColumn(IsNullable = true)]
        public string FTPServer { get; set; }

        [SugarColumn(IsNullable = true)]
        public string FTPUser { get; set; }
        [SugarColumn(IsNullable = true)]
        public string FTPPassword { get; set; }
        /// <summary>
        /// Excluded from the database (IsIgnore) and from JSON output (JsonIgnore). Reading decodes
        /// FTPPassword through PasswordHelper, and assigning encodes the value back into
        /// FTPPassword, so only the encoded form is persisted.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        [JsonIgnore]
        public string FTPPasswordDecoded { get => PasswordHelper.Decode(FTPPassword); set => FTPPassword = PasswordHelper.Encode(value); }

        [SugarColumn(IsNullable = true)]
        public string FTPDownloadDirectory { get; set; }
        [SugarColumn(IsNullable = true)]
        public string FTPUploadDirectory { get; set; }

        [SugarColumn(IsNullable = true)]
        public string ZugFerdDownloadDirectory { get; set; }

        [SugarColumn(IsNullable = true)]
        public string KundenNrHW { get; set; }

        [SugarColumn(IsNullable = true)]
        public string LieferantenNrGH { get; set; }

        [SugarColumn(IsNullable = true)]
        public string UsStId { get; set; }

        [SugarColumn(IsNullable = true)]
        public bool KWP_eRechnungskontrolle { get; set; }

        [SugarColumn(IsNullable = true)]
        public string BelegartBestellanlage { get; set; }
    }

    /// <summary>
    /// Flat supplier data including address and payment terms; unlike Grosshaendler, it holds the
    /// FTP password already decoded.
    /// </summary>
    public class LieferantInfos
    {
        public string AdrKuerzel { get; set; }
        public string KatalogName { get; set; }
        public string Name { get; set; }
        public string EigeneKundenNummer { get; set; }
        public string KreditorenNummer { get; set; }
        public string Strasse { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public string UsStId { get; set; }
        public bool KWP_eRechnungskontrolle { get; set; }

        /// <summary>
        /// The payment-condition fields are not copied by GetGhFromLieferantenInfo, and neither are
        /// the address fields, KST, Benutzerfeld1 and BelegartBestellanlage.
        /// </summary>
        public bool KwpKonditionenVorhanden { get; set; }
        public decimal Skonto { get; set; }
        public int SkontoTage { get; set; }
        public int NettoTage { get; set; }
        public bool Abbuchung { get; set; }
        public int SkontoArt { get; set; }

        public bool SFTP { get; set; }
        public string FTPServer { get; set; }
        public string FTPUser { get; set; }
        public string FTPPasswordDecoded { get; set; }
        public string FTPDownloadDirectory { get; set; }
        public string FTPUploadDirectory { get; set; }
        public string ZugFerdDownloadDirectory { get; set; }
        public string KST { get; set; }
        public string Benutzerfeld1 { get; set; }
        public string BelegartBestellanlage { get; set; }


        /// <summary>
        /// Returns null for a null argument. Name becomes Info, EigeneKundenNummer becomes
        /// KundenNrHW and KreditorenNummer becomes LieferantenNrGH. The password passes through the
        /// FTPPasswordDecoded setter and so ends up encoded. Aktiv stays false, and the encodings
        /// keep their defaults.
        /// </summary>
        public static Grosshaendler GetGhFromLieferantenInfo(LieferantInfos ghInfo)
        {
            if (ghInfo != null)
            {
                return new Grosshaendler
                {
                    AdrKuerzel = ghInfo.AdrKuerzel,
                    KatalogName = ghInfo.KatalogName,
                    Info = ghInfo.Name,
                    KundenNrHW = ghInfo.EigeneKundenNummer,
                    LieferantenNrGH = ghInfo.KreditorenNummer,
                    UsStId = ghInfo.UsStId,
                    KWP_eRechnungskontrolle = ghInfo.KWP_eRechnungskontrolle,
                    FTPServer = ghInfo.FTPServer,
                    FTPUser = ghInfo.FTPUser,
                    FTPPasswordDecoded = ghInfo.FTPPasswordDecoded,
                    FTPDownloadDirectory = ghInfo.FTPDownloadDirectory,
                    FTPUploadDirectory = ghInfo.FTPUploadDirectory,
                    ZugFerdDownloadDirectory = ghInfo.ZugFerdDownloadDirectory,
                    SFTP = ghInfo.SFTP
                };
            }
            return null;
        }
    };
}
