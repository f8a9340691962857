/*
 * Compares a delivery note's lines with the matching order in KWP and reports a status for each
 * line and for the whole note. Abgleichen pairs each normal delivery-note line with an order
 * position by article matching. LadeAbgleichZustand instead rebuilds the pairing from the BestKey
 * already stored on each line and writes the recomputed status back onto the line. Both connect to
 * KWP and disconnect in a finally block. Both load earlier deliveries from other notes and the
 * current note's own bookings, keyed by BestKey. Each line's status is then derived from the open
 * quantity, and ErmittleHeaderStatus rolls these up into one header status.
 */
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using Serilog;

namespace EinkaufsMonitorBL.Data.KWP.Workflow;

/// <summary>
/// Keeps no state between calls apart from the injected data service, so each call builds its own
/// lookup tables and result.
/// </summary>
public class KwpBestellungAbgleichService : IKwpBestellungAbgleichService
{
    /// <summary>
    /// Supplies the order, order-position and delivery access objects through Bestellungen, plus
    /// the Connect/Disconnect pair that every query here sits between.
    /// </summary>
    private readonly IKwpDataService _kwpDataService;

    public KwpBestellungAbgleichService(IKwpDataService kwpDataService)
    {
        _kwpDataService = kwpDataService;
    }

    public BestellungAbgleichResult Abgleichen(Beleg beleg)
    {
        var result = new BestellungAbgleichResult();
        // A null note yields a fresh result without touching KWP.
        if (beleg == null) return result;

        // Without an order number nothing is queried. Every normal line is listed as
        // NichtAbgeglichen, and a null line list gives no entries.
        if (string.IsNullOrWhiteSpace(beleg.BestellNummer))
        {
            result.Hinweis = "Keine Bestellnummer am Lieferschein gesetzt.";
            result.Eintraege = (beleg.Positionen ?? new List<BelegPosition>())
                .Where(p => p.PositionsArt == PositionsArt.Normal)
                .Select(p => new BestellungAbgleichEintrag { UglPosition = p, Status = PositionAbgleichStatus.NichtAbgeglichen })
                .ToList();
            result.HeaderStatus = BestellungAbgleichStatus.NichtAbgeglichen;
            return result;
        }

        try
        {
            // Connect has to come before any access query. The finally block disconnects on every
            // path, including the early return when the order is missing.
            _kwpDataService.Bestellungen.Connect();
            // The trimmed number is used for the order, position and delivery queries alike, so
            // surrounding blanks on the note do not prevent a match.
            var bestellNr = beleg.BestellNummer.Trim();
            result.Bestellung = _kwpDataService.Bestellungen.BestellungAccess
                .GetItemsWhere(b => b.BestellNr == bestellNr).FirstOrDefault();

            // A missing order gives Fehlerhaft with no entries at all, not even the note's own
            // lines.
            if (result.Bestellung == null)
            {
                result.Hinweis = $"Bestellung '{bestellNr}' wurde in KWP nicht gefunden.";
                result.HeaderStatus = BestellungAbgleichStatus.Fehlerhaft;
                return result;
            }

            // Sorting by BestLfdNr matters because FindeBestellPos takes the first free candidate,
            // so the lowest running number wins when several positions match.
            var bestPositionen = _kwpDataService.Bestellungen.BestellungPosAccess
                .GetItemsWhere(p => p.BestellNr == bestellNr)
                .OrderBy(p => p.BestLfdNr)
                .ToList();

            // A null note number becomes an empty string, which makes LadeAktuelleBuchungen return
            // no bookings.
            var aktuelleLsNr = beleg.BelegNummer?.Trim() ?? string.Empty;

            // Vorlieferungen aller anderen LS zu dieser Bestellung — KWP-Schlüssel ist BestKey
            var vorlieferungen = LadeVorlieferungen(bestellNr, aktuelleLsNr);

            // Positionen, die der bearbeitete LS bereits im KWP gebucht hat
            var aktuelleBuchungen = LadeAktuelleBuchungen(bestellNr, aktuelleLsNr);

            var lsPositionen = (beleg.Positionen ?? new List<BelegPosition>())
                .Where(p => p.PositionsArt == PositionsArt.Normal).ToList();

            // Holds the BestKeys already handed out, so each order position goes to at most one
            // delivery-note line. The second loop uses it to find the leftovers.
            var verbraucht = new HashSet<string>();

            foreach (var ls in lsPositionen)
            {
                // Lines are processed in list order, so an earlier line can take a candidate that
                // a later line would also have matched.
                var best = FindeBestellPos(ls, bestPositionen, verbraucht);
                if (best != null) verbraucht.Add(best.BestKey);

                var eintrag = new BestellungAbgleichEintrag
                {
                    UglPosition = ls,
                    BestellPosition = best
                };

                // These figures come only from other delivery notes, so the current note's own
                // quantity is never counted as already delivered.
                if (best != null && vorlieferungen.TryGetValue(best.BestKey, out var vl))
                {
                    eintrag.BereitsGeliefertMenge = vl.Bereits;
                    eintrag.AnzahlVorlieferungen = vl.Anzahl;
                    eintrag.LetzteVorlieferungAm = vl.LetztesDatum;
                }

                // Buchungsstatus aus aktuellen Buchungen (gleicher LS bereits im KWP)
                if (best != null && aktuelleBuchungen.TryGetValue(best.BestKey, out var aktBb))
                {
                    eintrag.IstGebucht      = aktBb.IstGebucht;
                    eintrag.IstErVerknuepft = aktBb.IstErVerknuepft;
                    eintrag.ErRechNr        = aktBb.ErRechNr;
                }

                // Status compares the delivered quantity with what is still open after earlier
                // deliveries. A stored ManuellOk survives only if the computed result is
                // Ueberlieferung.
                eintrag.Status = MitManuellOk(ls.AbgleichStatus,
                    ErmittlePositionStatus(ls, best, eintrag.BereitsGeliefertMenge));

                result.Eintraege.Add(eintrag);
            }

            // Order positions that no line claimed appear as NurBestellung. Their earlier
            // deliveries are attached so ErmittleHeaderStatus can tell whether other notes already
            // delivered them in full.
            foreach (var best in bestPositionen.Where(p => !verbraucht.Contains(p.BestKey)))
            {
                var eintrag = new BestellungAbgleichEintrag
                {
                    BestellPosition = best,
                    Status = PositionAbgleichStatus.NurBestellung
                };
                if (vorlieferungen.TryGetValue(best.BestKey, out var vl))
                {
                    eintrag.BereitsGeliefertMenge = vl.Bereits;
                    eintrag.AnzahlVorlieferungen = vl.Anzahl;
                    eintrag.LetzteVorlieferungAm = vl.LetztesDatum;
                }
                result.Eintraege.Add(eintrag);
            }

            result.HeaderStatus = ErmittleHeaderStatus(result.Eintraege);
        }
        catch (Exception ex)
        {
            // The result may already hold the order and some entries when the exception occurs.
            // Only the header status and the note are overwritten.
            Log.Error(ex, "Fehler beim Bestellungs-Abgleich für Beleg {BelegNummer}", beleg.BelegNummer);
            result.Hinweis = "Fehler beim Abgleich: " + ex.Message;
            result.HeaderStatus = BestellungAbgleichStatus.Fehlerhaft;
        }
        finally
        {
            _kwpDataService.Bestellungen.Disconnect();
        }

        return result;
    }

    /// <summary>
    /// Unlike Abgleichen, this matches only by each line's stored BestKey. It also overwrites
    /// ls.AbgleichStatus on the caller's lines whenever the order is found.
    /// </summary>
    public BestellungAbgleichResult LadeAbgleichZustand(Beleg beleg)
    {
        var result = new BestellungAbgleichResult();
        if (beleg == null) return result;

        var lsPositionen = (beleg.Positionen ?? new List<BelegPosition>())
            .Where(p => p.PositionsArt == PositionsArt.Normal).ToList();

        // Returns the stored header status and two messages. Only the first message is used, and
        // only when the recomputed header status equals the stored one.
        var beleghinSG = beleg.GetAbgleichStatus(out var beleghinWMessage, out var beleghinAMessage);
        var beleghinSP = lsPositionen.Any(p => p.AbgleichStatus != PositionAbgleichStatus.NichtAbgeglichen);

        // KWP is skipped when there is no order number, or when neither the header nor any line
        // has ever been compared. Every line then shows as NichtAbgeglichen.
        if (string.IsNullOrWhiteSpace(beleg.BestellNummer) 
            || (beleghinSG == BestellungAbgleichStatus.NichtAbgeglichen 
                && !beleghinSP))
        {
            result.Eintraege = lsPositionen
                .Select(p => new BestellungAbgleichEintrag { UglPosition = p, Status = PositionAbgleichStatus.NichtAbgeglichen })
                .ToList();
            return result;
        }

        try
        {
            _kwpDataService.Bestellungen.Connect();

            var bestellNr = beleg.BestellNummer.Trim();
            result.Bestellung = _kwpDataService.Bestellungen.BestellungAccess
                .GetItemsWhere(b => b.BestellNr == bestellNr).FirstOrDefault();

            // If the order is missing, no positions are loaded. The lines keep their stored
            // statuses and no NurBestellung entries are produced.
            var bestPositionen = result.Bestellung != null
                ? _kwpDataService.Bestellungen.BestellungPosAccess
                    .GetItemsWhere(p => p.BestellNr == bestellNr)
                    .OrderBy(p => p.BestLfdNr)
                    .ToList()
                : new List<BestellPos>();

            var aktuelleLsNr = beleg.BelegNummer?.Trim() ?? string.Empty;
            var vorlieferungen = LadeVorlieferungen(bestellNr, aktuelleLsNr);
            var aktuelleBuchungen = LadeAktuelleBuchungen(bestellNr, aktuelleLsNr);

            // BestKey-Schlüssel ist eindeutig pro Bestellposition
            var bestPosByKey = bestPositionen.ToDictionary(p => p.BestKey);
            var verbraucht = new HashSet<string>();

            foreach (var ls in lsPositionen)
            {
                // BestKey ist der KWP-Primärschlüssel der Bestellposition – direkte Zuordnung
                BestellPos best = null;
                // This is an exact, untrimmed key lookup with no article fallback and no check
                // against verbraucht. Several lines carrying the same BestKey all receive the same
                // order position.
                if (!string.IsNullOrEmpty(ls.BestKey) && bestPosByKey.TryGetValue(ls.BestKey, out var matched))
                {
                    best = matched;
                    verbraucht.Add(matched.BestKey);
                }

                // The entry starts with the persisted line status, which is replaced only when the
                // order exists.
                var eintrag = new BestellungAbgleichEintrag
                {
                    UglPosition = ls,
                    BestellPosition = best,
                    Status = ls.AbgleichStatus
                };

                if (best != null && vorlieferungen.TryGetValue(best.BestKey, out var vl))
                {
                    eintrag.BereitsGeliefertMenge = vl.Bereits;
                    eintrag.AnzahlVorlieferungen = vl.Anzahl;
                    eintrag.LetzteVorlieferungAm = vl.LetztesDatum;
                }

                // „Buchung aktuell" zur Laufzeit aus KWP ableiten und Status neu ermitteln.
                if (best != null && aktuelleBuchungen.TryGetValue(best.BestKey, out var aktBb))
                {
                    eintrag.IstGebucht      = aktBb.IstGebucht;
                    eintrag.IstErVerknuepft = aktBb.IstErVerknuepft;
                    eintrag.ErRechNr        = aktBb.ErRechNr;
                }

                // Writing back keeps the line's stored status in step with the one shown, so a
                // later call sees the recomputed value.
                if (result.Bestellung != null)
                {
                    eintrag.Status = MitManuellOk(ls.AbgleichStatus,
                        ErmittlePositionStatus(ls, best, eintrag.BereitsGeliefertMenge));
                    ls.AbgleichStatus = eintrag.Status;
                }

                result.Eintraege.Add(eintrag);
            }

            foreach (var best in bestPositionen.Where(p => !verbraucht.Contains(p.BestKey)))
            {
                var eintrag = new BestellungAbgleichEintrag
                {
                    BestellPosition = best,
                    Status = PositionAbgleichStatus.NurBestellung
                };
                if (vorlieferungen.TryGetValue(best.BestKey, out var vl))
                {
                    eintrag.BereitsGeliefertMenge = vl.Bereits;
                    eintrag.AnzahlVorlieferungen = vl.Anzahl;
                    eintrag.LetzteVorlieferungAm = vl.LetztesDatum;
                }
                result.Eintraege.Add(eintrag);
            }

            // Entries for the lines are still returned, but the header is Fehlerhaft whenever the
            // order cannot be found.
            if (result.Bestellung == null)
            {
                result.HeaderStatus = BestellungAbgleichStatus.Fehlerhaft;
                result.Hinweis = $"Bestellung '{bestellNr}' wurde in KWP nicht gefunden.";
            }
            else
            {
                result.HeaderStatus = ErmittleHeaderStatus(result.Eintraege);
                // The stored message is kept only while the header status is unchanged. Otherwise
                // the note is cleared.
                result.Hinweis = result.HeaderStatus == beleghinSG ? beleghinWMessage : string.Empty;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Laden des Abgleich-Zustands für Beleg {BelegNummer}", beleg.BelegNummer);
            result.HeaderStatus = BestellungAbgleichStatus.Fehlerhaft;
            result.Hinweis = "Fehler beim Laden: " + ex.Message;
        }
        finally
        {
            _kwpDataService.Bestellungen.Disconnect();
        }

        return result;
    }

    /// <summary>
    /// Tries four matches in fixed priority, each skipping positions already in verbraucht. The
    /// first is an ordinal match on the trimmed BestKey; the others ignore case. For example, a
    /// supplier number "A1" matches a candidate with sArtNr "a1" in step 2 before one with ArtNr
    /// "A1" in step 4.
    /// </summary>
    private BestellPos FindeBestellPos(BelegPosition ls, List<BestellPos> kandidaten, HashSet<string> verbraucht)
    {
        var artNrLs = ls.ArtikelNummerLieferant?.Trim();
        var artNrKd = ls.ArtikelNummerKunde?.Trim();
        var bestKey = ls.BestKey?.Trim();

        // 1. Bestehenden BestKey-Link bevorzugen
        if (!string.IsNullOrEmpty(bestKey))
        {
            var byKey = kandidaten.FirstOrDefault(p =>
                !verbraucht.Contains(p.BestKey) &&
                string.Equals(p.BestKey?.Trim(), bestKey, StringComparison.Ordinal));
            if (byKey != null) return byKey;
        }

        // 2. Matching über sArtNr der Bestellposition
        if (!string.IsNullOrEmpty(artNrLs))
        {
            var byKd = kandidaten.FirstOrDefault(p =>
                !verbraucht.Contains(p.BestKey) &&
                string.Equals(p.sArtNr?.Trim(), artNrLs, StringComparison.OrdinalIgnoreCase));
            if (byKd != null) return byKd;
        }

        // 3. Matching über KWP-Bestellartikel
        if (!string.IsNullOrEmpty(artNrKd))
        {
            var byBest = kandidaten.FirstOrDefault(p =>
                !verbraucht.Contains(p.BestKey) &&
                string.Equals(p.ArtNr?.Trim(), artNrKd, StringComparison.OrdinalIgnoreCase));
            if (byBest != null) return byBest;
        }

        // 4. Fallback: Lieferantenartikelnummer direkt
        if (!string.IsNullOrEmpty(artNrLs))
        {
            var byBest = kandidaten.FirstOrDefault(p =>
                !verbraucht.Contains(p.BestKey) &&
                string.Equals(p.ArtNr?.Trim(), artNrLs, StringComparison.OrdinalIgnoreCase));
            if (byBest != null) return byBest;
        }

        return null;
    }

    // Manuell übernommene Überlieferung bleibt ManuellOk
    private static PositionAbgleichStatus MitManuellOk(PositionAbgleichStatus persistiert, PositionAbgleichStatus berechnet)
    {
        // Only the Ueberlieferung result is overridden. A stored ManuellOk with a computed
        // Teillieferung yields Teillieferung.
        if (persistiert == PositionAbgleichStatus.ManuellOk && berechnet == PositionAbgleichStatus.Ueberlieferung)
            return PositionAbgleichStatus.ManuellOk;
        return berechnet;
    }

    private PositionAbgleichStatus ErmittlePositionStatus(BelegPosition ls, BestellPos best, double? bereits)
    {
        // No paired position means the line exists only on the delivery note. A position without
        // an ordered quantity cannot be compared, so it is reported as a quantity difference.
        if (best == null) return PositionAbgleichStatus.NurLieferschein;
        if (!best.BestMenge.HasValue) return PositionAbgleichStatus.MengenDifferenz;

        // Offene Restmenge = bestellte Menge minus alle bisherigen Lieferungen
        var offenMenge = best.BestMenge.Value - (bereits ?? 0);
        // EffektiveMenge takes precedence over Menge when set.
        var lieferMenge = (double)(ls.EffektiveMenge ?? ls.Menge);

        // A tolerance of 0.001 absorbs rounding in the double arithmetic. For example, 5.9995
        // against 6 still counts as a match.
        if (Math.Abs(lieferMenge - offenMenge) < 0.001) return PositionAbgleichStatus.Uebereinstimmung;
        if (lieferMenge < offenMenge) return PositionAbgleichStatus.Teillieferung;
        return PositionAbgleichStatus.Ueberlieferung;
    }

    private BestellungAbgleichStatus ErmittleHeaderStatus(List<BestellungAbgleichEintrag> eintraege)
    {
        // With no entries at all there is nothing to judge, so the note counts as not compared.
        if (eintraege.Count == 0) return BestellungAbgleichStatus.NichtAbgeglichen;

        // Fehlerhaft outranks Unvollstaendig, which outranks OK. Uebereinstimmung, ManuellOk and
        // fully delivered NurBestellung entries all leave the header at OK.
        if (eintraege.Any(e => e.Status is PositionAbgleichStatus.NurLieferschein or PositionAbgleichStatus.Ueberlieferung))
            return BestellungAbgleichStatus.Fehlerhaft;

        if (eintraege.Any(e => e.Status is PositionAbgleichStatus.Teillieferung or PositionAbgleichStatus.MengenDifferenz ||
                               (e.Status == PositionAbgleichStatus.NurBestellung && !IstVollstaendigGeliefert(e))))
            return BestellungAbgleichStatus.Unvollstaendig;

        return BestellungAbgleichStatus.OK;
    }

    private static bool IstVollstaendigGeliefert(BestellungAbgleichEintrag e)
    {
        var bestellt = e.BestellPosition?.BestMenge;
        if (!bestellt.HasValue) return false;
        // The same 0.001 tolerance applies here. With 10 ordered, 9.9995 delivered earlier counts
        // as complete, while 9.99 does not.
        return (e.BereitsGeliefertMenge ?? 0) + 0.001 >= bestellt.Value;
    }

    // Schlüssel nach BestKey (nicht BestLfdNr)
    private Dictionary<string, VorlieferungInfo> LadeVorlieferungen(string bestellNr, string aktuelleLsNr)
    {
        // Deliveries without a BestKey are dropped. Bereits sums LieferMenge with null counted as
        // 0, Anzahl counts the delivery rows, and LetztesDatum is the latest LSDatum.
        return _kwpDataService.Bestellungen.LieferungAccess
            .GetItemsWhere(l => l.BestellNr == bestellNr && l.LSNr != aktuelleLsNr)
            .Where(l => !string.IsNullOrEmpty(l.BestKey))
            .GroupBy(l => l.BestKey)
            .ToDictionary(g => g.Key, g => new VorlieferungInfo
            {
                Bereits = g.Sum(l => (double)(l.LieferMenge ?? 0)),
                Anzahl = g.Count(),
                LetztesDatum = g.Max(l => l.LSDatum)
            });
    }

    private Dictionary<string, BuchungInfo> LadeAktuelleBuchungen(string bestellNr, string aktuelleLsNr)
    {
        // Without a note number the current note cannot have any bookings, so an empty table is
        // returned without a query.
        if (string.IsNullOrEmpty(aktuelleLsNr))
            return new Dictionary<string, BuchungInfo>();

        // Any delivery row of the current note for a BestKey marks that position as booked.
        // ErRechNr is the first non-empty invoice number found, or empty if there is none.
        return _kwpDataService.Bestellungen.LieferungAccess
            .GetItemsWhere(l => l.BestellNr == bestellNr && l.LSNr == aktuelleLsNr)
            .Where(l => !string.IsNullOrEmpty(l.BestKey))
            .GroupBy(l => l.BestKey)
            .ToDictionary(g => g.Key, g => new BuchungInfo
            {
                IstGebucht      = true,
                IstErVerknuepft = g.Any(l => !string.IsNullOrEmpty(l.RechNr)),
                ErRechNr        = g.Where(l => !string.IsNullOrEmpty(l.RechNr))
                                   .Select(l => l.RechNr).FirstOrDefault() ?? string.Empty
            });
    }

    /// <summary>
    /// Aggregate of deliveries on other notes for one BestKey, copied onto the matching entry.
    /// </summary>
    private class VorlieferungInfo
    {
        public double Bereits;
        public int Anzahl;
        public DateTime? LetztesDatum;
    }

    /// <summary>
    /// Booking state of the current note for one BestKey. ErRechNr defaults to an empty string
    /// rather than null.
    /// </summary>
    private class BuchungInfo
    {
        public bool IstGebucht;
        public bool IstErVerknuepft;
        public string ErRechNr = string.Empty;
    }
}
