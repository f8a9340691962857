/*
 * Turns a document's payment terms into at most two discount tiers plus a list of notes. From
 * reads each term from its structured fields and from its description text, with tags taking
 * precedence over free text, and merges the two sources. It then completes each tier through
 * SkontoCalculator, drops repeated deductions, sorts the tiers by deadline and, for credit notes,
 * keeps only the first tier, dated no earlier than the document date. Notes come from the kept
 * tiers, from terms whose tags or rates were rejected, and from document notes that name a
 * discount when no tier was found. Stufen exposes the per-term step without the document
 * arithmetic.
 */
namespace EinkaufsMonitorBL.Data.HT.Skonto
{
    internal static class SkontoMapper
    {
        /// <summary>
        /// Tolerance used when comparing percentages and amounts in Gleich and Widersprueche: 2.00
        /// and 2.01 count as equal, while 2.00 and 2.02 do not.
        /// </summary>
        private const decimal Toleranz = 0.01m;
        /// <summary>
        /// Wider tolerance used only in BereitsAbgezogen, where the payable amount is matched
        /// against gross minus prepayment minus discount.
        /// </summary>
        private const decimal ZahlbetragToleranz = 0.02m;

        internal static SkontoResult From(IReadOnlyList<Zahlungsbedingung> bedingungen, SkontoBeleg beleg)
        {
            // A zero gross amount returns no tiers and no notes at all, so even unusable tags or
            // rates go unreported.
            if (beleg.Brutto == 0m)
            {
                return new SkontoResult(null, null, Array.Empty<SkontoHinweis>());
            }

            // Each tier is stamped with the index of its term (Bedingung) so that Zusammenlegen
            // can tell tiers of different terms apart. Non-discount entries are dropped before
            // SkontoCalculator completes the amounts.
            var angaben = bedingungen
                .SelectMany((bedingung, nummer) => FromZahlungsbedingung(bedingung, beleg.Datum).Select(angabe => angabe with { Bedingung = nummer }))
                .Where(angabe => angabe.IsSkonto)
                .Select(angabe => SkontoCalculator.Complete(angabe, beleg.Brutto, beleg.Gutschrift))
                .ToList();
            // Duplicates are removed before sorting. Tiers without a deadline sort last through
            // DateTime.MaxValue, so dated tiers fill the first two slots. OrderBy is stable, so
            // tiers with equal dates keep their merge order.
            angaben = Zusammenlegen(angaben)
                .OrderBy(angabe => angabe.Datum ?? DateTime.MaxValue)
                .ToList();
            // After Take(1) the list holds at most one tier, so the second slot is null and
            // Uebrige never reports.
            if (beleg.Gutschrift)
            {
                // Bei Gutschriften gilt nur die erste Skontostufe.
                angaben = angaben.Take(1).Select(angabe => MitGutschriftFrist(angabe, beleg.Datum)).ToList();
            }

            // Only the first two tiers become result tiers. Notes are concatenated in a fixed
            // order: per-tier notes, surplus tiers, unreadable tags, out-of-range rates, then the
            // hint about document notes.
            return new SkontoResult(
                angaben.Count > 0 ? To(angaben[0]) : null,
                angaben.Count > 1 ? To(angaben[1]) : null,
                Hinweise(angaben, beleg).Concat(Uebrige(angaben))
                    .Concat(UnbrauchbareTags(bedingungen))
                    .Concat(UnbrauchbareSaetze(bedingungen))
                    .Concat(SkontoInNotiz(angaben, beleg)).ToList());
        }

        /// <summary>
        /// Bei einer Gutschrift ist als Skontodatum das Belegdatum zu verwenden.
        /// Nennt der Beleg eine Frist vor dem Belegdatum, ist sie abgelaufen; die
        /// errechneten Werte bleiben, der Verdacht wird gemeldet.
        /// </summary>
        private static SkontoAngabe MitGutschriftFrist(SkontoAngabe angabe, DateTime? belegDatum)
        {
            // The tier is returned unchanged when the document has no date, or when its deadline
            // falls on or after the document date, compared by day only.
            if (belegDatum == null || angabe.Datum is DateTime frist && frist.Date >= belegDatum.Value.Date)
            {
                return angabe;
            }

            // The reason text distinguishes a deadline that has already passed from a tier that
            // has no deadline at all.
            var grund = angabe.Datum is DateTime nannte
                ? $"die Frist {nannte:yyyy-MM-dd} liegt vor dem Belegdatum"
                : "der Beleg nennt keine Frist";

            // Computed amounts stay as they are. Only Datum is replaced by the day of the document
            // date, and an uncertain finding (sicher false) is appended.
            return angabe with
            {
                Datum = belegDatum.Value.Date,
                Befunde = angabe.Befunde.Append(new SkontoBefund(
                    "SKONTO_FRIST_BELEGDATUM",
                    $"Gutschrift: {grund}; als Skontodatum gilt das Belegdatum {belegDatum.Value:yyyy-MM-dd}.",
                    sicher: false)).ToList()
            };
        }

        /// <summary>Notizen werden fuer Skonto nicht gelesen; nennen die Zahlungsbedingungen keines, eine Notiz aber schon, wird das gemeldet.</summary>
        private static IEnumerable<SkontoHinweis> SkontoInNotiz(IReadOnlyList<SkontoAngabe> angaben, SkontoBeleg beleg)
        {
            // Any kept tier suppresses this check, so the hint can only appear when no discount
            // was found.
            if (angaben.Count > 0)
            {
                yield break;
            }

            // A null notes list is treated as empty. A note counts if the tag reader returns any
            // entry or the free-text reader finds a discount entry. Only the first hit matters, so
            // at most one hint is produced.
            var notiz = (beleg.Notizen ?? Array.Empty<string>()).FirstOrDefault(n =>
                KositTagReader.Read(n, beleg.Datum).Count > 0 || FreeTextReader.Read(n, beleg.Datum).Any(a => a.IsSkonto));
            if (notiz != null)
            {
                yield return new SkontoHinweis("SKONTO_UNVOLLSTAENDIG", "Eine Notiz des Belegs nennt ein Skonto; Notizen werden fuer Skonto nicht gelesen, die Zahlungsbedingungen nennen keines.", "Notizen");
            }
        }

        /// <summary>
        /// Reports once when more than two tiers survive deduplication; after credit-note trimming
        /// this cannot fire.
        /// </summary>
        private static IEnumerable<SkontoHinweis> Uebrige(IReadOnlyList<SkontoAngabe> angaben)
        {
            if (angaben.Count > 2)
            {
                yield return new SkontoHinweis(
                    "SKONTO_UNVOLLSTAENDIG",
                    $"Der Beleg nennt {angaben.Count} Skontostufen; uebernommen sind die ersten zwei.",
                    "Skonto2");
            }
        }

        /// <summary>Meldet #SKONTO#-Zeilen der Zahlungsbedingungen, die sich nicht lesen liessen.</summary>
        private static IEnumerable<SkontoHinweis> UnbrauchbareTags(IReadOnlyList<Zahlungsbedingung> bedingungen)
        {
            // The index in the location string is the term's position in the input list, the same
            // index From stores in Bedingung.
            return bedingungen
                .Select((bedingung, nummer) => (bedingung, nummer))
                .Where(x => KositTagReader.HatUnbrauchbareZeile(x.bedingung.Description))
                .Select(x => new SkontoHinweis(
                    "SKONTO_UNVOLLSTAENDIG",
                    "Eine #SKONTO#-Angabe der Zahlungsbedingung nennt keine lesbare Frist oder keinen lesbaren Prozentsatz und wurde verworfen.",
                    $"Zahlungsbedingung[{x.nummer}]"));
        }

        // Ein Satz ueber 100 % ist unbrauchbar und gilt nicht.
        private static bool IstUnbrauchbarerSatz(decimal prozent) => Math.Abs(prozent) > 100m;

        /// <summary>
        /// Late-payment terms are skipped because their fields are not discounts. The check uses
        /// the absolute value, so -150 is reported too, while exactly 100 passes. The same rates
        /// are ignored in Structured.
        /// </summary>
        private static IEnumerable<SkontoHinweis> UnbrauchbareSaetze(IReadOnlyList<Zahlungsbedingung> bedingungen)
        {
            return bedingungen.Select((bedingung, nummer) => (bedingung, nummer))
                .Where(x => !x.bedingung.IsVerzug && x.bedingung.Prozent is decimal prozent && IstUnbrauchbarerSatz(prozent))
                .Select(x => new SkontoHinweis(
                    "SKONTO_UNVOLLSTAENDIG",
                    $"Der Skontosatz {x.bedingung.Prozent} % der Zahlungsbedingung liegt ueber {100m} % und wurde verworfen.",
                    $"Zahlungsbedingung[{x.nummer}]"));
        }

        /// <summary>
        /// Die Skontostufen einer einzelnen Zahlungsbedingung - ohne die Beleg-Arithmetik.
        /// </summary>
        internal static IReadOnlyList<SkontoAngabe> Stufen(Zahlungsbedingung bedingung, DateTime? belegDatum)
        {
            return FromZahlungsbedingung(bedingung, belegDatum);
        }

        private static IReadOnlyList<SkontoAngabe> FromZahlungsbedingung(Zahlungsbedingung bedingung, DateTime? belegDatum)
        {
            // Die Felder einer Verzugsbedingung sind kein Skonto.
            var structured = bedingung.IsVerzug ? new SkontoAngabe(null, null, null, null, SkontoSource.Structured) : Structured(bedingung);

            // KoSIT-Tags sind maschinenlesbar und haben Vorrang vor dem frei geschriebenen Text.
            var tags = KositTagReader.Read(bedingung.Description, belegDatum);
            // Free text is read only when the description yields no tags.
            var fromText = tags.Count > 0 ? tags : FreeTextReader.Read(bedingung.Description, belegDatum);
            // Without any text tier, the structured fields stand alone, and only if they form a
            // discount.
            if (fromText.Count == 0)
            {
                return structured.IsSkonto ? new[] { structured } : Array.Empty<SkontoAngabe>();
            }

            // Exactly one text tier is merged field by field with the structured fields.
            if (fromText.Count == 1)
            {
                return new[] { Merge(structured, fromText[0]) };
            }

            // With two or more text tiers, the structured fields are dropped entirely and no
            // contradictions are checked.
            return fromText;
        }

        private static SkontoAngabe Structured(Zahlungsbedingung bedingung)
        {
            // Zero and out-of-range rates become null, and the sign is dropped, so -2 becomes 2.
            // The amount on the next line is treated the same way, apart from the range check.
            decimal? prozent = bedingung.Prozent is decimal value && value != 0m && !IstUnbrauchbarerSatz(value) ? Math.Abs(value) : null;
            decimal? betrag = bedingung.Betrag is decimal value2 && value2 != 0m ? Math.Abs(value2) : null;

            // The basis is passed through with its sign.
            return new SkontoAngabe(prozent, bedingung.Basis, betrag, Faelligkeit(bedingung), SkontoSource.Structured);
        }

        private static SkontoAngabe Merge(SkontoAngabe structured, SkontoAngabe fromText)
        {
            // Liegt ein errechnetes Textdatum nahe am strukturierten Datum, gilt das strukturierte.
            var verschoben = Verschoben(structured, fromText);
            // If the text date was computed and lies within three days of the structured date, the
            // structured date wins. Otherwise the text date is used, falling back to the
            // structured date. Example: a computed text date two days after the structured one
            // keeps the structured date, while five days apart the text date wins.
            var datum = !verschoben ? fromText.Datum ?? structured.Datum : structured.Datum;

            // Structured values win field by field, and the overall source is Structured whenever
            // the structured part is itself a discount.
            var angabe = new SkontoAngabe(
                structured.Prozent ?? fromText.Prozent,
                structured.Basis ?? fromText.Basis,
                structured.Betrag ?? fromText.Betrag,
                datum,
                structured.IsSkonto ? SkontoSource.Structured : fromText.Source)
            {
                ProzentSource = structured.Prozent.HasValue ? SkontoSource.Structured : fromText.Source,
                BetragSource = structured.Betrag.HasValue ? SkontoSource.Structured : fromText.Source,
                Befunde = fromText.Befunde.Concat(Widersprueche(structured, fromText, datum)).ToList()
            };

            return angabe;
        }

        private static bool Verschoben(SkontoAngabe structured, SkontoAngabe fromText)
        {
            // Only computed text dates (DatumGerechnet) can yield to the structured date; dates
            // written out explicitly in the text never do.
            return fromText.DatumGerechnet
                   && structured.Datum is DateTime a
                   && fromText.Datum is DateTime b
                   && Math.Abs((a - b).TotalDays) <= 3;
        }

        /// <summary>
        /// Abweichungen zwischen Text und strukturierten Feldern werden gemeldet.
        /// </summary>
        private static IEnumerable<SkontoBefund> Widersprueche(SkontoAngabe structured, SkontoAngabe fromText, DateTime? datum)
        {
            // A percentage mismatch is reported only beyond the tolerance, and the structured
            // value is kept.
            if (structured.Prozent is decimal prozent && fromText.Prozent is decimal imText && Math.Abs(prozent - imText) > Toleranz)
            {
                yield return new SkontoBefund("SKONTO_WIDERSPRUECHLICH", $"der Text nennt {imText} %, die strukturierten Felder {prozent} %; es gilt der strukturierte Wert.", sicher: false);
            }

            // The structured date is compared with the date Merge chose. When Verschoben picked
            // the structured date the two match, so no finding is raised.
            if (structured.IsSkonto && structured.Datum is DateTime fest && datum is DateTime vereinbart && fest != vereinbart)
            {
                yield return new SkontoBefund("SKONTO_WIDERSPRUECHLICH", $"der Text nennt die Frist {vereinbart:yyyy-MM-dd}, die strukturierten Felder {fest:yyyy-MM-dd}; es gilt der Text.", sicher: true);
            }
        }

        private static DateTime? Faelligkeit(Zahlungsbedingung bedingung)
        {
            // The discount date is used only when it is flagged unambiguous and lies before the
            // due date. Otherwise the due date is used, or the discount date when there is no due
            // date. Example: a discount date ten days before the due date is used as is, while one
            // after the due date yields the due date.
            if (bedingung.SkontoDatumEindeutig
                && bedingung.SkontoDatum is DateTime skonto
                && bedingung.FaelligkeitsDatum is DateTime faellig
                && skonto < faellig)
            {
                return skonto;
            }

            return bedingung.FaelligkeitsDatum ?? bedingung.SkontoDatum;
        }

        /// <summary>
        /// Gleiche Abzuege werden zusammengelegt: eine Textstufe, die den Abzug einer anderen
        /// strukturierten Bedingung wiederholt, entfaellt ebenso wie eine Stufe mit gleicher
        /// Frist und gleichem Abzug.
        /// </summary>
        private static List<SkontoAngabe> Zusammenlegen(List<SkontoAngabe> angaben)
        {
            // Snapshot of the structured tiers from the input, used for the cross-term check
            // below.
            var structured = angaben.Where(a => a.Source == SkontoSource.Structured).ToList();
            var result = new List<SkontoAngabe>();

            // Strukturierte Angaben zuerst: eine Textstufe mit gleicher Frist gilt dann als
            // Wiederholung derselben Angabe, unabhaengig von der Reihenfolge im XML.
            foreach (var angabe in angaben.OrderBy(a => a.Source != SkontoSource.Structured))
            {
                // A text tier is dropped when a structured tier of a different term has the same
                // deduction, whatever its date.
                var schonDa = angabe.Source != SkontoSource.Structured
                              && structured.Any(andere =>
                                  andere.Bedingung != angabe.Bedingung
                                  && GleicherAbzug(andere, angabe));
                // Any already kept tier with the same date and the same deduction makes this one a
                // duplicate; two missing dates also count as equal.
                var doppelt = result.Any(andere => andere.Datum == angabe.Datum && GleicherAbzug(andere, angabe));

                if (!schonDa && !doppelt)
                {
                    result.Add(angabe);
                }
            }

            return result;
        }

        private static bool GleicherAbzug(SkontoAngabe a, SkontoAngabe b)
        {
            // Deductions match if the percentages or the amount magnitudes agree within Toleranz,
            // and missing values never match. Example: 2 % with 20.00 and 3 % with 20.01 count as
            // the same deduction through the amount.
            return Gleich(a.Prozent, b.Prozent) || Gleich(Abs(a.Betrag), Abs(b.Betrag));
        }

        private static bool Gleich(decimal? a, decimal? b) => a is decimal x && b is decimal y && Math.Abs(x - y) <= Toleranz;
        private static decimal? Abs(decimal? value) => value is decimal v ? Math.Abs(v) : null;

        /// <summary>
        /// Prueft, ob der Zahlbetrag des Belegs den Bruttobetrag abzueglich Anzahlung und
        /// Skonto schon ausweist, der Skonto also bereits abgezogen ist.
        /// </summary>
        private static bool BereitsAbgezogen(SkontoAngabe angabe, SkontoBeleg beleg)
        {
            // Checked only when gross, payable amount and discount amount are all present and the
            // discount exceeds 0.02.
            if (beleg.Brutto is decimal brutto && beleg.Zahlbetrag is decimal zahlbetrag && angabe.Betrag is decimal betrag
                && Math.Abs(betrag) > ZahlbetragToleranz)
            {
                // A missing prepayment counts as zero. Example: gross 1000, discount 20 and
                // payable 980 give a difference of 0, so the result is true. With payable 1000 the
                // difference is 20, so the result is false.
                return Math.Abs(Math.Abs(brutto - beleg.Anzahlung.GetValueOrDefault()) - Math.Abs(betrag) - Math.Abs(zahlbetrag)) <= ZahlbetragToleranz;
            }

            return false;
        }

        /// <summary>
        /// Only basis, amount, rate and date are carried over; findings and sources stay behind.
        /// </summary>
        private static SkontoStufe To(SkontoAngabe angabe) =>
            new(angabe.Basis, angabe.Betrag, angabe.Prozent, angabe.Datum);

        private static List<SkontoHinweis> Hinweise(IReadOnlyList<SkontoAngabe> angaben, SkontoBeleg beleg)
        {
            var hinweise = new List<SkontoHinweis>();
            // Only the first two tiers are described, and the index is 1-based to match the
            // Skonto1 and Skonto2 locations.
            foreach (var (angabe, index) in angaben.Take(2).Select((a, i) => (a, i + 1)))
            {
                var stelle = $"Skonto{index}";

                if (angabe.Source != SkontoSource.Structured)
                {
                    hinweise.Add(new SkontoHinweis(
                        "SKONTO_AUS_TEXT",
                        $"Skonto {index} stammt aus der Zahlungsbedingung als Text, nicht aus strukturierten Feldern.",
                        stelle,
                        // Die Sicherheit richtet sich nach der Quelle des Textes.
                        angabe.Source == SkontoSource.KositTag ? 0.95m
                            : angabe.Source == SkontoSource.FreeText ? 0.70m
                            : 0.50m));
                }

                // Findings from merging and credit-note handling are copied with the tier prefix
                // and without a confidence value.
                foreach (var befund in angabe.Befunde)
                {
                    hinweise.Add(new SkontoHinweis(befund.Code, $"Skonto {index}: {befund.Text}", stelle));
                }

                if (angabe.BasisVerworfen)
                {
                    hinweise.Add(new SkontoHinweis(
                        "SKONTO_WIDERSPRUECHLICH",
                        $"Skonto {index}: der Beleg nennt eine Skontobasis von null oder mit falschem Vorzeichen; gerechnet wurde mit dem Bruttobetrag.",
                        stelle, 0.60m));
                }

                if (angabe.Conflict != SkontoConflict.None)
                {
                    hinweise.Add(new SkontoHinweis(
                        "SKONTO_WIDERSPRUECHLICH",
                        $"Skonto {index}: {Explain(angabe.Conflict)}",
                        stelle, 0.60m));
                }

                if (BereitsAbgezogen(angabe, beleg))
                {
                    hinweise.Add(new SkontoHinweis(
                        "SKONTO_BEREITS_ABGEZOGEN",
                        $"Skonto {index} ist im Zahlbetrag des Belegs bereits abgezogen und darf nicht noch einmal abgezogen werden.",
                        stelle));
                }

                if (angabe.Datum == null)
                {
                    hinweise.Add(new SkontoHinweis("SKONTO_OHNE_FRIST", $"Skonto {index} hat keine erkennbare Frist.", stelle));
                }
            }

            return hinweise;
        }

        /// <summary>
        /// Any other conflict value falls back to a generic text.
        /// </summary>
        private static string Explain(SkontoConflict conflict) => conflict switch
        {
            SkontoConflict.ZahlbetragDiscarded =>
                "der im Text genannte Betrag war der Zahlbetrag nach Abzug, nicht der Abzug; der Abzug wurde aus dem Prozentsatz gerechnet.",
            SkontoConflict.BetragRecalculated =>
                "Betrag und Prozentsatz widersprechen sich; der Prozentsatz galt, der Betrag wurde daraus neu gerechnet.",
            SkontoConflict.BasisAbgeleitet =>
                "der strukturierte Betrag passt nicht zum ausgewiesenen Prozentsatz; beide gelten, die Skontobasis wurde daraus abgeleitet.",
            SkontoConflict.Unresolvable =>
                "Betrag und Prozentsatz passen nicht zum Bruttobetrag; der Beleg nennt keine eigene Skontobasis. Beide Werte stehen unveraendert so im Beleg, die Basis wurde daraus abgeleitet.",
            _ => "widerspruechliche Angaben."
        };
    }
}
