/*
 * Derives a document's due date from its payment-term lines by trying four sources in a fixed
 * order and keeping the first that yields a date: explicit term dates, net terms read by
 * KositTagReader, the deadline of a stage without discount, and net terms read from free text.
 * Only the first source returns no hints. Each later source attaches one SkontoHinweis that marks
 * the date as derived, with a confidence that drops from source to source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EinkaufsMonitorBL.Data.HT.Skonto;

internal sealed record FaelligkeitsResult(
	DateTime? Datum,
	IReadOnlyList<SkontoHinweis> Hinweise);

internal static class FaelligkeitsMapper
{
	internal static FaelligkeitsResult From(
		IReadOnlyList<Zahlungsbedingung> bedingungen,
		DateTime? belegDatum,
		bool abbuchung)
	{
		// An explicit date always wins over a derived one; the confidence values 0.95, 0.80 and
		// 0.70 fall with each later source.
		if(FromZahlungstermine(bedingungen, belegDatum, abbuchung) is { } datum)
			return new FaelligkeitsResult(datum, Array.Empty<SkontoHinweis>());

		if(FromKositTag(bedingungen, belegDatum) is { } kositDatum)
			return Abgeleitet(kositDatum, "Faelligkeit stammt aus der Zahlungsbedingung als Text (Stufe ohne Abzug), nicht aus einem Faelligkeitsdatum.", 0.95m);

		if(FromStufeOhneAbzug(bedingungen) is { } stufenDatum)
			return Abgeleitet(stufenDatum, "Faelligkeit stammt aus der Frist einer Stufe ohne Abzug, nicht aus einem Faelligkeitsdatum.", 0.80m);

		if(FromFreiText(bedingungen, belegDatum) is { } freiDatum)
			return Abgeleitet(freiDatum, "Faelligkeit stammt aus dem Text der Zahlungsbedingung (netto, ohne Abzug), nicht aus einem Faelligkeitsdatum.", 0.70m);

		// No source found a date, so Datum is null and no hint is attached.
		return new FaelligkeitsResult(null, Array.Empty<SkontoHinweis>());
	}

	private static FaelligkeitsResult Abgeleitet(DateTime datum, string text, decimal confidence) =>
		new(datum, new[] { new SkontoHinweis(
			"FAELLIGKEIT_AUS_TEXT", text, "FaelligkeitsDatum", confidence) });

	/// <summary>
	/// Fälligkeitsdatum aus den Terminzeilen ohne Prozent und Betrag, bevorzugt aus einer Zeile ohne Skonto im Text.
	/// Sonst der späteste Termin der übrigen Zeilen, zuletzt der späteste Verzugstermin.
	/// </summary>
	private static DateTime? FromZahlungstermine(IReadOnlyList<Zahlungsbedingung> bedingungen, DateTime? belegDatum, bool abbuchung)
	{
		var termine = bedingungen.Where(b => b.Prozent is null && b.Betrag is null && b.FaelligkeitsDatum.HasValue).ToList();
		// Pure date lines (no percent, no amount) come first: the first whose text has no
		// recognizable discount wording, otherwise simply the first of them.
		var fallbackTermin = termine.FirstOrDefault(b => !HatSkontoImText(b.Description)) ?? termine.FirstOrDefault();

		if(fallbackTermin?.FaelligkeitsDatum is { } fallbackDatum)
			return fallbackDatum;

		// Next comes the latest date of lines that are not IsVerzug, skipping discount lines whose
		// discount deadlines all fall on or after their own date unless the document is paid by
		// direct debit; if none remain, the latest IsVerzug date is used.
		return Spaeteste(bedingungen
			.Where(b => !b.IsVerzug && (abbuchung || !IstSkontofristImTermin(b, belegDatum)))
			.Select(b => b.FaelligkeitsDatum))
			?? Spaeteste(bedingungen.Where(b => b.IsVerzug).Select(b => b.FaelligkeitsDatum));
	}

	/// <summary>
	/// This source needs a document date; without one it is skipped even if the texts contain
	/// terms.
	/// </summary>
	private static DateTime? FromKositTag(IReadOnlyList<Zahlungsbedingung> bedingungen, DateTime? belegDatum) =>
		belegDatum is { } tag
			? Spaeteste(bedingungen.Select(b => KositTagReader.NettoFaelligkeit(b.Description, tag)))
			: null;

	/// <summary>
	/// Die Frist einer Stufe ohne Skonto gilt als Zahlungsfrist.
	/// Bei mehreren Stufen die späteste.
	/// </summary>
	private static DateTime? FromStufeOhneAbzug(IReadOnlyList<Zahlungsbedingung> bedingungen) =>
		Spaeteste(bedingungen
			.Where(b => (!b.IsVerzug && (b.Prozent is null or 0)) && b.Betrag is null or 0)
			.Select(b => b.SkontoDatum));

	private static DateTime? FromFreiText(IReadOnlyList<Zahlungsbedingung> bedingungen, DateTime? belegDatum) =>
		Spaeteste(bedingungen
			.Where(b => !b.IsVerzug)
			.Select(b => FreeTextReader.NettoFaelligkeit(b.Description, belegDatum)));

	/// <summary>
	/// Eine Zeile mit Skonto, deren Skontostufen alle nicht vor ihrem Fälligkeitsdatum liegen.
	/// </summary>
	private static bool IstSkontofristImTermin(Zahlungsbedingung bedingung, DateTime? belegDatum)
	{
		// A line with no stages gives true because All is true on an empty sequence; if the line's
		// own FaelligkeitsDatum is null, any dated stage compares false and the result is false.
		if(!bedingung.IsVerzug && (bedingung.Prozent > 0 || bedingung.Betrag is > 0 or < 0) &&
			SkontoMapper.Stufen(bedingung, belegDatum).All(stufe => stufe.Datum is not { } datum || datum >= bedingung.FaelligkeitsDatum))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Eine Zeile trägt Skonto, wenn ihr Text eine erkennbare Skontoangabe enthält.
	/// </summary>
	private static bool HatSkontoImText(string description) =>
		KositTagReader.Read(description, null).Count > 0 || FreeTextReader.Read(description, null).Any(angabe => angabe.IsSkonto);

	private static DateTime? Spaeteste(IEnumerable<DateTime?> termine)
	{
		// Null entries are dropped, and an empty or all-null input yields null instead of letting
		// Max throw.
		var gefunden = termine.OfType<DateTime>().ToList();
		return gefunden.Count > 0 ? gefunden.Max() : null;
	}
}
