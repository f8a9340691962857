/*
 * Writes purchase orders from incoming documents into the KWP database. It builds the order
 * header, its positions and, optionally, delivery rows, adds single positions to existing orders,
 * looks orders up and marks them finished. Each public database method connects first and
 * disconnects in a finally block, and the write paths run inside a transaction on the Bestellungen
 * service that is rolled back on any exception. CreateBestellung fills instance fields that its
 * private helpers read, so the format must be loaded before a number is generated. The last issued
 * order number is kept in a marker row whose BestellNr starts with three spaces; that row is
 * replaced after every new order.
 */
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Utilities;
using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.CommonBL.Services;
using Serilog;

namespace EinkaufsMonitorBL.Data.KWP.Workflow;

public class KwpBestellungHelper
{
    private readonly IKwpDataService _kwpDataService;
    private readonly ISettingsService _settingsService;

    /// <summary>
    /// Assigned by each public write method before the private helpers run; GetLastBestellnummer
    /// and the marker methods read it and do not fetch it themselves.
    /// </summary>
    private IKwpAccess<Bestellung> _bestellungAccess;
    /// <summary>
    /// Number format from the settings, loaded by GetBestellungsFormat; prefix, year and running
    /// number are all derived from it, so an empty setting yields an empty prefix.
    /// </summary>
    private string _format;
    /// <summary>
    /// Written into marker rows and into ErfasstDurch of deliveries; it keeps its value between
    /// calls.
    /// </summary>
    private string _currentUser;
    /// <summary>
    /// Set only in CreateBestellung but read in ErzeugePositionen, so a direct call to
    /// ErzeugePositionen uses the value left by the last CreateBestellung, which is false before
    /// any such call.
    /// </summary>
    private bool _mitLieferung;

    public KwpBestellungHelper(IKwpDataService kwpDataService, ISettingsService settingsService)
    {
        _kwpDataService = kwpDataService;
        _settingsService = settingsService;
    }

    /// <summary>
    /// Returns true only after commit; any exception rolls back and yields false. The document's
    /// BestellNummer is overwritten early because ErzeugePositionen builds its keys from it, so it
    /// is restored on failure.
    /// </summary>
    public bool CreateBestellung(BelegData beleg, string currentUser, bool mitLieferung = false)
    {
        var originalBestellNummer = beleg.BestellNummer;
        try
        {
            Log.Debug($"Bestellung wird angelegt für Beleg {beleg.VorgangsNummer}. Mit Lieferung;{mitLieferung} ");
            ConnectToKwpDb();

            _bestellungAccess = _kwpDataService.Bestellungen.BestellungAccess;

            // One transaction covers header, positions, deliveries and the marker swap, so a
            // failure in any step discards all of them.
            _kwpDataService.Bestellungen.BeginTransaction();

            _currentUser = currentUser;
            _mitLieferung = mitLieferung;

            // Must run before GetNewBestellNummer, which parses and formats with _format.
            GetBestellungsFormat();

            var newBestellNummer = GetNewBestellNummer();
            var bestellung = new Bestellung();
            bestellung.BestellNr = newBestellNummer.MaxLength(20);
            // The document receives the untruncated number while the header stores at most 20
            // characters, and the position keys are built from the document's value.
            beleg.BestellNummer = newBestellNummer;
            bestellung.LieferArt = "Lieferung";
            // Progress is 2 without delivery and 4 when deliveries are created right away;
            // CreateLieferungForBestellung also sets 4, and SetBestellungfinalized sets 7.
            bestellung.BestellFortschritt = 2;
            if (mitLieferung)
            {
                bestellung.BestellFortschritt = 4;
            }

            bestellung.UserCreate = currentUser.MaxLength(8);
            bestellung.DateCreate = DateTime.Now;

            bestellung.BestellAdr = beleg.LieferantAdressKuerzel.MaxLength(24);
            bestellung.LieferTermin = beleg.LieferDatum;
            bestellung.VorgangsNr = beleg.ProjektNummer.MaxLength(255);
            bestellung.Bezeichnung = beleg.KundenauftragsText.MaxLength(300);
            bestellung.KonditionsNr = -1;
            bestellung.RetourenBezugKennung = 0;
            bestellung.AngebotsNrGH = beleg.VorgangsNummer.MaxLength(30);
            bestellung.AuftragsBestNrGH = beleg.VorgangsNummer.MaxLength(30);
            bestellung.UebertragungsArt = 0;
            bestellung.fkIDBedarfsmeldung = 0;
            bestellung.SummeBestellWert = beleg.NettoGesamtBetrag;
            bestellung.SachBearb = beleg.KwpSachbearbeiter.MaxLength(8);
            bestellung.AbteilungsNr = beleg.KwpAbtNr.SafeConvertToInt();
            SetzeBestellart(bestellung, beleg);

            // The header is saved before the positions, inside the open transaction.
            _bestellungAccess.Save(bestellung);

            Log.Debug($"Bestellung angelegt: {bestellung.BestellNr}; Projekt:{bestellung.VorgangsNr}; Vorgang:{beleg.VorgangsNummer}");

            // Positions whose conversion throws are logged and skipped inside ErzeugePositionen,
            // so the order can be committed with fewer positions, or none.
            var bestellPositionen = ErzeugePositionen(beleg, currentUser);

            foreach (var kwpBestellPos in bestellPositionen)
            {
                _kwpDataService.Bestellungen.BestellungPosAccess.Save(kwpBestellPos);
            }

            Log.Debug(bestellPositionen.Count == 0
                ? "Keine Bestellpositionen aus Beleg erzeugt, Bestellung wird ohne Positionen angelegt."
                : $"Bestellpositionen aus Beleg erzeugt, Anzahl Positionen:{bestellPositionen.Count}");

            if (mitLieferung)
            {
                ErzeugeLieferung(bestellPositionen, beleg);
            }

            // Deletes every marker row and then saves one with the new number, so after commit a
            // single marker remains for the next GetLastBestellnummer.
            DeleteLetzteBestellnummer();
            SaveLetzteBestellnummer(newBestellNummer);

            _kwpDataService.Bestellungen.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Erzeugen der Bestellung");
            _kwpDataService.Bestellungen.RollbackTransaction();
            // Restored because the new number was written to the document before the failure.
            beleg.BestellNummer = originalBestellNummer;
        }
        finally
        {
            DisconnectFromKwpDb();
        }

        // Only reached after the catch block.
        return false;
    }

    /// <summary>
    /// Creates the marker row: the number with three leading spaces, so "X100" is stored as "
    /// X100"; only user and creation time are filled besides it.
    /// </summary>
    private void SaveLetzteBestellnummer(string newBestellNummer)
    {
        var bestellung = new Bestellung
        {
            BestellNr = "   " + newBestellNummer,
            UserCreate = _currentUser.MaxLength(8),
            DateCreate = DateTime.Now
        };
        _bestellungAccess.Save(bestellung);
        Log.Debug("Merker für letzte Bestellnummer " + newBestellNummer + " gespeichert.");
    }

    private void DeleteLetzteBestellnummer()
    {
        // All marker rows are removed, not only the newest one.
        var letzteBestellNrItems = _bestellungAccess.GetItemsWhere(b => b.BestellNr.StartsWith("   "));
        foreach (var letzteBestellNr in letzteBestellNrItems)
        {
            _bestellungAccess.Delete(letzteBestellNr);
            Log.Debug("Merker für letzte Bestellnummer " + letzteBestellNr.BestellNr + " gelöscht.");
        }
    }

    /// <summary>
    /// Turns the document's Normal positions into order positions, returning an empty list for a
    /// null or empty position list. Zuschlag positions are not converted; instead they raise the
    /// price of the Normal position with the same supplier position number. Keys come from
    /// beleg.BestellNummer, so it must already hold the order number. It also writes BestKey and
    /// AbgleichStatus back into each converted document position.
    /// </summary>
    public List<BestellPos> ErzeugePositionen(Beleg beleg, string currentUser)
    {
        var bestellpositionen = new List<BestellPos>();

        if (beleg.Positionen == null || beleg.Positionen.Count == 0)
        {
            return bestellpositionen;
        }

        foreach (var belegPosition in beleg.Positionen)
        {
            try
            {
                if (belegPosition.PositionsArt != PositionsArt.Normal)
                {
                    continue;
                }
                var bestellPos = new BestellPos();
                var positionsNummer = belegPosition.PositionsNummerLieferant;
                // The same integer serves as key suffix, BestLfdNr and both position-number
                // strings.
                var bestKey = FormatPrimaryKey(beleg.BestellNummer, (int)positionsNummer);
                bestellPos.BestKey = bestKey;
                bestellPos.BestLfdNr = (int)positionsNummer;
                bestellPos.BestellNr = beleg.BestellNummer;
                bestellPos.ProjNr = beleg.ProjektNummer.MaxLength(25);
                // Links the document position to the order position it produced.
                belegPosition.BestKey = bestKey;
                belegPosition.AbgleichStatus = PositionAbgleichStatus.Uebereinstimmung;

                bestellPos.PosNr = positionsNummer.ToString();
                bestellPos.PosNrGH = positionsNummer.ToString();
                bestellPos.ArtKat = beleg.LieferantKatalogName.MaxLength(10);

                bestellPos.ArtNr = belegPosition.ArtikelNummerLieferant.MaxLength(25);
                bestellPos.sArtNr = belegPosition.ArtikelNummerLieferant.MaxLength(25);

                bestellPos.ArtText1 = belegPosition.ArtikelName;
                bestellPos.ArtLText = belegPosition.ArtikelBeschreibung2;
                bestellPos.BestMenge = (float)belegPosition.Menge;
                bestellPos.Einheit = belegPosition.Mengeneinheit;
                bestellPos.NettoEP = belegPosition.NettoBetragEinzelpreisJePE;
                bestellPos.NNettoEP = belegPosition.NettoBetragEinzelpreisJePE;
                // The PreisEH value is at least 1; see ClampPreisEH.
                bestellPos.PreisEH = ClampPreisEH(belegPosition.PreiseinheitMenge, $"Bestellung {beleg.BestellNummer}, Position {positionsNummer}");
                bestellPos.Rabatt1 = (float)belegPosition.Rabatt1;
                bestellPos.Rabatt2 = (float)belegPosition.Rabatt2;
                bestellPos.Rabatt3 = 0;
                bestellPos.Status = 0;
                // Status 3 goes with delivered positions, the same value
                // CreateLieferungForBestellung sets on existing positions.
                if (_mitLieferung)
                {
                    bestellPos.Status = 3;
                }
                bestellPos.UserCreate = currentUser.MaxLength(8);
                bestellPos.DateCreate = DateTime.Now;
                bestellPos.KoArt = 90;

                // Bei vorhandenem korrespondierenden Zuschlag: Rohstoff-Anteil am NettoEP (netto * preiseinheitMenge / menge)
                var zuschlagPos = beleg.Positionen.FirstOrDefault(p =>
                    p.PositionsArt == PositionsArt.Zuschlag
                    && p.PositionsNummerLieferant == belegPosition.PositionsNummerLieferant);
                // Only the first matching Zuschlag counts, and Menge > 0 prevents division by
                // zero. Example: Zuschlag total 12, Menge 4, PreiseinheitMenge 100 gives 12 / 4 *
                // 100 = 300, which is added to NettoEP and copied to NNettoEP.
                if (zuschlagPos != null && belegPosition.Menge > 0.0M)
                {
                    var rohstoffAnteil = zuschlagPos.NettoBetragGesamt / belegPosition.Menge * belegPosition.PreiseinheitMenge;
                    bestellPos.RohstAnteil = rohstoffAnteil;
                    bestellPos.NettoEP = rohstoffAnteil + bestellPos.NettoEP;
                    bestellPos.NNettoEP = bestellPos.NettoEP;
                }

                bestellpositionen.Add(bestellPos);
            }
            catch (Exception ex)
            {
                // The exception is logged and the position left out, while the loop continues with
                // the next one.
                Log.Error(ex, "Fehler beim Erzeugen der Bestellposition für Belegposition");
            }
        }

        return bestellpositionen;
    }

    /// <summary>
    /// Fixed widths: 30 characters in total, 20 for the order number and 9 for the position.
    /// AddBestellPos calls the KwpUtilities overload without these widths.
    /// </summary>
    public static string FormatPrimaryKey(string bestellnummer, int positionsNummer)
    {
        return KwpUtilities.FormatPrimaryKey(bestellnummer, positionsNummer, totalLength: 30,
            orderNumberWidth: 20, positionWidth: 9);
    }


    /// <summary>
    /// Looks the order up before opening the transaction; if it is missing, the method returns
    /// false without a transaction, while the finally block still disconnects. Otherwise it sets
    /// progress 4, sets Status 3 on every stored position and creates one delivery per position.
    /// _mitLieferung is not changed here.
    /// </summary>
    public bool CreateLieferungForBestellung(BelegData beleg, string currentUser)
    {
        try
        {
            Log.Debug($"Lieferung wird angelegt für vorhandene Bestellung {beleg.BestellNummer}, Beleg {beleg.VorgangsNummer}.");
            ConnectToKwpDb();

            _bestellungAccess = _kwpDataService.Bestellungen.BestellungAccess;

            var bestellung = _bestellungAccess
                .GetItemsWhere(b => b.BestellNr == beleg.BestellNummer)
                .FirstOrDefault();
            if (bestellung == null)
            {
                Log.Warning("Keine Bestellung mit Nummer " + beleg.BestellNummer + " gefunden.");
                return false;
            }

            _kwpDataService.Bestellungen.BeginTransaction();

            _currentUser = currentUser;

            bestellung.BestellFortschritt = 4;
            _bestellungAccess.Save(bestellung);

            var bestellPositionen = _kwpDataService.Bestellungen.BestellungPosAccess.GetItemsWhere(p => p.BestellNr == beleg.BestellNummer);
            foreach (var posit in bestellPositionen)
            {
                posit.Status = 3;
                _kwpDataService.Bestellungen.BestellungPosAccess.Save(posit);
            }

            ErzeugeLieferung(bestellPositionen, beleg);

            _kwpDataService.Bestellungen.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Erzeugen der Lieferung für vorhandene Bestellung");
            _kwpDataService.Bestellungen.RollbackTransaction();
        }
        finally
        {
            DisconnectFromKwpDb();
        }

        return false;
    }

    /// <summary>
    /// Missing document, missing position or a blank order number return a message without touching
    /// the database. Success is set only after commit, and the new key and running number are
    /// returned with it.
    /// </summary>
    public BestellPosErgebnis AddBestellPos(BelegData beleg, BelegPosition lsPosition, string currentUser)
    {
        var ergebnis = new BestellPosErgebnis();

        if (beleg == null)
        {
            ergebnis.Hinweis = "Kein Lieferschein uebergeben.";
            return ergebnis;
        }
        if (lsPosition == null)
        {
            ergebnis.Hinweis = "Keine LS-Position uebergeben.";
            return ergebnis;
        }
        if (string.IsNullOrWhiteSpace(beleg.BestellNummer))
        {
            ergebnis.Hinweis = "Dem Lieferschein ist keine Bestellnummer zugeordnet.";
            return ergebnis;
        }

        // The trimmed number is used for the lookup, the key and the row, while the document keeps
        // its original value.
        var bestellNr = beleg.BestellNummer.Trim();

        try
        {
            ConnectToKwpDb();
            _bestellungAccess = _kwpDataService.Bestellungen.BestellungAccess;
            _kwpDataService.Bestellungen.BeginTransaction();

            var bestellung = _bestellungAccess
                .GetItemsWhere(b => b.BestellNr == bestellNr)
                .FirstOrDefault();
            if (bestellung == null)
            {
                // An explicit rollback is needed because the return leaves the try block; the
                // finally block still disconnects.
                _kwpDataService.Bestellungen.RollbackTransaction();
                ergebnis.Hinweis = $"Bestellung '{bestellNr}' nicht in KWP gefunden.";
                return ergebnis;
            }

            // Neue BestLfdNr: Max(existierende) + 10 (wie im bestehenden Bestell-Anlageflow).
            var bestandPosList = _kwpDataService.Bestellungen.BestellungPosAccess
                .GetItemsWhere(p => p.BestellNr == bestellNr)
                .ToList();
            // Positions without BestLfdNr count as 0. Example: existing 10, 20 and 35 give 45, and
            // an order without positions gets 10.
            var maxLfd = bestandPosList.Count > 0
                ? bestandPosList.Max(p => p.BestLfdNr.GetValueOrDefault())
                : 0;
            var newLfd = maxLfd + 10;
            var newBestKey = KwpUtilities.FormatPrimaryKey(bestellNr, newLfd);

            // EffektiveMenge is used whenever it is set; Menge is used otherwise.
            var menge = (float)(lsPosition.EffektiveMenge ?? lsPosition.Menge);

            var kwpPos = new BestellPos
            {
                BestKey = newBestKey,
                BestLfdNr = newLfd,
                BestellNr = bestellNr,
                ProjNr = beleg.ProjektNummer.MaxLength(25),
                PosNr = newLfd.ToString(),
                PosNrGH = newLfd.ToString(),
                ArtKat = beleg.LieferantKatalogName.MaxLength(10),
                ArtNr = lsPosition.ArtikelNummerLieferant.MaxLength(25),
                sArtNr = lsPosition.ArtikelNummerLieferant.MaxLength(25),
                ArtText1 = lsPosition.ArtikelName,
                ArtLText = lsPosition.ArtikelBeschreibung2,
                BestMenge = menge,
                Einheit = lsPosition.Mengeneinheit,
                NettoEP = lsPosition.NettoBetragEinzelpreisJePE,
                NNettoEP = lsPosition.NettoBetragEinzelpreisJePE,
                PreisEH = ClampPreisEH(lsPosition.PreiseinheitMenge, $"Bestellung {bestellNr}, Position {newLfd}"),
                Rabatt1 = (float)lsPosition.Rabatt1,
                Rabatt2 = (float)lsPosition.Rabatt2,
                Status = 0,
                UserCreate = currentUser.MaxLength(8),
                DateCreate = DateTime.Now,
                KoArt = 90,
            };
            _kwpDataService.Bestellungen.BestellungPosAccess.Save(kwpPos);

            _kwpDataService.Bestellungen.CommitTransaction();

            ergebnis.Success = true;
            ergebnis.NewBestKey = newBestKey;
            ergebnis.NewBestLfdNr = newLfd;

            Log.Information("Neue BestellPos angelegt: BestellNr={Best}, LfdNr={Lfd}, ArtNr={ArtNr}, Menge={Menge} {Einheit}",
                bestellNr, newLfd, kwpPos.ArtNr, menge, kwpPos.Einheit);

            return ergebnis;
        }
        catch (Exception ex)
        {
            // The rollback is wrapped because the exception may come before BeginTransaction or
            // from the connection, and a second exception would replace the original one.
            try { _kwpDataService.Bestellungen.RollbackTransaction(); } catch { /* ignore */ }
            Log.Error(ex, "Fehler beim Neuanlegen der BestellPos fuer Bestellung {Best}", bestellNr);
            ergebnis.Hinweis = "Fehler: " + ex.Message;
            return ergebnis;
        }
        finally
        {
            DisconnectFromKwpDb();
        }
    }

    /// <summary>
    /// Only Rechnung and Gutschrift documents are looked up; other types return false before
    /// connecting, although the finally block still calls Disconnect. The out value is null
    /// whenever the result is false.
    /// </summary>
    public bool GetBestellungForBeleg(Beleg beleg, out Bestellung bestellung)
    {
        bestellung = null;
        try
        {
            if (BelegIsNotRechnung(beleg))
            {
                return false;
            }

            ConnectToKwpDb();
            var accessBestellung = _kwpDataService.Bestellungen.BestellungAccess;
            bestellung = accessBestellung
                .GetItemsWhere(b => b.BestellNr == beleg.BestellNummer)
                .FirstOrDefault();

            if (bestellung == null)
            {
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler Abruf Bestell-Informationen");
        }
        finally
        {
            DisconnectFromKwpDb();
        }

        return false;
    }

    public string GetFormattedPosKey(string projektNummer, string leistungsVerzeichnisNummer)
    {
        // Combines project and service-list number through KwpUtilities with width 15.
        return KwpUtilities.GetFormattedString(15, projektNummer, leistungsVerzeichnisNummer);
    }

    /// <summary>
    /// Sets progress 7 on each linked order without a transaction, so every Save stands alone; an
    /// exception ends the loop while earlier saves remain. Documents without a number, or whose
    /// order is not found, are skipped.
    /// </summary>
    public void SetBestellungfinalized(List<BelegData> belege)
    {
        try
        {
            ConnectToKwpDb();
            var accessBestellung = _kwpDataService.Bestellungen.BestellungAccess;
            foreach (var beleg in belege)
            {
                if (string.IsNullOrWhiteSpace(beleg.BestellNummer))
                {
                    continue; // Keine Bestellung verlinkt?
                }

                var bestellung = accessBestellung
                    .GetItemsWhere(b => b.BestellNr == beleg.BestellNummer)
                    .FirstOrDefault();
                if (bestellung != null)
                {
                    bestellung.BestellFortschritt = 7;
                    accessBestellung.Save(bestellung);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler Setzen Bestellung abgeschlossen");
        }
        finally
        {
            DisconnectFromKwpDb();
        }
    }

    /// <summary>
    /// Creates one delivery per position for its full ordered quantity. The order number is taken
    /// from the first position, and an empty list saves nothing. Existing deliveries are grouped by
    /// BestKey to find the next free running number, and a key with no deliveries starts at 0.
    /// Example: BestKey K whose next free number is 2 gives LieferKey "K0002", after which 3 is
    /// stored for K.
    /// </summary>
    private void ErzeugeLieferung(List<BestellPos> bestellPositionen, BelegData beleg)
    {
        var lieferungAccess = _kwpDataService.Bestellungen.LieferungAccess;

        var bestellNr = bestellPositionen.FirstOrDefault()?.BestellNr;
        var vorhandene = string.IsNullOrEmpty(bestellNr)
            ? new Dictionary<string, int>()
            : lieferungAccess.GetItemsWhere(l => l.BestellNr == bestellNr)
                             .Where(l => !string.IsNullOrEmpty(l.BestKey))
                             .GroupBy(l => l.BestKey)
                             .ToDictionary(g => g.Key, g => KwpLieferungBuchungService.NaechsteLieferLfdNr(g, g.Key));

        var lsNr = LsNrFuerLieferung(beleg);

        foreach (var bestPos in bestellPositionen)
        {
            vorhandene.TryGetValue(bestPos.BestKey, out var lsLfdNr);

            var lieferung = new Lieferung
            {
                LieferKey = $"{bestPos.BestKey}{lsLfdNr:D4}",
                BestKey = bestPos.BestKey,
                BestellNr = bestPos.BestellNr,
                LSNr = lsNr,
                LSDatum = beleg.BelegDatum,
                LieferMenge = bestPos.BestMenge,
                BuchungAuf = (beleg.KwpProjektTyp == "R") ? "XRE" : beleg.ProjektNummer,
                ErfasstDurch = _currentUser,
                ErfasstAm = DateTime.Now
            };

            lieferungAccess.Save(lieferung);

            // Nächste freie lfd. Nr. innerhalb derselben BestKey merken — verhindert Primary-Key-Kollision.
            vorhandene[bestPos.BestKey] = lsLfdNr + 1;
        }

        Log.Debug($"Es wurden {bestellPositionen.Count} Lieferungen für VorgangsNummer {beleg.VorgangsNummer} angelegt.");
    }

    /// <summary>
    /// Bestimmt den Wert für KWP-Feld „LS-Nr" in der Auftrag-Lieferung.
    /// Bei Lieferschein oder Lieferavis mit Belegnummer wird diese verwendet, sonst die Vorgangsnummer.
    /// </summary>
    private static string LsNrFuerLieferung(Beleg beleg)
    {
        // Both delivery-note kinds qualify, and only the Belegnummer is trimmed, not the
        // Vorgangsnummer fallback.
        var istLs = beleg.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF) ||
                    beleg.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferavis_LS);
        if (istLs && !string.IsNullOrWhiteSpace(beleg.BelegNummer))
        {
            return beleg.BelegNummer.Trim();
        }
        return beleg.VorgangsNummer;
    }

    /// <summary>
    /// Setzt die Bestellart anhand der Allgemeinen-Einstellung (AllgemeineKostentraeger):
    /// stimmt die Projektnummer mit einem der Eintraege (Semikolon-getrennt) ueberein,
    /// entspricht die Bestellung einer allgemeinen Bestellung (BestellArt 3), sonst
    /// wird der KWP-Projekttyp verwendet.
    /// </summary>
    private void SetzeBestellart(Bestellung bestellung, BelegData beleg)
    {
        bestellung.BestellArt = 0; // Standard

        // An unset value defaults to empty, which matches nothing. Entries are compared exactly as
        // split and ignore only case.
        var kostentraeger = _settingsService.GetValue(EmKeys.AllgemeineKostentraeger, "");
        if (!string.IsNullOrEmpty(kostentraeger)
            && kostentraeger.Split(';').Contains(beleg.ProjektNummer, StringComparer.OrdinalIgnoreCase))
        {
            bestellung.BestellArt = 3; // Allgemeine Bestellung
            return;
        }

        // P, R and W map to 1, 2 and 5; any other non-empty type keeps 0.
        var projektTyp = KwpBelegExtensions.GetKwpProjektTyp(beleg);
        if (string.IsNullOrEmpty(projektTyp))
        {
            return;
        }
        if (projektTyp == "P")
        {
            bestellung.BestellArt = 1; // Projekt
        }
        if (projektTyp == "R")
        {
            bestellung.BestellArt = 2; // Reparatur
        }
        if (projektTyp == "W")
        {
            bestellung.BestellArt = 5; // Wartung
        }
    }

    private void GetBestellungsFormat()
    {
        // An unset value becomes an empty format.
        _format = _settingsService.GetValue(EmKeys.BestellNrFormat, "");
    }

    /// <summary>
    /// Example: if the last number is 41, the number 42 is formatted with _format and trimmed.
    /// </summary>
    private string GetNewBestellNummer()
    {
        var nextNr = GetLastBestellnummer() + 1;
        var result = KwpNumbers.GetFormattedNumber(nextNr, _format);

        Log.Debug("Neue Bestell-Nummer vergeben:" + result);
        return result.Trim();
    }

    private string GetCurrentBestellnummerPrefix()
    {
        return KwpNumbers.GetPrefix(_format);
    }

    /// <summary>
    /// The newest marker row, taken by descending string order, gives the last number. If the year
    /// parsed from the marker is before the current year, 0 is returned, so the next number is 1.
    /// Only without a marker is the highest order number with the current prefix used, and that
    /// path has no year check. With an empty prefix every order number matches.
    /// </summary>
    private int GetLastBestellnummer()
    {
        var currentPrefix = GetCurrentBestellnummerPrefix();
        // Selektiere zunächst die KWP-Bestellnummern die drei Leerzeichen als Präfix haben.
        // Diese haben im KWP zusätzlich die Funktion als Zwischenspeicher der letzten verwendeten Bestellnummer.
        // Für die Ermittlung der zu vergebenden Bestellnummer wird sowohl der Zahlenaspekt der Nummer als auch
        // der aktuelle in den Einstellungen der aktuell für die Vergabe verwendet Zeitaspekt berücksichtigt.

        var letzteBestellNr = _bestellungAccess
            .GetItemsWhereOrderByTake(b => b.BestellNr.StartsWith("   "), b => b.BestellNr, 1, desc:true);
        
        if (letzteBestellNr != null && letzteBestellNr.Count > 0)
        {
            var bestNr = letzteBestellNr.First().BestellNr.Trim();
            Log.Debug("Letzte Bestell-Nummer aus KWP ermittelt:" + bestNr);
            var jahr = KwpNumbers.GetYearFromFormattedString(bestNr, _format);
            var currentYear = DateTime.Now.Year;
            if (jahr < currentYear)
            {
                Log.Debug($"Letzte Bestell-Nummer ist aus einem früheren Jahr {jahr}, starte Nummerierung neu bei 1.");
                return 0; // Einfach zurückblenden auf Null! - Würde nächsthöhere Nummer auf 1 setzen.
            }
            return KwpNumbers.GetNumberFromFormattedString(bestNr, _format);
        }
        Log.Debug("Keine Bestell-Nummer mit drei führenden Leerzeichen gefunden.");

        //Wenn auf diese Weise keine verwertbare ID für den Zeitpunkt gefunden wurde,
        //wird in den Bestellungen nach der Bestellnummer mit dem größten Wert gesucht
        var bestellungen = _bestellungAccess
            .GetItemsWhereOrderByTake(b => b.BestellNr.StartsWith(currentPrefix), b => b.BestellNr, 1, desc: true);
        if (bestellungen == null || bestellungen.Count <= 0)
        {
            return 0;
        }

        var bestellung = bestellungen.First();
        if (bestellung == null)
        {
            return 0;
        }

        var result = bestellung.BestellNr;
        Log.Debug("Höchste Bestell-Nummer aus KWP ermittelt:" + result);
        return KwpNumbers.GetNumberFromFormattedString(result, _format);
    }

    private bool BelegIsNotRechnung(Beleg beleg)
    {
        // True for every type except Rechnung and Gutschrift.
        return beleg.BelegArt != BelegArtHandler.FromBelegArt(BelegArt.Rechnung) && beleg.BelegArt != BelegArtHandler.FromBelegArt(BelegArt.Gutschrift);
    }

    /// <summary>
    /// The cast drops the fractional part, so 100.7 becomes 100, while 0.5, 0 and null all become 1
    /// with an error log. Values outside the int range throw OverflowException, which the callers'
    /// catch blocks handle.
    /// </summary>
    private static int? ClampPreisEH(decimal? preiseinheitMenge, string kontext)
    {
        int? preisEH = (int?)preiseinheitMenge;
        if (preisEH is null or < 1)
        {
            Log.Error("PreisEH < 1 (PreiseinheitMenge={PreiseinheitMenge}) bei {Kontext}, wird auf 1 gesetzt.", preiseinheitMenge, kontext);
            preisEH = 1;
        }
        return preisEH;
    }

    private void DisconnectFromKwpDb()
    {
        // Each public database method calls this in its finally block, paired with ConnectToKwpDb.
        _kwpDataService.Bestellungen.Disconnect();
    }

    private void ConnectToKwpDb()
    {
        _kwpDataService.Bestellungen.Connect();
    }
}
