/*
 * Builds the eight KWP table accessors, points each at its database and tests the connections. The
 * constructor creates the accessors and then calls Init, which takes the connection data from the
 * current Mandant when one is set and otherwise from the global settings. CheckConnections opens
 * and closes every accessor once and reports any failure in a dialog.
 */
using EinkaufsMonitor.BL.Data.KWP.Settings;
using EinkaufsMonitor.Config;
using EinkaufsMonitor.Mandanten;
using SolmeRo.Common;
using SolmeRo.Common.Data;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.Views;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EinkaufsMonitor.BL.Data.KWP.Connection;

namespace EinkaufsMonitor.BL.Data.KWP.Data
{
	public class KwpDataService : IKwpDataService
	{
		public KwpDataAccessAdressen Adressen { get; private set; }
		public KwpDataAccessProjekte Projekte { get; private set; }
		public KwpDataAccessRegie Regie { get; private set; }
		public KwpDataAccessERB EingangsRechungsbuch { get; private set; }
		public KwpDataAccessBstLager BstLager { get; private set; }
		public KwpDataAccessBestellungen Bestellungen { get; private set; }
		public KwpDataAccessBenutzer Benutzer { get; private set; }
		public KwpDataAccessArchiv Archiv { get; private set; }

		private readonly IMandantenService _mandantenService;
		private readonly ISettingsService _settingsService;

		/// <summary>
		/// Each accessor is tried in turn, and a failing Connect is logged and marks the result
		/// without stopping the others. Disconnect runs in finally even after a failed Connect, the
		/// dialog appears once however many failed, and true comes back only when all eight
		/// connected.
		/// </summary>
		public async Task<bool> CheckConnections()
		{
			try
			{
				var accessObjects = new List<IKwpDataAccessBase>
				{
					Adressen, Projekte, Regie, EingangsRechungsbuch, BstLager, Bestellungen, Benutzer, Archiv
				};

				var error = false;

				foreach (var accessObject in accessObjects)
				{
					try
					{
						accessObject.Connect();
					}
					catch (Exception ex)
					{
						var className = accessObject.GetType().FullName;

						Serilog.Log.Error(ex, "Fehler Test-Verbindungsaufbau " + className);

						error = true;
					}
					finally
					{
						accessObject.Disconnect();
					}
				}

				const string errMsg = @"
Beim Verbindungstest zur KWP-Datenbank ist ein Fehler aufgetreten.
Prüfen Sie die Log-Einträge und kontaktieren Sie den zuständigen Administrator.
";

				if (error)
				{
					await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", errMsg);
				}

				return !error;
			}
			catch (Exception ex)
			{
				// An exception outside the per-accessor handling, such as one from the dialog,
				// also yields false.
				Log.Error(ex, "Fehler KwpDataService.CheckConnections");
				return false;
			}
		}

		/// <summary>
		/// Because the field is static, every KwpDataService instance shares this one lock object.
		/// </summary>
		public static object KwpDbLock = new object();

		public KwpDataService(IMandantenService mandantenService, ISettingsService settingsService)
		{
			_mandantenService = mandantenService;
			_settingsService = settingsService;

			Adressen = new KwpDataAccessAdressen();
			Projekte = new KwpDataAccessProjekte();
			Regie = new KwpDataAccessRegie();
			Bestellungen = new KwpDataAccessBestellungen();
			BstLager = new KwpDataAccessBstLager();
			EingangsRechungsbuch = new KwpDataAccessERB();
			Benutzer = new KwpDataAccessBenutzer();
			Archiv = new KwpDataAccessArchiv();

			// Init calls Init on every accessor, so the accessors must exist before this line.
			Init();
		}

		private void Init()
		{
			if (_mandantenService.CurrentMandant != null)
			{
				InitFromMandant();
			}
			else
			{
				InitFromSettings();
			}
		}

		private void InitFromSettings()
		{
			// The password setting is stored encoded and decoded here; a missing key yields an
			// empty string, and every accessor gets an empty table name.
			var server = _settingsService.GetValue(KwpKeys.KwpDbServer, "");
			var db = _settingsService.GetValue(KwpKeys.KwpDbDatabase, "");
			var user = _settingsService.GetValue(KwpKeys.KwpDbUser, "");
			var password = _settingsService.GetValue(KwpKeys.KwpDbPassword, "");

			var serverInfo = new KWPServerInfo()
			{
				Server = server,
				DBName = db,
				User = user,
				Password = SolmeRo.Common.Data.PasswordHelper.Decode(password)
			};

			Adressen.Init(serverInfo, "");
			Projekte.Init(serverInfo, "");
			Regie.Init(serverInfo, "");
			Bestellungen.Init(serverInfo, "");
			BstLager.Init(serverInfo, "");
			EingangsRechungsbuch.Init(serverInfo, "");
			Benutzer.Init(serverInfo, "");
			Archiv.Init(serverInfo, "");
		}

		private void InitFromMandant()
		{
			var mandant = _mandantenService.CurrentMandant;

			InitFromKwpDetailInfo(Adressen, mandant.KwpDetailInfos?.KwpAdressen, mandant);
			InitFromKwpDetailInfo(Projekte, mandant.KwpDetailInfos?.KwpProjekt, mandant);
			InitFromKwpDetailInfo(Regie, mandant.KwpDetailInfos?.KwpRegie, mandant);
			InitFromKwpDetailInfo(Bestellungen, mandant.KwpDetailInfos?.KwpBestellung, mandant);
			InitFromKwpDetailInfo(BstLager, mandant.KwpDetailInfos?.KwpBaustellenlager, mandant);
			InitFromKwpDetailInfo(EingangsRechungsbuch, mandant.KwpDetailInfos?.KwpEingangsRechnungsBuch, mandant);
			InitFromKwpDetailInfo(Benutzer, mandant.KwpDetailInfos?.KwpBenutzer, mandant);
			InitFromKwpDetailInfo(Archiv, mandant.KwpDetailInfos?.KwpArchiv, mandant);
		}

		/// <summary>
		/// Each field is chosen on its own: a non-null detail value wins, else a non-empty Mandant
		/// value, else the global setting. For example, with detail KwpSqlServer null, Mandant
		/// KwpSqlServer empty and setting KwpDbServer "SRV1", the server is SRV1; an empty string
		/// in the detail info still wins because ?? checks only for null.
		/// </summary>
		private void InitFromKwpDetailInfo(KwpDataAccessBase kwpDataAccess, KwpDetailInfoItem kwpDetailInfo, MandantenInfo mandant)
		{
			// Detail-Info immer vor Mandanten-Info prüfen

			var server = mandant.KwpSqlServer;
			if (string.IsNullOrEmpty(server))
			{
				server = _settingsService.GetValue(KwpKeys.KwpDbServer, "");
			}

			var db = mandant.KwpDbName;
			if (string.IsNullOrEmpty(db))
			{
				db = _settingsService.GetValue(KwpKeys.KwpDbDatabase, "");
			}

			var user = mandant.KwpDbUser;
			if (string.IsNullOrEmpty(user))
			{
				user = _settingsService.GetValue(KwpKeys.KwpDbUser, "");
			}

			// The Mandant password is taken as is, while the settings fallback is decoded first.
			var password = mandant.KwpDbPassword;
			if (string.IsNullOrEmpty(password))
			{
				password = PasswordHelper.Decode(_settingsService.GetValue(KwpKeys.KwpDbPassword, ""));
			}

			var serverInfo = new KWPServerInfo()
			{
				Server = kwpDetailInfo?.KwpSqlServer ?? server,
				DBName = kwpDetailInfo?.KwpDbName ?? db,
				User = kwpDetailInfo?.KwpDbUser ?? user,
				Password = kwpDetailInfo?.KwpDbPassword ?? password
			};

			// Without detail info the table name passed is null.
			kwpDataAccess.Init(serverInfo, kwpDetailInfo?.KwpTabellenName);
		}
	}
}
