/*
 * Fills a document's payment terms from the supplier master data. It finds the supplier by the
 * document's address abbreviation and, if master terms exist, computes the discount and due dates
 * from the document date according to the supplier's SkontoArt. It then sets direct debit,
 * discount base, percent, both dates and the discount amount on the document. The four DateTime
 * extension methods turn a count of days into a date for the different SkontoArt values.
 */
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using Serilog;
using System;
using System.Linq;

namespace EinkaufsMonitorBL.Data.HT
{
	/// <summary>
	/// Bestimmung der Zahlungskonditionen aus den in der KWP hinterlegten Zahlungsbedingungen des Lieferanten
	/// </summary>
	public static class Zahlungskonditionen
	{
		/// <summary>
		/// Bestimmung der Zahlungskonditionen aus den in der KWP hinterlegten Zahlungsbedingungen des Lieferanten
		/// </summary>
		/// <param name="beleg"></param>
		/// <param name="lieferantenService"></param>
		public static void ZkAusLieferantenstamm(Beleg beleg, ILieferantenService lieferantenService)
		{
			// Any exception is logged with the document number and swallowed; the document then
			// keeps its terms unchanged.
			try
			{
				// An empty abbreviation is logged as an error, while a supplier missing from the
				// list below returns without any log entry.
				if(string.IsNullOrEmpty(beleg.LieferantAdressKuerzel))
				{
					Log.Error($"Beleg {beleg.BelegNummer}: Fehler bei der Bestimmung der Zahlungskonditionen aus dem KWP-Lieferanten. Lieferantenkürzel ist leer.");
					return;
				}
				// The first supplier with an equal abbreviation is used; string equality here is
				// ordinal and case-sensitive.
				var lieferantInfos = lieferantenService.GetLieferantenInfos().FirstOrDefault(l => l.AdrKuerzel == beleg.LieferantAdressKuerzel);
				if(lieferantInfos == null)
					return;
				if(lieferantInfos.KwpKonditionenVorhanden)
				{
					var skontoProzent1 = lieferantInfos.Skonto;

					var skontoVonTagen = lieferantInfos.SkontoTage;

					var nettoTage = lieferantInfos.NettoTage;

					DateTime faelligkeitsDatum;
					DateTime skontoDatum1;
					// The discount date and the due date always follow the same rule, and unknown
					// SkontoArt values fall back to calendar days.
					switch(lieferantInfos.SkontoArt)
					{
						case (int)KwpSkontoArt.KalendertageBilanzStichtag:
							faelligkeitsDatum = beleg.BelegDatum.AddDays(nettoTage);
							skontoDatum1 = beleg.BelegDatum.AddDays(skontoVonTagen);
							break;
						case (int)KwpSkontoArt.TagImMonat:
							faelligkeitsDatum = beleg.BelegDatum.DayInMonth(nettoTage);
							skontoDatum1 = beleg.BelegDatum.DayInMonth(skontoVonTagen);
							break;
						case (int)KwpSkontoArt.Arbeitstage:
							faelligkeitsDatum = beleg.BelegDatum.AddWorkinDays(nettoTage);
							skontoDatum1 = beleg.BelegDatum.AddWorkinDays(skontoVonTagen);
							break;
						case (int)KwpSkontoArt.TagImFolgemonat:
							faelligkeitsDatum = beleg.BelegDatum.DayInNextMonth(nettoTage);
							skontoDatum1 = beleg.BelegDatum.DayInNextMonth(skontoVonTagen);
							break;
						case (int)KwpSkontoArt.TagImFolgenachfolgemonat:
							faelligkeitsDatum = beleg.BelegDatum.DayInNextNextMonth(nettoTage);
							skontoDatum1 = beleg.BelegDatum.DayInNextNextMonth(skontoVonTagen);
							break;
						default:
							faelligkeitsDatum = beleg.BelegDatum.AddDays(nettoTage);
							skontoDatum1 = beleg.BelegDatum.AddDays(skontoVonTagen);
							break;
					}

					beleg.Abbuchung = lieferantInfos.Abbuchung;
					// The discount base is the full gross total of the document.
					beleg.SkontoBasis = beleg.BruttoGesamtBetrag;

					beleg.SkontoProzent1 = skontoProzent1;
					beleg.FaelligkeitsDatum = faelligkeitsDatum;
					beleg.SkontoDatum1 = skontoDatum1;

					// The amount is rounded to two places, with midpoints to even by default; for
					// example, 1000.00 at 2 gives 20.00. A null product makes Value throw, which
					// the catch logs after the fields above are already set.
					beleg.SkontoBetrag1 = Math.Round((beleg.SkontoBasis * beleg.SkontoProzent1 / 100.0m).Value, 2);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Rechnung {beleg.BelegNummer}: Fehler bei der Bestimmung der Zahlungskonditionen aus dem KWP-Lieferanten {beleg.LieferantAdressKuerzel}.");
			}
		}

		/// <summary>
		/// Only Saturday and Sunday are skipped, with no holidays: Friday plus 1 gives Monday. Zero
		/// or negative days return the input unchanged.
		/// </summary>
		public static DateTime AddWorkinDays(this DateTime dateTime, int days)
		{
			var result = dateTime;
			while(days > 0)
			{
				result = result.AddDays(1);
				if(result.DayOfWeek != DayOfWeek.Saturday && result.DayOfWeek != DayOfWeek.Sunday)
				{
					--days;
				}
			}
			return result;
		}

		/// <summary>
		/// A day not after the current day moves to the next month: from the 15th, day 20 gives the
		/// 20th of this month, while day 15 or 10 gives next month. The time of day is dropped, and
		/// the constructor throws if the day does not exist in the target month, for example 31 in
		/// April.
		/// </summary>
		public static DateTime DayInMonth(this DateTime dateTime, int day)
		{
			var result = dateTime;
			if(day <= result.Day)
			{
				result = result.AddMonths(1);
			}
			result = new DateTime(result.Year, result.Month, day);
			return result;
		}

		/// <summary>
		/// This always uses the following month regardless of the current day, with the same
		/// day-range rule as DayInMonth.
		/// </summary>
		public static DateTime DayInNextMonth(this DateTime dateTime, int day)
		{
			var result = dateTime;
			result = result.AddMonths(1);
			result = new DateTime(result.Year, result.Month, day);
			return result;
		}

		/// <summary>
		/// This moves two months ahead; from 31 December, AddMonths(2) lands in February, where day
		/// 30 throws.
		/// </summary>
		public static DateTime DayInNextNextMonth(this DateTime dateTime, int day)
		{
			var result = dateTime;
			result = result.AddMonths(2);
			result = new DateTime(result.Year, result.Month, day);
			return result;
		}
	}
}
