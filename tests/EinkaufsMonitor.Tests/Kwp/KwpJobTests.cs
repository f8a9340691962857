/*
 * Runs each KWP job of the business layer against a KWP test database from KwpTestDb. The jobs are
 * writing an incoming invoice, creating an order, booking invoice and delivery-note positions into
 * the site store, matching a delivery note against its order, and importing wholesalers and users.
 * Each test seeds the KWP rows it needs and calls the class the program uses for the job. It then
 * reads both the KWP rows and the stored EM document back.
 */
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitor.Tests.Kwp;

/// <summary>
/// The KWP jobs of EinkaufsMonitorBL, each from the class the program calls, against the KWP
/// database stand-in.
/// </summary>
public class KwpJobTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh database, and Dispose
    /// removes it afterwards.
    /// </summary>
    private readonly KwpTestDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public void Eingangsrechnung_writes_the_invoice_with_payment_remark_and_memo_into_KWP()
    {
        // Both settings select KTR_Option2, and the remark checked below then carries the project
        // number in Feld1.
        _db.Settings.SetValue(KwpKeys.KwpEingangsrechnungFeld1, KwpKeys.KTR_Option2);
        _db.Settings.SetValue(KwpKeys.KwpEingangsrechnungKTR, KwpKeys.KTR_Option2);
        _db.Seed(new Projekt { ProjNr = "P-100", SachBearb = "MM", AbtNr = 3, AuftragsNr = "A-7", RechAdr = "BAUH" });
        // The account marked with DefaultAbbuchKto -1 is the one the direct-debit payment below
        // draws on, as its KontoAuf shows.
        _db.Seed(new BankVerbindungen { BankName = "Hausbank", IBAN = "DE02100100100006820101", BIC = "PBNKDEFF", DefaultAbbuchKto = -1 });
        // An existing ER number forces the next one: ER25-0041 gives ER25-0042.
        _db.Seed(new rebEinRechnung { ID = "ER25-0041", RENr = "alt" });
        // The trailing space in the project number does not reach KWP, as Kostenstelle shows.
        var rechnung = KwpTestDb.Rechnung("R-1", projekt: "P-100 ");
        // With direct debit and a 2.38 discount, the payment row gets 119 - 2.38 = 116.62, Skonto
        // 2.38 and payment type 3.
        rechnung.Abbuchung = true;
        rechnung.SkontoBetrag1 = 2.38m;
        rechnung.SetDatei("%PDF-1.4 R-1"u8.ToArray(), "PDF", "R-1.pdf", "20250314_GC_R-1.pdf");
        _db.Belege.SaveBelegToDB(rechnung, saveAll: true);
        var service = _db.NewErService();

        Assert.True(service.HandleBeleg(rechnung, null));

        var er = Assert.Single(_db.Rows<rebEinRechnung>(), e => e.RENr == "R-1");
        Assert.Equal("ER25-0042", er.ID);
        Assert.Equal(("P-100", "MM", 3, 70010, 119m, "Bad EG"), (er.Kostenstelle, er.fkUserID, er.fkDBErloesgruppe, er.fkKreditor, er.Brutto, er.Bezeichnung));
        Assert.Equal((short)3, er.Zahlungsstatus);
        var zahlung = Assert.Single(_db.Rows<rebZahlung>());
        Assert.Equal((er.pkER, 116.62m, 2.38m, 3, "DE02100100100006820101"), (zahlung.fkER, zahlung.Zahlbetrag, zahlung.Skonto, zahlung.fkZahlungart, zahlung.KontoAuf));
        Assert.Equal("P-100", Assert.Single(_db.Rows<rebBemerkung>(), b => b.fkER == er.pkER).Feld1);
        // The PDF is copied into the Scans folder under a name made of the ER number, the project
        // and the file name.
        Assert.Equal("%PDF-1.4 R-1", File.ReadAllText(Path.Combine(_db.Folder, "Scans", "1@E@ER25-0042@R@E@P-100_R-1.pdf")));
        var gespeichert = _db.Belege.GetRechnung("R-1");
        // The ER number, transfer flag, project type, clerk and archive flag are written back to
        // the stored document.
        Assert.Equal(("ER25-0042", true, "P", "MM", true), (gespeichert.GetKwpErNummer(), gespeichert.GetKwpErTransfered(), gespeichert.GetKwpProjektTyp(), gespeichert.GetKwpSachbearb(), gespeichert.GetKwpArchivEintragErfolgt()));

        // A later factual approval is pushed with SetErRechnungStatus. The approver lands in
        // TechPruefungDurch, and a memo on the single remark names the check.
        rechnung.SetSachlichStatus(PruefungStatus.Freigegeben, "passt", "MM");
        service.SetErRechnungStatus(rechnung);

        er = Assert.Single(_db.Rows<rebEinRechnung>(), e => e.RENr == "R-1");
        Assert.Equal("MM", er.TechPruefungDurch);
        var bemerkung = Assert.Single(_db.Rows<rebBemerkung>());
        Assert.Contains("Sachlich", Assert.Single(_db.Rows<rebTextMemo>(), t => t.fkBemerkung == bemerkung.pkBemerkung).TextMemo);
    }

    [Fact]
    public void Bestellung_is_created_in_KWP_with_its_positions_from_a_document()
    {
        // In the format Bjj-xxxx, jj is the two-digit current year, so the expected numbers are
        // built from today's year.
        var jahr = DateTime.Now.ToString("yy");
        _db.Settings.SetValue(EmKeys.BestellNrFormat, "Bjj-xxxx");
        // The seeded number has leading spaces, yet the next number is counted from it (0007 gives
        // 0008), and the old row is left as it is.
        _db.Seed(new Bestellung { BestellNr = $"   B{jahr}-0007" });
        var beleg = new BelegData(KwpTestDb.Rechnung("R-2", projekt: "P-100"));
        beleg.SetKwpProjektTyp("P");
        beleg.Positionen = new List<BelegPosition>
        {
            KwpTestDb.Position(beleg, 10, "ROHR-15", 60m, 120m),
            KwpTestDb.Position(beleg, 10, "", 0m, 12m, PositionsArt.Zuschlag),
            KwpTestDb.Position(beleg, 20, "", 0m, 0m, PositionsArt.Text),
        };
        // The price is given per 100 pieces, at 200 per price unit. The surcharge of 12 over 60
        // pieces adds 0.2 each, which is 20 per 100, so NettoEP is 200 + 20 = 220 with RohstAnteil
        // 20.
        beleg.Positionen[0].PreiseinheitMenge = 100m;
        beleg.Positionen[0].NettoBetragEinzelpreisJePE = 200m;
        var helper = new KwpBestellungHelper(_db.NewKwpDataService(), _db.Settings);

        Assert.True(helper.CreateBestellung(beleg, "MM"));

        // CreateBestellung writes the new order number back onto the document.
        Assert.Equal($"B{jahr}-0008", beleg.BestellNummer);
        var bestellungen = _db.Rows<Bestellung>();
        Assert.Equal(new[] { $"   B{jahr}-0008", $"B{jahr}-0008" }, bestellungen.Select(b => b.BestellNr).OrderBy(n => n));
        var bestellung = bestellungen.Single(b => b.BestellNr == beleg.BestellNummer);
        Assert.Equal(("GC", "P-100", 1, 2, 100m), (bestellung.BestellAdr, bestellung.VorgangsNr, bestellung.BestellArt, bestellung.BestellFortschritt, bestellung.SummeBestellWert));
        // Only one order position results: the surcharge is folded into position 10, and the text
        // line makes none.
        var pos = Assert.Single(_db.Rows<BestellPos>());
        Assert.Equal(KwpBestellungHelper.FormatPrimaryKey(beleg.BestellNummer, 10), pos.BestKey);
        Assert.Equal(("ROHR-15", 60f, 100, 20m, 220m), (pos.ArtNr, pos.BestMenge, pos.PreisEH, pos.RohstAnteil, pos.NettoEP));
        // The document position is linked to its new order position and marked as matching.
        Assert.Equal((pos.BestKey, PositionAbgleichStatus.Uebereinstimmung), (beleg.Positionen[0].BestKey, beleg.Positionen[0].AbgleichStatus));
    }

    [Fact]
    public async Task Materialbuchung_books_the_positions_of_an_invoice_into_the_site_store()
    {
        // The booking's UserErfasst below comes from this login.
        _db.Login("MM");
        _db.Seed(new Projekt { ProjNr = "P-100", SachBearb = "MM" });
        var rechnung = KwpTestDb.Rechnung("R-3", projekt: "P-100");
        var rohr = KwpTestDb.Position(rechnung, 10, "ROHR-15", 40m, 120m);
        // The service number 01.02.003 splits into title 01.02 and position 003.
        rohr.LeistungsVerzeichnisNummer = "01.02.003";
        rohr.PreiseinheitMenge = 100m;
        // 40 pieces for 120 give 3 per piece, and the 8 surcharge over 40 pieces adds 0.2, so
        // NettoPreis is 3.2.
        var zuschlag = KwpTestDb.Position(rechnung, 10, "", 0m, 8m, PositionsArt.Zuschlag);
        zuschlag.Zuschlagbezeichnung = "Kupfer";
        rechnung.Positionen = new List<BelegPosition> { rohr, zuschlag };
        _db.Belege.SaveBelegToDB(rechnung, saveAll: true);
        // The project check on the saved invoice passes because P-100 is seeded as a project.
        Assert.True(_db.NewErService().CheckProjektBestellNr(rechnung));
        var beleg = new BelegData(_db.Belege.GetRechnung("R-3"));
        _db.Belege.LoadPositionen(beleg);
        var service = new KwpDataToBstLager(_db.Belege, _db.Users, _db.NewKwpDataService(), _db.Notifications, _db.Settings);

        Assert.True(await service.Book(beleg));

        var kopf = Assert.Single(_db.Rows<BstLagerBeleg>());
        // ProjektBeleg is the project number padded with spaces, followed by the document number.
        // Only the last part of BelegBez is checked.
        Assert.Equal(("P-100          R-3", "P-100", "R-3", "GC", "R-Nr:R-3"), (kopf.ProjektBeleg, kopf.ProjNr, kopf.BelegNr, kopf.LieferantAdr, kopf.BelegBez.Split(" | ")[^1]));
        var buchung = Assert.Single(_db.Rows<BstLagerBuchung>());
        Assert.Equal((kopf.ProjektBeleg, "003", "01.02", 40m, 3m, 0.2m, 3.2m, "MM", new DateTime(2025, 3, 12)),
            (buchung.ProjektBeleg, buchung.PosNr, buchung.Titel, buchung.Menge, buchung.NettoMat, buchung.NettoRohst, buchung.NettoPreis, buchung.UserErfasst, buchung.DatumBuchung));
        var gespeichert = _db.Belege.GetRechnung("R-3");
        _db.Belege.LoadPositionen(gespeichert);
        // Both the document and its normal position are marked as booked.
        Assert.True(gespeichert.GetKwpBstBooked());
        Assert.True(gespeichert.Positionen.Single(p => p.PositionsArt == PositionsArt.Normal).BstLagerGebucht);

        // Booking the same document a second time fails, adds no booking row and ends with an
        // error notification.
        Assert.False(await service.Book(new BelegData(gespeichert)));
        Assert.Single(_db.Rows<BstLagerBuchung>());
        Assert.Equal(NotificationLevel.Error, _db.Notifications.Messages[^1].Level);
    }

    /// <summary>Order B25-0001 (ROHR-15 60 ST, BOGEN-90 10 ST, of which 4 came with LS-0).</summary>
    private void SeedBestellung()
    {
        _db.Seed(new Bestellung { BestellNr = "B25-0001", VorgangsNr = "P-100", BestellFortschritt = 2 });
        _db.Seed(new BestellPos { BestKey = KwpBestellungHelper.FormatPrimaryKey("B25-0001", 10), BestLfdNr = 10, BestellNr = "B25-0001", ArtNr = "ROHR-15", sArtNr = "ROHR-15", BestMenge = 60, Status = 0 },
                 new BestellPos { BestKey = KwpBestellungHelper.FormatPrimaryKey("B25-0001", 20), BestLfdNr = 20, BestellNr = "B25-0001", ArtNr = "BOGEN-90", sArtNr = "BOGEN-90", BestMenge = 10, Status = 0 });
        var bogen = KwpBestellungHelper.FormatPrimaryKey("B25-0001", 20);
        // Key of an earlier delivery of 4 bends: the order-position key plus the suffix 0000.
        _db.Seed(new Lieferung { LieferKey = bogen + "0000", BestKey = bogen, BestellNr = "B25-0001", LSNr = "LS-0", LSDatum = new DateTime(2025, 3, 1), LieferMenge = 4 });
    }

    private static BelegData Lieferschein(string nummer, params (string Artikel, decimal Menge)[] positionen)
    {
        var ls = new BelegData(KwpTestDb.Rechnung(nummer, projekt: "P-100", bestellung: "B25-0001"));
        ls.BelegArt = BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF);
        // Positions are numbered 10, 20 and so on in the order given, each priced at twice its
        // quantity.
        ls.Positionen = positionen.Select((p, i) => KwpTestDb.Position(ls, (i + 1) * 10, p.Artikel, p.Menge, p.Menge * 2)).ToList();
        return ls;
    }

    [Fact]
    public void Bestellungsabgleich_matches_delivery_note_positions_with_the_order_positions()
    {
        SeedBestellung();
        // 60 of 60 pipes match. 4 earlier plus 5 now make 9 of 10 bends, a partial delivery, so
        // the header is incomplete.
        var ls = Lieferschein("LS-1", ("ROHR-15", 60m), ("BOGEN-90", 5m));

        var result = new KwpBestellungAbgleichService(_db.NewKwpDataService()).Abgleichen(ls);

        Assert.Equal("B25-0001", result.Bestellung.BestellNr);
        Assert.Equal(BestellungAbgleichStatus.Unvollstaendig, result.HeaderStatus);
        Assert.Equal(new[] { PositionAbgleichStatus.Uebereinstimmung, PositionAbgleichStatus.Teillieferung }, result.Eintraege.Select(e => e.Status));
        Assert.Equal(new[] { 10, 20 }, result.Eintraege.Select(e => e.BestellPosition.BestLfdNr.Value));
        // The earlier delivery appears as 4 already delivered, in one prior delivery.
        Assert.Equal((4d, 1), (result.Eintraege[1].BereitsGeliefertMenge, result.Eintraege[1].AnzahlVorlieferungen));
    }

    [Fact]
    public async Task Lieferungsbuchung_books_the_matched_delivery_note_as_KWP_deliveries_and_into_the_site_store()
    {
        _db.Login("MM");
        SeedBestellung();
        var ls = Lieferschein("LS-1", ("ROHR-15", 60m), ("BOGEN-90", 6m));
        ls.SetKwpProjektTyp("P");
        _db.Belege.SaveBelegToDB(ls, saveAll: true);
        var kwp = _db.NewKwpDataService();
        var abgleichService = new KwpBestellungAbgleichService(kwp);
        // LieferscheinPruefungViewModel: AutoAbgleich stores the result, VerbucheLieferscheinAsync books it.
        var abgleich = abgleichService.Abgleichen(ls);
        // Each matched UGL position takes the status and the order-position key, empty when there
        // is no order position.
        foreach (var e in abgleich.Eintraege.Where(e => e.UglPosition != null))
            (e.UglPosition.AbgleichStatus, e.UglPosition.BestKey) = (e.Status, e.BestellPosition?.BestKey ?? "");
        ls.SetAbgleichStatus(abgleich.HeaderStatus, abgleich.Hinweis, "MM");
        _db.Belege.SaveBelegToDB(ls, saveAll: true);
        _db.Belege.LoadPositionen(ls);

        // The delivery is booked into KWP first, and only the positions it booked are then passed,
        // silently, to the site-store booking.
        var result = new KwpLieferungBuchungService(kwp).BucheLieferschein(ls, abgleichService.LadeAbgleichZustand(ls), "MM");
        Assert.True(await new KwpDataToBstLager(_db.Belege, _db.Users, kwp, _db.Notifications, _db.Settings).Book(ls, result.GebuchtePositionen, silent: true));

        Assert.True(result.Success);
        Assert.Equal(2, result.Gebucht);
        var neu = _db.Rows<Lieferung>().Where(l => l.LSNr == "LS-1").OrderBy(l => l.LieferKey).ToList();
        // The pipes are the first delivery on their position, so they get suffix 0000. The bends
        // already had LS-0, so they get 0001.
        Assert.Equal(new[] { (KwpBestellungHelper.FormatPrimaryKey("B25-0001", 10) + "0000", 60f), (KwpBestellungHelper.FormatPrimaryKey("B25-0001", 20) + "0001", 6f) },
            neu.Select(l => (l.LieferKey, l.LieferMenge.Value)));
        Assert.All(neu, l => Assert.Equal(("P-100", "MM"), (l.BuchungAuf, l.ErfasstDurch)));
        // 4 + 6 = 10 bends and 60 pipes complete both positions (status 3) and the order (progress
        // 4).
        Assert.All(_db.Rows<BestellPos>(), p => Assert.Equal(3, p.Status));
        Assert.Equal(4, _db.Rows<Bestellung>().Single().BestellFortschritt);
        Assert.Equal(new[] { ("BOGEN-90", 6m), ("ROHR-15", 60m) }, _db.Rows<BstLagerBuchung>().Select(b => (b.ArtNr, b.Menge.Value)).Order());
    }

    [Fact]
    public async Task Lieferantenimport_creates_wholesalers_from_the_KWP_accounts_catalogues_and_addresses()
    {
        // FileServerProtokoll 2 on this account shows up below as SFTP true for GC.
        _db.Seed(new UglAccounts { AdrNrGes = "GC", ServerAddress = "localhost", Username = "gc", Password = "pw", RemoteDirOUT = "out", RemoteDirIN = "in", FileServerProtokoll = 2 });
        // GC takes only its e-invoice folder and VAT id from these rows, while ZG takes its whole
        // FTP access from them.
        _db.Seed(new meldaviaAdressen { AdrKuerzel = "GC", FTPOrdner = "zugferd", Ebilling_Id = "de123456789" },
                 new meldaviaAdressen { AdrKuerzel = "ZG", FTPServer = "localhost", FTPBenutzer = "zg", FTPPasswort = "pw2", FTPOrdner = "zf" });
        _db.Seed(new KATALOG { KatAdr1 = "GC", KatZ1 = "GC1" }, new KATALOG { KatAdr2 = "ZG", KatZ2 = "ZG2" });
        // The own customer number is trimmed to 4711, and the creditor number becomes the supplier
        // number as text.
        _db.Seed(new adrAdressen { AdrNrGes = "GC", Name = "GC Gruppe", EigeneKundenNr = " 4711 ", DebitKreditNr = 70010 });
        // A wholesaler unknown to KWP, which is no longer there after the import.
        _db.Ghs.SaveGh(new Grosshaendler { AdrKuerzel = "ALT", KatalogName = "ALT" });
        // Set so that three-way questions asked through the notification service are confirmed.
        _db.Notifications.ConfirmThreeWay = true;

        await new KwpGhImport(_db.Ghs, _db.NewKwpDataService(), _db.Notifications).DoImportAsync();

        var ghs = _db.Ghs.GetAllGhs().OrderBy(g => g.AdrKuerzel).ToList();
        Assert.Equal(new[] { "GC", "ZG" }, ghs.Select(g => g.AdrKuerzel));
        Assert.Equal(("GC1", "localhost", "gc", "pw", "out", "in", true, "zugferd", "de123456789", "4711", "70010", "GC Gruppe"),
            (ghs[0].KatalogName, ghs[0].FTPServer, ghs[0].FTPUser, ghs[0].FTPPasswordDecoded, ghs[0].FTPDownloadDirectory, ghs[0].FTPUploadDirectory, ghs[0].SFTP,
             ghs[0].ZugFerdDownloadDirectory, ghs[0].UsStId, ghs[0].KundenNrHW, ghs[0].LieferantenNrGH, ghs[0].Info));
        Assert.Equal(("ZG2", "zg", "pw2", false, "zf"), (ghs[1].KatalogName, ghs[1].FTPUser, ghs[1].FTPPasswordDecoded, ghs[1].SFTP, ghs[1].ZugFerdDownloadDirectory));
        // Imported wholesalers start inactive, and exactly one info message is shown.
        Assert.All(ghs, g => Assert.False(g.Aktiv));
        Assert.Equal(NotificationLevel.Info, Assert.Single(_db.Notifications.Messages).Level);
    }

    [Fact]
    public async Task Benutzerimport_creates_a_user_for_each_active_KWP_login_except_admin()
    {
        // The admin login is skipped even with spaces around it, and the inactive login is skipped
        // too, so one user remains.
        _db.Seed(new logBenutzer { Anmeldekuerzel = "MM", Vorname = "Max", Nachname = "Muster", syncEmailAdresse = "mm@example.org", Aktiv = true },
                 new logBenutzer { Anmeldekuerzel = " Admin ", Aktiv = true },
                 new logBenutzer { Anmeldekuerzel = "ALT", Aktiv = false });

        await new KwpUserImport(_db.Users, _db.NewKwpDataService(), _db.Notifications).DoImportAsync();

        var user = Assert.Single(_db.Users.GetAllUser());
        // The user name and abbreviation both come from the login, and the new user must set a new
        // password.
        Assert.Equal(("MM", "MM", "Max", "Muster", "mm@example.org", true, true),
            (user.UserName, user.Abbreviation, user.FirstName, user.LastName, user.Email, user.Active, user.ForceNewPassword));
    }
}
