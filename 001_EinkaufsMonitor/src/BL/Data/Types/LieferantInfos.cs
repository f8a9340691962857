/*
 * Carries supplier data in flat form and turns it into a new Grosshaendler through
 * GetGhFromLieferantenInfo.
 */
namespace EinkaufsMonitor.BL.Data.Types
{
	public class LieferantInfos
	{
		public string? AdrKuerzel { get; set; }
		public string? KatalogName { get; set; }
		public string? Name { get; set; }
		public string? EigeneKundenNummer { get; set; }
		public string? KreditorenNummer { get; set; }
		public string? Ort { get; set; }
		public string? UsStId { get; set; }
		public bool KWP_eRechnungskontrolle { get; set; }
		public bool KwpKonditionenVorhanden { get; set; }
		public decimal Skonto { get; set; }
		public int SkontoTage { get; set; }
		public int NettoTage { get; set; }
		public bool Abbuchung { get; set; }
		public int SkontoArt { get; set; }

		public bool SFTP { get; set; }
		public string? FTPServer { get; set; }
		public string? FTPUser { get; set; }
		public string? FTPPasswordDecoded { get; set; }

		public string? FTPDownloadDirectory { get; set; }

		public string? FTPUploadDirectory { get; set; }

		public string? ZugFerdDownloadDirectory { get; set; }

		public string? KST { get; set; }

		public string? Benutzerfeld1 { get; set; }

		/// <summary>
		/// Returns null for null input. Name becomes Info, EigeneKundenNummer becomes KundenNrHW
		/// and KreditorenNummer becomes LieferantenNrGH, which are the fields GHServiceLocalDb
		/// searches by. The password is assigned through FTPPasswordDecoded, so it is stored
		/// encoded. Ort, KST, Benutzerfeld1 and the payment terms (Skonto, SkontoTage, NettoTage,
		/// Abbuchung, SkontoArt, KwpKonditionenVorhanden) are not copied. Aktiv keeps its default
		/// of false, so the result starts inactive.
		/// </summary>
		public static Grosshaendler? GetGhFromLieferantenInfo(LieferantInfos? ghInfo)
		{
			if (ghInfo != null)
			{
				return new Grosshaendler()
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
	}
}
