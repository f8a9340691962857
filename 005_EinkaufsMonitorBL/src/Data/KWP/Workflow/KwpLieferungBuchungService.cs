/*
 * Books the matched positions of a delivery note as Lieferung rows in the KWP order database
 * inside one transaction and reports booked and skipped counts. Entries are filtered before any
 * connection is opened. The order, its positions and its deliveries are then reloaded, and one
 * delivery per bookable entry is written with a key from NaechsteLieferLfdNr. Positions and the
 * order are marked once fully delivered. Any exception rolls back, and Disconnect runs on every
 * path that reached Connect.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using Serilog;

namespace EinkaufsMonitorBL.Data.KWP.Workflow
{
	/// <summary>
	/// Success is set only after a commit, so every early return leaves it false with the reason in
	/// Hinweis.
	/// </summary>
	public class LieferungBuchungResult
	{
		public bool Success { get; set; }
		public int Gebucht { get; set; }
		public int UebersprungenMengenDifferenz { get; set; }
		public int UebersprungenSchonGebucht { get; set; }
		public int UebersprungenErGesperrt { get; set; }
		public int UebersprungenNichtBuchbar { get; set; }
		public string Hinweis { get; set; } = string.Empty;

		/// <summary>
		/// Entries added before an exception remain here although the transaction was rolled back
		/// and Success is false.
		/// </summary>
		public List<BstLagerBuchungsPosition> GebuchtePositionen { get; } = new();
	}

	public class KwpLieferungBuchungService : IKwpLieferungBuchungService
	{
		private readonly IKwpDataService _kwpDataService;

		public KwpLieferungBuchungService(IKwpDataService kwpDataService)
		{
			_kwpDataService = kwpDataService;
		}

		public LieferungBuchungResult BucheLieferschein(Beleg beleg, BestellungAbgleichResult abgleich, string currentUser)
		{
			LieferungBuchungResult result = new();
			if (beleg is null || abgleich is null)
			{
				result.Hinweis = "Kein Lieferschein oder Abgleich-Ergebnis übergeben.";
				return result;
			}
			if (string.IsNullOrWhiteSpace(beleg.BestellNummer))
			{
				result.Hinweis = "Keine Bestellnummer am Lieferschein gesetzt.";
				return result;
			}
			if (abgleich.Bestellung is null)
			{
				result.Hinweis = $"Bestellung '{beleg.BestellNummer}' nicht in KWP gefunden.";
				return result;
			}

			// Entries lacking UglPosition or BestellPosition are skipped uncounted. The checks run
			// in order, so an entry both ER-linked and already booked counts only as
			// UebersprungenErGesperrt.
			List<BestellungAbgleichEintrag> eintraege = abgleich.Eintraege ?? new();
			List<BestellungAbgleichEintrag> bucher = new();
			foreach (BestellungAbgleichEintrag e in eintraege)
			{
				if (e.UglPosition is null || e.BestellPosition is null)
				{
					continue;
				}
				if (e.IstErVerknuepft)
				{
					result.UebersprungenErGesperrt++;
					continue;
				}
				if (e.IstGebucht)
				{
					result.UebersprungenSchonGebucht++;
					continue;
				}
				switch (e.Status)
				{
					case PositionAbgleichStatus.Uebereinstimmung:
					case PositionAbgleichStatus.ManuellOk:
					case PositionAbgleichStatus.Teillieferung:
						bucher.Add(e);
						break;
					case PositionAbgleichStatus.MengenDifferenz:
					case PositionAbgleichStatus.Ueberlieferung:
						result.UebersprungenMengenDifferenz++;
						break;
					default:
						result.UebersprungenNichtBuchbar++;
						break;
				}
			}

			// Returning here happens before Connect, so no connection is opened.
			if (bucher.Count == 0)
			{
				result.Hinweis = "Keine buchbaren Positionen.";
				return result;
			}

			string bestellNr = beleg.BestellNummer.Trim();
			try
			{
				_kwpDataService.Bestellungen.Connect();
				_kwpDataService.Bestellungen.BeginTransaction();

				IKwpAccess<Bestellung> bestellungAccess = _kwpDataService.Bestellungen.BestellungAccess;
				IKwpAccess<BestellPos> bestellPosAccess = _kwpDataService.Bestellungen.BestellungPosAccess;
				IKwpAccess<Lieferung> lieferungAccess = _kwpDataService.Bestellungen.LieferungAccess;

				// The order is read again by the trimmed number inside the transaction; if it is
				// missing, the transaction is rolled back and the finally block disconnects.
				Bestellung? bestellung = bestellungAccess.GetItemsWhere(b => b.BestellNr == bestellNr).FirstOrDefault();
				if (bestellung is null)
				{
					_kwpDataService.Bestellungen.RollbackTransaction();
					result.Hinweis = $"Bestellung '{bestellNr}' nicht in KWP gefunden.";
					return result;
				}

				List<BestellPos> positionen = bestellPosAccess.GetItemsWhere(p => p.BestellNr == bestellNr).ToList();
				// ToDictionary throws on a duplicate BestKey, which rolls back everything through
				// the catch. It holds the same objects as positionen, so status changes made
				// through it are seen by the completion check after the loop.
				Dictionary<string, BestellPos> posByKey = positionen.ToDictionary(p => p.BestKey);
				Dictionary<string, List<Lieferung>> byBest = lieferungAccess
					.GetItemsWhere(l => l.BestellNr == bestellNr)
					.ToList()
					.Where(l => !string.IsNullOrEmpty(l.BestKey))
					.GroupBy(l => l.BestKey)
					.ToDictionary(g => g.Key, g => g.ToList());

				string vorgangsNr = bestellung.VorgangsNr ?? string.Empty;
				DateTime lsDatum = beleg.BelegDatum;
				string lsNr = beleg.BelegNummer?.Trim() ?? string.Empty;

				foreach (BestellungAbgleichEintrag e in bucher)
				{
					// A bookable entry without BestKey moves to the not-bookable counter instead
					// of being booked.
					string? bestKey = e.BestellPosition!.BestKey;
					if (string.IsNullOrEmpty(bestKey))
					{
						result.UebersprungenNichtBuchbar++;
						continue;
					}

					if (!byBest.TryGetValue(bestKey, out List<Lieferung>? vorhandene))
					{
						vorhandene = new List<Lieferung>();
					}
					// For example, BestKey "P01" with stored keys "P010000" and "P010001" gives
					// lfd 2 and the new key "P010002".
					int lfd = NaechsteLieferLfdNr(vorhandene, bestKey);
					string lieferKey = bestKey + lfd.ToString("D4");

					decimal menge = e.UglPosition!.EffektiveMenge ?? e.UglPosition.Menge;
					Lieferung lieferung = new()
					{
						LieferKey = lieferKey,
						BestKey = bestKey,
						BestellNr = bestellNr,
						LSNr = lsNr,
						LSDatum = lsDatum,
						LieferMenge = (float?)menge,
						BuchungsMK = 1,
						BuchungAuf = vorgangsNr,
						ErfasstDurch = currentUser,
						ErfasstAm = DateTime.Now
					};
					lieferungAccess.Save(lieferung);
					// Storing the new row back lets a later entry with the same BestKey in this
					// run get the next number and count toward the delivered total.
					vorhandene.Add(lieferung);
					byBest[bestKey] = vorhandene;

					result.GebuchtePositionen.Add(new BstLagerBuchungsPosition(e.UglPosition, menge));

					if (posByKey.TryGetValue(bestKey, out BestellPos? pos))
					{
						double gebuchtGesamt = vorhandene.Sum(l => (double?)l.LieferMenge ?? 0);
						// The tolerance absorbs float rounding: BestMenge 10 with deliveries 4 and
						// 5.9995 gives 9.9995 + 0.001 >= 10, so Status becomes 3. The position is
						// saved only when its status changes.
						if (pos.BestMenge.HasValue && gebuchtGesamt + 0.001 >= pos.BestMenge.Value && pos.Status != 3)
						{
							pos.Status = 3;
							bestellPosAccess.Save(pos);
						}
					}

					result.Gebucht++;
				}

				// The order is marked only if it has positions and every one has Status 3,
				// including positions completed by earlier bookings.
				if (positionen.Count > 0 && positionen.All(p => p.Status == 3))
				{
					if (bestellung.BestellFortschritt != 4)
					{
						bestellung.BestellFortschritt = 4;
						bestellungAccess.Save(bestellung);
					}
				}

				_kwpDataService.Bestellungen.CommitTransaction();
				result.Success = true;
				Log.Information(
					"LS verbuchen {Beleg}/{Best}: gebucht={N}, uebersprungen MD={MD} schon={S} ER={ER} nb={NB}",
					beleg.BelegNummer, bestellNr, result.Gebucht,
					result.UebersprungenMengenDifferenz, result.UebersprungenSchonGebucht,
					result.UebersprungenErGesperrt, result.UebersprungenNichtBuchbar);
			}
			catch (Exception ex)
			{
				// Rollback errors are swallowed so the original exception is logged and returned.
				// This path is also taken when Connect or BeginTransaction threw.
				try { _kwpDataService.Bestellungen.RollbackTransaction(); } catch { }
				Log.Error(ex, "Fehler beim Verbuchen des Lieferscheins {Beleg}/{Best}", beleg.BelegNummer, bestellNr);
				result.Hinweis = "Fehler beim Buchen: " + ex.Message;
				result.Success = false;
			}
			finally
			{
				_kwpDataService.Bestellungen.Disconnect();
			}
			return result;
		}

		/// <summary>
		/// Returns the highest integer suffix after bestKey plus one, ignoring trailing blanks on
		/// both keys. Keys not longer than the prefix, not starting with it, or with a non-numeric
		/// suffix are ignored. If none qualifies, the count of all deliveries is returned, for
		/// example 0 for an empty list.
		/// </summary>
		public static int NaechsteLieferLfdNr(IEnumerable<Lieferung> vorhandene, string bestKey)
		{
			int max = -1;
			string prefix = (bestKey ?? string.Empty).TrimEnd();
			foreach (Lieferung l in vorhandene)
			{
				string key = l.LieferKey?.TrimEnd() ?? string.Empty;
				if (key.Length <= prefix.Length || !key.StartsWith(prefix, StringComparison.Ordinal))
				{
					continue;
				}
				if (int.TryParse(key.Substring(prefix.Length), out int lfd) && lfd > max)
				{
					max = lfd;
				}
			}
			return max < 0 ? vorhandene.Count() : max + 1;
		}
	}
}
