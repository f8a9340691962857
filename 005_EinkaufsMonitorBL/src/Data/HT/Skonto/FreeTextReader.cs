using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;


namespace EinkaufsMonitorBL.Data.HT.Skonto
    {
    /// <summary>
    /// Liest die kaufmaennischen Bedingungen aus freiem Text.
    /// </summary>
    ///--------------------------------------------------------------------------------------------------
    internal static class FreeTextReader
        {
        // Optionen der Ausdruecke und das Zahlformat fuer Betraege.
        private const RegexOptions Optionen =
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant;
        private const string Zahlwert = @"\d{1,3}(?:\.\d{3})+(?:,\d{1,2})?|\d+,\d{1,2}|\d+(?:\.\d{1,2})?";

        // "Rabatt" ist bewusst nicht dabei.
        private static readonly Regex SkontoReference = new(
            @"skonto" +
            @"|abz(?:u|ü|ue)g|nachlass|\bsk\.|\bskt\b" +
            @"|discount|escompte|sconto",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // "ohne Abzug"/"netto Kasse" schliesst einen Nachlass ausdruecklich aus.
        private static readonly Regex WithoutAbzug = new(
            @"ohne\s+(?:abzug|skonto)|netto\s*kasse",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Ein Prozentsatz: eine Zahl mit "%", "Prozent" oder "v. H.". Eine Zahl, vor der eine
        // Ziffer, ein Punkt oder ein Komma steht, ist nicht der Anfang eines Prozentsatzes.
        private static readonly Regex Prozentsatz = new(
            @"(?<![\d.,])(\d{1,2}(?:[.,]\d{1,3})?)\s*" +
            @"(?:%|prozent\b|v\.\s?h\.)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Was neben einem Skontosatz stehen kann, ohne Skonto zu gehoeren: Mehrwertsteuer (auch
        // "ust"/"vat"), Zinsen, Verzug, Mahnung und Anzahlungen. Ein Satz, der davon handelt, ist
        // kein Skontosatz.
        private static readonly Regex FremderSatz = new(
            @"mwst|mehrwertsteuer|umsatzsteuer|\bust\b|\bvat\b" +
            @"|zins|verzug|mahn|anzahlung|vorauszahlung|abschlagszahlung",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Ein Datum mit Jahreszahl: TT.MM.JJJJ, TT/MM/JJ oder JJJJ-MM-TT.
        // Der Trenner muss innerhalb der Zahl gleich sein: ein "6-7.4.2021" ist weder das eine
        // noch das andere und wird nicht geraten.
        private static readonly Regex Date = new(
            @"(?<!\d)(\d{1,2})([./])(\d{1,2})\2(\d{4}|\d{2})(?!\d)" +
            @"|\b(\d{4})-(\d{1,2})-(\d{1,2})\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // "5.11." ohne Jahreszahl. Danach darf keine Ziffer und kein Punkt folgen, damit ein Datum
        // mit Jahr (24.10.2025) nicht noch einmal gelesen wird.
        private static readonly Regex DateOhneJahr = new(
            @"(?<![\d.])(\d{1,2})\.(\d{1,2})\.(?![\d.])",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Ein Datum mit deutschem Monatsnamen, kurz oder lang, mit und ohne Punkt und Jahreszahl.
        private static readonly Regex DateMitMonatsname = new(
            @"(?<![\d.])(\d{1,2})\.?\s*(jan(?:uar)?|feb(?:ruar)?|m(?:ä|ae)rz|mrz" +
            @"|apr(?:il)?|mai|jun(?:i)?|jul(?:i)?|aug(?:ust)?" +
            @"|sep(?:t(?:ember)?)?|okt(?:ober)?|nov(?:ember)?|dez(?:ember)?)\b\.?" +
            @"(?:\s*(\d{4}))?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // "15. des Folgemonats" oder "15. d. 2. Folgemonats": der Tag im ersten bzw. genannten
        // Folgemonat nach dem Belegdatum.
        private static readonly Regex Folgemonat = new(
            @"(?<![\d.])(\d{1,2})\s*\.\s*(?:des\s+|d\.\s*)?(?:(\d)\s*\.\s*)?folge\s*m",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Ein Datum hinter "vom", "Liefer..." oder "Rechnung..." ("Lieferschein Nr. 3.099 vom
        // 29.03.2022") ist nicht das Zahlungsziel.
        private static readonly Regex FremdesDatum = new(
            @"(?:\bvom|liefer\w*|rechnung\w*)\s*:?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Eine Frist in Tagen, ohne Zusatz oder als Kalender-, Werk- oder Arbeitstage.
        // Ein "Tag" ohne Zusatz ist immer ein Kalendertag.
        private static readonly Regex Tagesfrist = new(
            @"(?<!\d)(\d{1,3})\s*(kalender|werk|arbeits)?\s*(?:tage?n?|days?|jours?)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Ein Text, der mit "netto" beginnt.
        private static readonly Regex NettoDanach = new(
            @"^\s*(?:netto|net)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Ein anderer Startpunkt der Frist: bei Eingang der Rechnung waere sie noch gar nicht
        // bekannt. Der Wortlaut hilft beim Hinweis, die Frist wird aber gleichwohl ab
        // Belegdatum gerechnet. Abnahme ist typisch fuer Projektrechnungen.
        private static readonly Regex AnderesEreignis = new(
            @"nach\s+(?:rechnungs)?(?:eingang|erhalt|zugang|lieferung|wareneingang|leistung|abnahme)" +
            @"|ab\s+(?:lieferung|wareneingang)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Betrag in Euro oder als Skonto-/Abzugsbetrag ausgewiesen.
        private static readonly Regex Betrag = new(
            @"(?:EUR|€)\s*(?<z>\d{1,3}(?:\.\d{3})+(?:,\d{1,2})?|\d+,\d{1,2}|\d+(?:\.\d{1,2})?)" +
            @"|\b(?<z>\d{1,3}(?:\.\d{3})+(?:,\d{1,2})?|\d+,\d{1,2}|\d+(?:\.\d{1,2})?)\s*(?:EUR|€)" +
            @"|(?:skonto-?betrag|abzugsbetrag)\s*:?\s*(?<z>\d{1,3}(?:\.\d{3})+(?:,\d{1,2})?|\d+,\d{1,2}|\d+(?:\.\d{1,2})?)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Angegebene Bemessungsgrundlage.
        private static readonly Regex Basis = new(
            @"(?:skontobasis|skontof(?:ä|ae)hig\w*(?:\s+betrag)?|warenwert|basis(?:betrag)?)" +
            @"\s*(?:von|:)?\s*(?:EUR|€)?\s*" +
            @"(?<z>\d{1,3}(?:\.\d{3})+(?:,\d{1,2})?|\d+,\d{1,2}|\d+(?:\.\d{1,2})?)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // "netto", "net" oder "ohne Abzug"/"ohne Skonto" kennzeichnen das Nettozahlungsziel.
        private static readonly Regex Netto = new(
            @"\bnetto\b|\bnet\b|ohne\s+(?:abzug|skonto)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Komma mit Leerzeichen, Semikolon und "oder" trennen Klauseln, ebenso eine Satzgrenze:
        // ein Punkt nach einem Nicht-Ziffernzeichen vor einem Grossbuchstaben. Ein Punkt oder
        // Komma in Zahlen und Daten trennt nicht.
        private static readonly Regex Klauselgrenze = new(
            @",\s|;|\s(?:oder|or|ou)\s|(?<=\D\.)\s+(?=[A-ZÄÖÜ])",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // "bis (zum) <Zahl>" beginnt innerhalb einer Staffel die naechste Stufe.
        private static readonly Regex BisGrenze = new(
            @"(?=\bbis\s+(?:zum\s+)?\d)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Worte, die ein Zahlungsziel nennen.
        private static readonly Regex Zahlungsziel = new(
            @"zahlbar|(?:ü|ue)berweisen|f(?:ä|ae)llig",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // "sofort" meint ein Zahlungsziel am Belegdatum.
        private static readonly Regex Sofort = new(
            @"\bsofort\b|\bimmediately\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Liest alle Bedingungen im Text. Ergaenzungen, die z.B. nur den Aufschlagbetrag nachreichen,
        /// werden mit der Stufe zusammengefuehrt, wenn es genau eine gibt, ersetzen sie aber nicht.
        /// </summary>
        /// <param name="description">Freitext; einzelne Zeilen getrennt untersucht.</param>
        /// <param name="belegDatum">Belegdatum; Bezug fuer Fristen in Tagen und Daten ohne Jahr.</param>
        ///--------------------------------------------------------------------------------------------------
        internal static IReadOnlyList<SkontoAngabe> Read (string? description, DateTime? belegDatum)
            {
            if (string.IsNullOrWhiteSpace (description))
                return Array.Empty<SkontoAngabe>();

            List<SkontoAngabe> angaben = description.Split ('\n')
                .SelectMany (line => ReadLine (line.Trim(), belegDatum)).ToList();

            // A supplement has neither a rate nor a date; it only carries a base or an amount,
            // such as "Skontobetrag: 12,40" on its own line.
            int stufen = angaben.Count (angabe => !IsErgaenzung (angabe));
            if (stufen == 0)
                {
                // With only supplements there is no step to merge into, so they are returned as
                // found.
                return angaben;
                }

            List<SkontoAngabe> ergaenzungen = angaben.Where (IsErgaenzung).ToList();
            List<SkontoAngabe> stuften = angaben.Where (angabe => !IsErgaenzung (angabe)).ToList();
            // Ergaenzungen werden nur uebernommen, wenn sie eindeutig zu einer Stufe gehoeren.
            if (stufen == 1)
            {
                // With exactly one step, this index is always 0; the step receives only the base
                // and amount the supplements fill in, and values the step already has are never
                // overwritten.
                int letzteStufe = stuften.FindIndex (angabe => angabe == stuften[^1]);
                stuften[letzteStufe] = ergaenzungen.Aggregate (stuften[letzteStufe],
                    (stufe, ergaenzung) => stufe with
                        {
                        Basis = stufe.Basis ?? ergaenzung.Basis,
                        Betrag = stufe.Betrag ?? ergaenzung.Betrag
                        });
            }
            // With two or more steps the supplements cannot be assigned to one of them and are
            // dropped.
            return stuften;
            }

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Das spaeteste Nettozahlungsziel im Text, aus Klauseln mit "netto" oder mit einem
        /// Zahlungsziel in einer Zeile ohne Skonto. null, wenn der Text keines nennt.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        internal static DateTime? NettoFaelligkeit (string? description, DateTime? belegDatum)
            {
            return String.IsNullOrWhiteSpace (description)
                ? null
                : description
                    .Split ('\n')
                    .SelectMany (line => Klauseln (line)
                        .Where (klausel => klausel.IsNetto || IsZahlungsziel (line, klausel))
                        .Select (klausel => NettoFrist (line[klausel.Start..klausel.Ende], belegDatum)))
                    .Max();
            }

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Eine Angabe ohne Prozentsatz und ohne Datum ergaenzt nur Basis oder Betrag einer Stufe.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static bool IsErgaenzung (SkontoAngabe angabe)
            {
            return angabe.Prozent is null && angabe.Datum is null;
            }

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Nennt die Klausel ein Zahlungsziel, und steht in der Zeile weder ein Skontobezug noch
        /// ein Prozentsatz?
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static bool IsZahlungsziel (string line, Klausel klausel)
            {
            string text = line[klausel.Start..klausel.Ende];

            return Zahlungsziel.IsMatch (text)
                && !SkontoReference.IsMatch (line)
                && !HatProzentsatz (line);
            }

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Die Frist einer Klausel ohne Prozentsatz: das erste Datum im Zeitfenster der Rechnung,
        /// sonst eine Frist in Kalendertagen ab Belegdatum, sonst bei "sofort" das Belegdatum.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static DateTime? NettoFrist (string klausel, DateTime? belegDatum)
            {
            // The first date inside the invoice window wins, before any day count or "sofort".
            Termin? termin = Termine (klausel, belegDatum).FirstOrDefault (t => ImFenster (t.Datum, belegDatum));
            if (termin is not null)
                {
                return termin.Datum;
                }

            if (belegDatum is not DateTime start)
                {
                return null;
                }

            Match tage = Tagesfrist.Match (klausel);
            if (tage.Success && IsKalendertage (tage) && Tage (tage) is int tageZahl)
                {
                return start.AddDays (tageZahl);
                }

            // "sofort" gives the invoice date itself as the net due date.
            return Sofort.IsMatch (klausel) ? start : null;
            }

        // ------------------------------------------------------------------------------------------
        private static IEnumerable<SkontoAngabe> ReadLine (string line, DateTime? belegDatum)
            {
            if (line.Length == 0)
                {
                return Array.Empty<SkontoAngabe>();
                }

            List<Klausel> klauseln = Klauseln (line);
            List<Prozent> prozente = Prozente (line, klauseln);

            Match bezug = SkontoReference.Match (line);
            // Without a discount word, several rates are too ambiguous, and a single rate counts
            // only if a deadline can be found for it.
            if (!bezug.Success)
                {
                // Ohne das Wort "Skonto" gilt eine Prozentangabe nur, wenn sie die einzige im Text ist.
                if (prozente.Count != 1)
                    {
                    return Array.Empty<SkontoAngabe>();
                    }

                Prozent allein = prozente[0];
                Frist ab = ReadFrist (line, klauseln, allein.Index, belegDatum, false);
                // A rate without a discount word and without a date is probably something else and
                // is not reported.
                return ab.Datum is null
                    ? Array.Empty<SkontoAngabe>()
                    : [Angabe (allein.Wert, null, null, ab, SkontoSource.FreeTextInferred)];
                }

            // Ein Staffeltext nennt mehrere Prozentsaetze mit je einer eigenen Frist
            // ("0,95% bei Zahlung bis zum 12.08. und 1% bei Zahlung bis zum 18.08."). Je Klausel
            // zaehlt der erste Prozentsatz, und jede Stufe sucht ihre Frist nur in ihrer Klausel.
            List<Prozent> stufen = prozente
                .GroupBy (prozent => klauseln.FindIndex (klausel => klausel.Enthaelt (prozent.Index)))
                .Select (gruppe => gruppe.First()).ToList();
            // Only one step per clause is kept, so a tiered text needs at least two clauses with a
            // rate each; each step then looks for its deadline only inside its own clause.
            if (stufen.Count >= 2)
                {
                return stufen
                    .Select (prozent => Angabe (prozent.Wert, null, null,
                        ReadFrist (line, klauseln, prozent.Index, belegDatum, true), SkontoSource.FreeText))
                    .ToList();
                }

            // Einfacher Text "2% Skonto 15 Tage netto": es gilt der Prozentsatz, der dem Skontobezug
            // am naechsten steht.
            Prozent? prozent = prozente.MinBy (prozent => Math.Abs (prozent.Index - bezug.Index));
            // "ohne Abzug" or "netto Kasse" without any rate means the line excludes a discount
            // rather than naming one.
            if (prozent is null && WithoutAbzug.IsMatch (line))
                {
                return Array.Empty<SkontoAngabe>();
                }

            Match basis = Basis.Match (line);
            decimal? basisWert = basis.Success ? Zahl.Lies (basis.Groups["z"].Value, true) : null;
            decimal? betrag = ReadBetrag (line, basis);

            // A discount word with no rate, amount or base, such as "Skonto siehe AGB", gives no
            // finding.
            if (prozent is null && betrag is null && basisWert is null)
                {
                return Array.Empty<SkontoAngabe>();
                }

            // Die Frist wird beim Prozentsatz gesucht, ohne ihn beim Skontobezug.
            int anker = prozent?.Index ?? bezug.Index;
            Frist frist = ReadFrist (line, klauseln, anker, belegDatum, false);
            return [Angabe (prozent?.Wert, basisWert, betrag, frist, SkontoSource.FreeText)];
            }

        private static SkontoAngabe Angabe (decimal? prozent, decimal? basis, decimal? betrag,
            Frist frist, SkontoSource source)
            {
            return new SkontoAngabe (prozent, basis, betrag, frist.Datum, source)
                {
                Befunde = frist.Befunde,
                DatumGerechnet = frist.Gerechnet
                };
            }

        /// <summary>
        /// Ein Abschnitt einer Zeile; IsNetto, wenn er "netto" ohne Prozentsatz nennt.
        /// </summary>
        private sealed record Klausel (int Start, int Ende, bool IsNetto)
            {
            internal bool Enthaelt (int index)
                {
                return index >= Start && index < Ende;
                }
            }

        private sealed record Prozent (int Index, decimal Wert);

        /// <summary>Ein Datum im Text, und ob es gerechnet ist.</summary>
        private sealed record Termin (int Index, DateTime Datum, bool Gerechnet = false);

        /// <summary>Eine Frist, die Befunde dazu und ob das Datum gerechnet ist.</summary>
        private sealed record Frist (DateTime? Datum, IReadOnlyList<SkontoBefund> Befunde,
            bool Gerechnet = false);

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Die Klauseln einer Zeile: ein "2% 10 Tage netto 30 Tage" und sein "oder"-Gegenstueck
        /// "3% 13 Tage netto 30 Tage" sind je eine Bedingung; Komma, Semikolon und "oder" halten
        /// sie auseinander. Eine Klausel mit einer Staffel wird zusaetzlich an "bis (zum)" geteilt.
        /// </summary>
        private static List<Klausel> Klauseln (string line)
            {
            List<Klausel> klauseln = [];
            foreach (var (start, ende) in Teile (line, 0, line.Length, Klauselgrenze))
                {
                string teil = line[start..ende];
                // Mehrere Prozentsaetze - oder einer neben "netto" - heissen Staffel: jede Stufe
                // beginnt an ihrem "bis (zum)" und hat ihre eigene Frist.
                List<(int Start, int Ende)> stufen = AnzahlProzentsaetze (teil) >= 2
                    || (AnzahlProzentsaetze (teil) == 1 && Netto.IsMatch (teil))
                        ? Teile (line, start, ende, BisGrenze)
                        : [(start, ende)];
                klauseln.AddRange (stufen.Select (teil =>
                    new Klausel (teil.Start, teil.Ende,
                        Netto.IsMatch (line[teil.Start..teil.Ende]) && !HatProzentsatz (line[teil.Start..teil.Ende]))));
                }
            return klauseln;
            }

        /// <summary>
        /// Die nicht leeren Teile von <paramref name="start"/> bis <paramref name="ende"/> zwischen
        /// den Treffern von <paramref name="grenze"/>.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static List<(int Start, int Ende)> Teile (string line, int start, int ende,
            Regex grenze)
            {
            List<(int Start, int Ende)> teile = [];
            int teilStart = start;
            // Matches are found in the substring, so match.Index is relative to start and is
            // shifted back into line coordinates.
            foreach (Match match in grenze.Matches (line[start..ende]))
                {
                int teilEnde = start + match.Index;
                // Empty parts between adjacent separators, or at the start and end, are skipped.
                if (teilEnde > teilStart)
                    {
                    teile.Add ((teilStart, teilEnde));
                    }
                teilStart = teilEnde + match.Length;
                }
            if (ende > teilStart)
                {
                teile.Add ((teilStart, ende));
                }
            return teile;
            }

        /// <summary>Nennt der Text einen Prozentsatz?</summary>
        ///--------------------------------------------------------------------------------------------------
        private static bool HatProzentsatz (string text)
            {
            return AnzahlProzentsaetze (text) > 0;
        }

        /// <summary>
        /// Wie viele Prozentsaetze eine skontotaugliche Hoehe haben: ueber 0 und hoechstens 100.
        /// </summary>
        private static int AnzahlProzentsaetze (string text)
            {
            // Values of 0 or above 100, such as "0%" or "150%", are not counted as rates.
            return Prozentsatz.Matches (text).Count (match =>
                Zahl.Lies (match.Groups[1].Value, false) is { } zahl && zahl > 0 && zahl <= 100);
            }

        private static List<Prozent> Prozente (string line, IReadOnlyList<Klausel> klauseln)
            {
            return Prozentsatz.Matches (line)
                .Select (match => (Index: match.Index, Wert: Zahl.Lies (match.Groups[1].Value, false)))
                .Where (treffer =>
                    treffer.Wert is { } wert && wert > 0 && wert <= 100
                    && !IsFremd (line, klauseln, treffer.Index))
                .Select (treffer => new Prozent (treffer.Index, treffer.Wert!.Value))
                .ToList();
            }

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Ein Prozentsatz bei Mehrwertsteuer, Zinsen, Mahnkosten etc ist keine Skontostufe.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static bool IsFremd (string line, IReadOnlyList<Klausel> klauseln, int index)
            {
            Klausel? klausel = klauseln.FirstOrDefault (klausel => klausel.Enthaelt (index));
            // A rate counts as foreign only if its clause names tax, interest and the like and no
            // discount; "2% Skonto zzgl. MwSt" stays a discount rate.
            return klausel is not null
                && FremderSatz.IsMatch (line[klausel.Start..klausel.Ende])
                && !SkontoReference.IsMatch (line[klausel.Start..klausel.Ende]);
            }

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Der erste Betrag ueber 0, der nicht in der Bemessungsgrundlage steht.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static decimal? ReadBetrag (string line, Match basis)
            {
            foreach (Match match in Betrag.Matches (line))
                {
                Group zahl = match.Groups["z"];
                // The base number lies inside the base match, so it is not read again as the
                // discount amount.
                if (basis.Success && zahl.Index >= basis.Index && zahl.Index < basis.Index + basis.Length)
                    {
                    continue;
                    }

                if (Zahl.Lies (zahl.Value, true) is { } wert && wert > 0)
                    {
                    return wert;
                    }
                }
            return null;
        }

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Die Frist zum Anker: das naechste Datum im Zeitfenster der Rechnung, sonst das naechste
        /// bis ein Jahr vor dem Belegdatum, sonst die naechste Tagesfrist ab Belegdatum. Mit
        /// <paramref name="nurEigeneKlausel"/> zaehlen nur Angaben in der Klausel des Ankers, sonst
        /// alle ausser denen in Netto-Klauseln.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static Frist ReadFrist (string line, IReadOnlyList<Klausel> klauseln, int anker,
            DateTime? belegDatum, bool nurEigeneKlausel)
            {
            Klausel? eigene = klauseln.FirstOrDefault (klausel => klausel.Enthaelt (anker));
            bool HoertZu (int index)
                {
                return nurEigeneKlausel
                    ? eigene?.Enthaelt (index) == true
                    : klauseln.FirstOrDefault (klausel => klausel.Enthaelt (index))?.IsNetto != true;
                }

            List<Termin> sind = Termine (line, belegDatum)
                .Where (termin => HoertZu (termin.Index)
                    && !FremdesDatum.IsMatch (line[..termin.Index]))
                .ToList();
            // Bevorzugt wird ein Datum im Zeitfenster der Rechnung, sonst eines, das hoechstens
            // ein Jahr vor dem Belegdatum liegt.
            Termin? termin = sind
                .Where (t => ImFenster (t.Datum, belegDatum)).MinBy (t => Math.Abs (t.Index - anker))
                ?? sind
                    .Where (t => IsKurzDavor (t.Datum, belegDatum)).MinBy (t => Math.Abs (t.Index - anker));
            if (termin is not null)
                {
                return new Frist (termin.Datum, [], termin.Gerechnet);
                }

            // Ein Datum, das nicht als Frist taugt, wird als Befund gemeldet.
            var offen = sind
                .Take (1)
                .Select (termin => new SkontoBefund ("SKONTO_UNVOLLSTAENDIG",
                    $"Das Datum {termin.Datum:yyyy-MM-dd} im Text liegt mehr als ein Jahr vor oder nach dem Belegdatum " +
                    "und wurde nicht als Skontofrist uebernommen.",
                    true))
                .ToList();

            Match? tage = Tagesfrist.Matches (line)
                .Where (match => HoertZu (match.Index))
                .MinBy (match => Math.Abs (match.Index - anker));
            // Without an invoice date a day count cannot become a date; any finding about a
            // rejected date is still returned.
            if (tage is null || belegDatum is not DateTime start)
                {
                return new Frist (null, offen);
                }

            // Working or business days would need a holiday calendar, so no date is computed for
            // them.
            if (!IsKalendertage (tage))
                {
                offen.Add (new SkontoBefund ("SKONTO_UNVOLLSTAENDIG",
                    "Die Frist ist in " + tage.Groups[2].Value + "tagen angegeben; ohne Kalender ist das Datum nicht bestimmbar.",
                    true));
                return new Frist (null, offen);
                }

            // The other event is checked across the whole line, and the deadline still counts from
            // the invoice date; the finding only flags it.
            Match ereignis = AnderesEreignis.Match (line);
            if (ereignis.Success)
                {
                offen.Add (new SkontoBefund ("SKONTO_UNVOLLSTAENDIG",
                    $"Die Frist zaehlt ab einem anderen Ereignis (\"{ereignis.Value}\"); "
                        + "gerechnet ist ab dem Belegdatum.", true));
                }

            // Counts of 0 or over 365 give no date, though the findings are kept.
            return Tage (tage) is int tageZahl
                ? new Frist (start.AddDays (tageZahl), offen)
                : new Frist (null, offen);
            }

        /// <summary>Ist die Frist in Kalendertagen? Kein Zusatz und "Kalender-" sind es; Werktage nicht.</summary>
        ///--------------------------------------------------------------------------------------------------
        private static bool IsKalendertage (Match tage)
            {
            string zusatz = tage.Groups[2].Value;
            return zusatz.Length == 0 || zusatz.Equals ("kalender", StringComparison.OrdinalIgnoreCase);
            }

        /// <summary>Die Tageszahl einer Fristangabe; nicht größer als ein Jahr.</summary>
        ///--------------------------------------------------------------------------------------------------
        private static int? Tage (Match match)
            {
            // 0 or more than 365 days gives null, so "400 Tage" is not read as a deadline.
            return int.TryParse (match.Groups[1].Value, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out int tage) && tage > 0 && tage <= 365
                    ? tage : null;
        }

        private static IEnumerable<Termin> Termine (string text, DateTime? belegDatum)
            {
            foreach (Match match in Date.Matches (text))
                {
                // Group 1 belongs to the day-first form; otherwise groups 5 to 7 hold the ISO form
                // year-month-day.
                DateTime? exakt = match.Groups[1].Success
                    ? BuildDate (match.Groups[4].Value, match.Groups[3].Value, match.Groups[1].Value)
                    : BuildDate (match.Groups[5].Value, match.Groups[6].Value, match.Groups[7].Value);
                if (exakt is DateTime datum)
                    yield return new Termin (match.Index, datum);
                }

            // Dates without a year and month-relative dates need an invoice date as reference;
            // fully dated matches are returned even without one.
            if (belegDatum is not DateTime start)
                {
                yield break;
                }

            foreach (Match match in DateOhneJahr.Matches (text))
                {
                DateTime? ohne = Naechstes (start, int.Parse (match.Groups[2].Value, CultureInfo.InvariantCulture),
                    int.Parse (match.Groups[1].Value, CultureInfo.InvariantCulture));
                if (ohne is DateTime zeit)
                    yield return new Termin (match.Index, zeit);
                }

            foreach (Match match in DateMitMonatsname.Matches (text))
                {
                int tag = int.Parse (match.Groups[1].Value, CultureInfo.InvariantCulture);
                int monat = Monat (match.Groups[2].Value);
                DateTime? datum = match.Groups[3].Success
                    ? BuildDate (match.Groups[3].Value, monat.ToString (CultureInfo.InvariantCulture),
                        match.Groups[1].Value)
                    : Naechstes (start, monat, tag);
                if (datum is DateTime zeit)
                    yield return new Termin (match.Index, zeit);
                }

            foreach (Match match in Folgemonat.Matches (text))
                {
                int tag = int.Parse (match.Groups[1].Value, CultureInfo.InvariantCulture);
                int vorMonaten = match.Groups[2].Success
                    ? int.Parse (match.Groups[2].Value, CultureInfo.InvariantCulture) : 1;
                // The anchor is the first of the invoice month moved forward, so a day of 31
                // cannot roll over before the month shift: an invoice of January 31 with "15. d.
                // 2. Folgemonats" gives March 15.
                DateTime Anker = new DateTime (start.Year, start.Month, 1).AddMonths (vorMonaten);
                // The day is capped at the month's length, so "31. des Folgemonats" after a
                // February 10 invoice gives February 28 (or 29); the date counts as computed, not
                // read.
                yield return new Termin (match.Index,
                    Anker.AddDays (Math.Min (tag, DateTime.DaysInMonth (Anker.Year, Anker.Month)) - 1), Gerechnet: true);
                }
            }

        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Das naechste Datum mit diesem Tag und Monat ab dem Belegdatum - im selben Jahr, sonst im
        /// folgenden.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static DateTime? Naechstes (DateTime belegDatum, int monat, int tag)
            {
            return BuildDate (belegDatum.Year.ToString (CultureInfo.InvariantCulture),
                monat.ToString (CultureInfo.InvariantCulture), tag.ToString (CultureInfo.InvariantCulture)) is DateTime ausgang
                    ? (ausgang < belegDatum ? ausgang.AddYears (1) : ausgang)
                    : null;
            }

        /// <summary>
        /// Monatsnummer aus den ersten drei Buchstaben des Monatsnamens.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static int Monat (string name)
            {
            // Every accepted name has at least three letters, so the slice never fails; anything
            // not matched earlier is December.
            return name.ToLowerInvariant()[..3] switch
                {
                "jan" => 1,
                "feb" => 2,
                "mär" or "mae" or "mrz" => 3,
                "apr" => 4,
                "mai" => 5,
                "jun" => 6,
                "jul" => 7,
                "aug" => 8,
                "sep" => 9,
                "okt" => 10,
                "nov" => 11,
                _ => 12,
                };
            }

        private static bool IsKurzDavor (DateTime date, DateTime? belegDatum)
            {
            return belegDatum is DateTime ausgang && date < ausgang
                && (ausgang - date).TotalDays <= 365;
            }

        /// <summary>
        /// Liegt das Datum nicht vor dem Belegdatum und hoechstens ein Jahr danach? Ohne Belegdatum
        /// gilt jedes Datum.
        /// </summary>
        ///--------------------------------------------------------------------------------------------------
        private static bool ImFenster (DateTime date, DateTime? belegDatum)
            {
            // Without an invoice date every date counts as in the window, so the first date in the
            // text is taken.
            return belegDatum is null || ((date >= belegDatum.Value) && (date - belegDatum.Value).TotalDays <= 365);
        }

        /// <summary>Datum aus der Zahlendarstellung; null, wenn die Teile kein gueltiges Datum ergeben.</summary>
        ///--------------------------------------------------------------------------------------------------
        private static DateTime? BuildDate (string year, string month, string day)
            {
            if (!int.TryParse (year, NumberStyles.Integer, CultureInfo.InvariantCulture, out int y)
                || !int.TryParse (month, NumberStyles.Integer, CultureInfo.InvariantCulture, out int m)
                || !int.TryParse (day, NumberStyles.Integer, CultureInfo.InvariantCulture, out int d))
                {
                return null;
                }
            // Two-digit years are read as 2000 to 2099: "24" becomes 2024.
            if (y < 100)
                {
                y += 2000;
                }

            try
                {
                return new DateTime (y, m, d);
                }
            catch (ArgumentOutOfRangeException)
                {
                return null;
                }
        }
        }
    }
