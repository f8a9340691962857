/*
 * Reads all logBenutzer rows from the KWP user database. After the user confirms the count, each
 * active one except the admin login is saved as a new User that must set a new password. The
 * finally block disconnects on every path. The closing reminder appears only when neither a
 * connection or read error nor declining ended the import early.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Types;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using Serilog;

namespace EinkaufsMonitorBL.Data.KWP.Workflow
{
	public class KwpUserImport
	{
		private readonly SolmeRo.CommonBL.Services.IUserService _userService;
		private readonly IKwpDataService _kwpDataService;
		private readonly IUserNotificationService _userNotificationService;

		public KwpUserImport(SolmeRo.CommonBL.Services.IUserService userService, IKwpDataService kwpDataService, IUserNotificationService userNotificationService)
		{
			_userService = userService;
			_kwpDataService = kwpDataService;
			_userNotificationService = userNotificationService;
		}

		public async Task DoImportAsync()
		{
			try
			{
				//Verbindung zur KWP-DB herstellen
				try
				{
					_kwpDataService.Benutzer.Connect();
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Fehler beim Verbinden der KWP-Datenbank!");
					await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Fehler beim Verbinden der KWP-Datenbank!");
					return;
				}

				IKwpAccess<logBenutzer> logBenutzerAccess = _kwpDataService.Benutzer.LogBenutzerAccess;

				//Accounts aus der KWP-Datenbank holen
				List<logBenutzer>? kwpBenutzer = null;
				try
				{
					kwpBenutzer = logBenutzerAccess.GetItems();
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Fehler beim Abruf der Benutzer-Daten aus der KWP Datenbank!");
					await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Fehler beim Abruf der Benutzer-Daten-Daten aus der KWP Datenbank!");
					return;
				}

				// Nutzer fragen, ob die Benutzer importiert werden sollen
				string message = $"Es wurden {kwpBenutzer.Count} Benutzer gefunden. Sollen diese importiert werden?";
				// The count includes inactive users and the admin login, so it can exceed the
				// number of users saved.
				if (!await _userNotificationService.ConfirmAsync("Benutzer übernehmen", message))
				{
					return;
				}

				try
				{
					//Zum Schluss die Benutzer anlegen
					foreach (logBenutzer benutzer in kwpBenutzer)
					{
						// A null Aktiv counts as inactive. The admin check trims and lowercases
						// the login, so " Admin " is skipped, yet UserName and Abbreviation
						// receive the untrimmed Anmeldekuerzel. A null Anmeldekuerzel throws here
						// and ends the loop through the catch below.
						if (benutzer.Aktiv.HasValue && benutzer.Aktiv.Value)
						{
							if (!benutzer.Anmeldekuerzel.Trim().ToLower().Equals("admin"))
							{
								User user = new()
								{
									UserName = benutzer.Anmeldekuerzel,
									Abbreviation = benutzer.Anmeldekuerzel,
									FirstName = benutzer.Vorname,
									LastName = benutzer.Nachname,
									Email = benutzer.syncEmailAdresse,
									Active = true,
									ForceNewPassword = true
								};
								// A failing Save ends the loop, so the remaining users are not
								// saved.
								_userService.Save(user);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Fehler beim Anlegen der neuen Benutzer!");
					await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Fehler beim Anlegen der neuen Benutzer!");
				}
			}
			finally
			{
				_kwpDataService.Benutzer.Disconnect();
			}

			await _userNotificationService.NotifyAsync(NotificationLevel.Info, "Information", "Bitte vervollständigen Sie alle Einstellungen (Rechte) der neuen Benutzer!");
		}
	}
}
