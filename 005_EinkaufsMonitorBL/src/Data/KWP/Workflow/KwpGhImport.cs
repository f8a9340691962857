/*
 * Reads UGL accounts and meldaviaAdressen from the KWP address database and merges them into new
 * Grosshaendler records, one per AdrKuerzel. UGL accounts are turned into records first. A
 * meldavia row then either updates the supplier with its AdrKuerzel or adds a new one when it
 * carries an SFTP or FTP server. After the user confirms, existing suppliers may be deleted. Each
 * new record then gets its catalogue name and address numbers from KATALOG and adrAdressen and is
 * saved.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Services;
using SolmeRo.CommonBL.Services;
using Serilog;

namespace EinkaufsMonitorBL.Data.KWP.Workflow
{
	/// <summary>
	/// Builds supplier records from UGL accounts and meldaviaAdressen, asks before saving, and always
	/// disconnects from the address database on exit, including early returns.
	/// </summary>
	public class KwpGhImport
	{
		private readonly IGHService _ghService;
		private readonly IKwpDataService _kwpDataService;
		private readonly IUserNotificationService _userNotificationService;

		public KwpGhImport(IGHService ghService, IKwpDataService kwpDataService, IUserNotificationService userNotificationService)
		{
			_ghService = ghService;
			_kwpDataService = kwpDataService;
			_userNotificationService = userNotificationService;
		}

		public async Task DoImportAsync()
		{
			// Every return inside this try still runs the finally Disconnect but skips the closing
			// info notice at the end of the method.
			try
			{
				//Verbindung zur KWP-DB herstellen
				try
				{
					_kwpDataService.Adressen.Connect();
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Fehler beim Verbinden der KWP-Datenbank!");
					await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Fehler beim Verbinden der KWP-Datenbank!");
					// Returning here still passes through the outer finally, so Disconnect is
					// called even though Connect failed.
					return;
				}

				// Starts empty so a failed meldaviaAdressen read still lets the UGL accounts be
				// imported.
				List<meldaviaAdressen> meldaviaAdressen = new();
				// These access objects are taken once from the connected address database and
				// reused by the reads below and by the KATALOG and adrAdressen lookups in the save
				// loop.
				IKwpAccess<KATALOG> katalogAccess = _kwpDataService.Adressen.KatalogAccess;
				IKwpAccess<UglAccounts> uglAccountAccess = _kwpDataService.Adressen.UglAccountAccess;
				IKwpAccess<meldaviaAdressen> meldaviaAdrAccess = _kwpDataService.Adressen.MeldaviaAdressenAccess;
				IKwpAccess<adrAdressen> adrAccess = _kwpDataService.Adressen.AdrAdressenAccess;
				List<EinkaufsMonitorBL.Data.Types.Grosshaendler> ghList = new();

				//Accounts aus der KWP-Datenbank holen
				List<UglAccounts>? uglAccounts = null;
				try
				{
					// A failure here aborts the whole import, while a failure of the nested
					// meldavia read is only logged.
					uglAccounts = uglAccountAccess.GetItems();
					try
					{
						meldaviaAdressen = meldaviaAdrAccess.GetItems();
					}
					catch (Exception ex)
					{
						Log.Error(ex, "Fehler beim Abruf der meldaviaAdressen!");
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Fehler beim Abruf der Account-Daten aus der KWP Datenbank!");
					await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Fehler beim Abruf der UGL-Account-Daten aus der KWP Datenbank!");
					return;
				}

				foreach (UglAccounts uglAccount in uglAccounts)
				{
					// Only the first UGL account per AdrNrGes becomes a supplier: two accounts
					// with AdrNrGes "K1" yield one record holding the first account's server, user
					// and directories.
					if (!ghList.Any(l => l.AdrKuerzel == uglAccount.AdrNrGes))
					{
						// SFTP is true only when FileServerProtokoll equals 2. RemoteDirOUT
						// becomes the download directory and RemoteDirIN the upload directory.
						EinkaufsMonitorBL.Data.Types.Grosshaendler gh = new()
						{
							Aktiv = false,
							AdrKuerzel = uglAccount.AdrNrGes,
							KatalogName = string.Empty,
							FTPServer = uglAccount.ServerAddress,
							FTPUser = uglAccount.Username,
							FTPPasswordDecoded = uglAccount.Password,
							FTPDownloadDirectory = uglAccount.RemoteDirOUT,
							FTPUploadDirectory = uglAccount.RemoteDirIN,
							SFTP = uglAccount.FileServerProtokoll == 2,
							ZugFerdDownloadDirectory = string.Empty,
							VomGHEncoding = "850",
							ZumGHEncoding = "850"
						};
						ghList.Add(gh);
					}
				}

				//Accounts in die Grosshaendler übernehmen
				foreach (meldaviaAdressen meldaviaAdresse in meldaviaAdressen)
				{
					// The Ebilling_Id is kept as UsStId only if it starts with DE in any case, so
					// "de123" is kept unchanged as "de123", while "AT123" or an empty id yields an
					// empty string.
					string usStId = !string.IsNullOrEmpty(meldaviaAdresse.Ebilling_Id) &&
									meldaviaAdresse.Ebilling_Id.ToUpper().StartsWith("DE")
						? meldaviaAdresse.Ebilling_Id
						: string.Empty;

					// A matching supplier, whether built from a UGL account or from an earlier
					// meldavia row, is only updated. The ZugFerd directory follows SFTPOrdner when
					// an SFTP server is set, otherwise FTPOrdner, and an UsStId already set is
					// kept.
					EinkaufsMonitorBL.Data.Types.Grosshaendler? gh = ghList.FirstOrDefault(g => g.AdrKuerzel == meldaviaAdresse.AdrKuerzel);
					if (gh is not null)
					{
						gh.ZugFerdDownloadDirectory = !string.IsNullOrEmpty(meldaviaAdresse.SFTPServer) ? meldaviaAdresse.SFTPOrdner : meldaviaAdresse.FTPOrdner;
						if (string.IsNullOrEmpty(gh.UsStId))
						{
							gh.UsStId = usStId;
						}
						continue;
					}

					// Without a match, an SFTP server takes precedence and creates an SFTP record
					// with fixed out/in directories. An FTP server alone creates an FTP record,
					// and a row with neither is dropped.
					if (!string.IsNullOrEmpty(meldaviaAdresse.SFTPServer))
					{
						EinkaufsMonitorBL.Data.Types.Grosshaendler gh1 = new()
						{
							Aktiv = false,
							AdrKuerzel = meldaviaAdresse.AdrKuerzel,
							KatalogName = string.Empty,
							FTPServer = meldaviaAdresse.SFTPServer,
							FTPUser = meldaviaAdresse.SFTPBenutzer,
							FTPPasswordDecoded = meldaviaAdresse.SFTPPasswort,
							FTPDownloadDirectory = "out",
							FTPUploadDirectory = "in",
							SFTP = true,
							ZugFerdDownloadDirectory = meldaviaAdresse.SFTPOrdner,
							VomGHEncoding = "850",
							ZumGHEncoding = "850",
							UsStId = usStId,
						};
						ghList.Add(gh1);
						continue;
					}

					if (!string.IsNullOrEmpty(meldaviaAdresse.FTPServer))
					{
						EinkaufsMonitorBL.Data.Types.Grosshaendler gh2 = new()
						{
							Aktiv = false,
							AdrKuerzel = meldaviaAdresse.AdrKuerzel,
							KatalogName = string.Empty,
							FTPServer = meldaviaAdresse.FTPServer,
							FTPUser = meldaviaAdresse.FTPBenutzer,
							FTPPasswordDecoded = meldaviaAdresse.FTPPasswort,
							FTPDownloadDirectory = "out",
							FTPUploadDirectory = "in",
							SFTP = false,
							ZugFerdDownloadDirectory = meldaviaAdresse.FTPOrdner,
							VomGHEncoding = "850",
							ZumGHEncoding = "850",
							UsStId = usStId
						};
						ghList.Add(gh2);
					}
				}

				// Nutzer fragen, ob die Lieferanten importiert werden sollen
				string message = $"Es wurden {ghList.Count} Lieferanten gefunden. Sollen diese importiert werden?";
				// The count covers all merged records before any lookup; declining ends the import
				// with nothing deleted or saved.
				if (!await _userNotificationService.ConfirmAsync("Lieferanten übernehmen", message))
				{
					return;
				}

				// Nutzer fragen, ob die Lieferanten aus der Lagersoftware vorher gelöscht werden sollen
				bool? deleteGHs = await _userNotificationService.ConfirmAsync("Lieferanten löschen", "Sollen die alten Lieferanten gelöscht werden?", "Ja", "Nein", "Abbrechen");
				// A null answer from the three-button dialog means cancel, so nothing is deleted
				// or saved.
				if (!deleteGHs.HasValue)
				{
					return;
				}
				// Deletion happens before any new record is saved. An exception here is not caught
				// by the save handler below and leaves the method after the finally Disconnect.
				if (deleteGHs.Value)
				{
					_ghService.GetAllGhs().ForEach(gh =>
					{
						_ghService.DeleteGh(gh);
					});
				}

				try
				{
					foreach (EinkaufsMonitorBL.Data.Types.Grosshaendler grosshaendler in ghList)
					{
						string kuerzel = string.Empty;
						// The first KATALOG row whose KatAdr1 matches supplies KatZ1. Only when
						// none matches is KatAdr2 tried, supplying KatZ2, and with no match the
						// name stays empty.
						KATALOG? katalog = katalogAccess.GetItemsWhere(k => k.KatAdr1 == grosshaendler.AdrKuerzel).FirstOrDefault();
						if (katalog is not null)
						{
							kuerzel = katalog.KatZ1;
						}
						else
						{
							katalog = katalogAccess.GetItemsWhere(k => k.KatAdr2 == grosshaendler.AdrKuerzel).FirstOrDefault();
							if (katalog is not null)
							{
								kuerzel = katalog.KatZ2;
							}
						}
						grosshaendler.KatalogName = kuerzel;
						if (string.IsNullOrEmpty(grosshaendler.KatalogName))
						{
							grosshaendler.Aktiv = false;
						}

						// Wildwuchs bei KundenNr.
						adrAdressen? adr = adrAccess.GetItemsWhere(a => a.AdrNrGes == grosshaendler.AdrKuerzel).FirstOrDefault();
						// Without a matching address these three fields stay unset, and a null
						// EigeneKundenNr or DebitKreditNr stays null.
						if (adr is not null)
						{
							grosshaendler.KundenNrHW = adr.EigeneKundenNr?.Trim();
							grosshaendler.LieferantenNrGH = adr.DebitKreditNr?.ToString();
							grosshaendler.Info = adr.Name;
						}

						// The first exception from a lookup or a save ends this loop, so the
						// remaining records are not processed.
						_ghService.SaveGh(grosshaendler);
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Fehler beim Anlegen der neuen Lieferanten!");
					await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Fehler beim Anlegen der neuen Lieferanten!");
				}
			}
			finally
			{
				_kwpDataService.Adressen.Disconnect();
			}

			// Also reached when the save loop stopped on an error, because the catch above does
			// not return.
			await _userNotificationService.NotifyAsync(NotificationLevel.Info, "Information", "Bitte überprüfen Sie alle Einstellungen der neuen Lieferanten auf Vollständigkeit!");
		}
	}
}
