/*
 * Tests the KWP rules against a fresh pair of databases for each test. The `_db` field builds
 * temporary EM storage and a new KWP SQL Server database, and `Dispose` releases both. Each test
 * writes settings, seeds KWP rows, runs one service and then checks two things: the rows it wrote
 * back and the document's KWP getters. The services are the ER export, the order helper, order
 * matching, delivery booking, site-store booking and the rule validator and engine. `Skript`
 * builds a one-rule script, and `SeedBestellung` and `Lieferschein` build the shared order and
 * delivery-note data that the matching and booking tests need.
 */
using System.Text.Json;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Scripts;
using EinkaufsMonitorBL.Services;

namespace EinkaufsMonitor.Tests.Kwp;

/// <summary>
/// The rules, branches and error paths the KWP jobs rest on.
/// </summary>
public class KwpRuleTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own EM storage and
    /// its own uniquely named KWP database, and no rows leak between tests.
    /// </summary>
    private readonly KwpTestDb _db = new();

    public void Dispose() => _db.Dispose();

    /// <summary>
    /// Builds a script with exactly one rule and one action, serialized by System.Text.Json with
    /// the property names as declared. The camelCase test further down shows that the other
    /// spelling is accepted too.
    /// </summary>
    private static string Skript(string bedingung, string feld, string wert) => JsonSerializer.Serialize(new UebertragungsRegeln
    {
        Regeln = { new Regel { Bedingung = bedingung, Aktionen = { new Aktion { Feld = feld, Wert = wert } } } }
    });

    [Fact]
    public void Eingangsrechnung_rule_scripts_fill_the_remark_and_the_project_lead_of_the_invoice()
    {
        // The option picks the script source, and the script itself is stored under the same key
        // plus "_Skript". Both options set here need their "_Skript" value, or no rule applies.
        _db.Settings.SetValue(KwpKeys.KwpEingangsrechnungFeld1, KwpKeys.KTR_Option6);
        // The invoice's default net amount is 100, so the condition 100 > 50 holds and the remark
        // field gets "Gross " followed by the new ER row's ID.
        _db.Settings.SetValue(KwpKeys.KwpEingangsrechnungFeld1 + "_Skript",
            Skript("Beleg.NettoGesamtBetrag > 50", "rebBemerkung.Feld1", "\"Gross \" + rebEinRechnung.ID"));
        _db.Settings.SetValue(KwpKeys.KwpQuelleProjektleitung, KwpKeys.Quelle_Option3);
        // The condition holds because the seeded project has Vertrieb "VK", so the project lead
        // comes from Vertrieb and not from SachBearb "MM".
        _db.Settings.SetValue(KwpKeys.KwpQuelleProjektleitung + "_Skript",
            Skript("!IsNullOrEmpty(Projekt.Vertrieb)", "Beleg.KwpSachbearbeiter", "Projekt.Vertrieb"));
        _db.Seed(new Projekt { ProjNr = "P-100", SachBearb = "MM", Vertrieb = "VK" });
        // The document is saved first, so the check at the end rereads it from the EM database and
        // proves that the script's target field was persisted, not just set in memory.
        var rechnung = new BelegData(KwpTestDb.Rechnung("R-5", projekt: "P-100"));
        _db.Belege.SaveBelegToDB(rechnung);

        Assert.True(_db.NewErService().HandleBeleg(rechnung, null));

        var er = Assert.Single(_db.Rows<rebEinRechnung>());
        Assert.Equal("VK", er.fkUserID);
        // `GetRechnung` reloads the stored document, so "VK" here means the rule's write to
        // `Beleg.KwpSachbearbeiter` reached storage.
        Assert.Equal("VK", _db.Belege.GetRechnung("R-5").GetKwpSachbearb());
        Assert.Equal("Gross " + er.ID, Assert.Single(_db.Rows<rebBemerkung>()).Feld1);
    }

    [Fact]
    public void A_rule_script_as_the_admin_check_reads_it_camelCase_with_a_comment_and_trailing_comma_is_applied_at_the_ER_export()
    {
        // The raw string uses lowercase property names, a line comment and a trailing comma inside
        // the actions array. This is the text the admin check accepts through Newtonsoft.
        const string skript = """
            { "regeln": [ // Projektleitung aus dem Vertrieb
              { "bedingung": "!IsNullOrEmpty(Projekt.Vertrieb)", "aktionen": [ { "feld": "Beleg.KwpSachbearbeiter", "wert": "Projekt.Vertrieb" }, ] } ] }
            """;
        // AdminToolsWindow: "Test" of the script KwpQuelleProjektleitung.
        var probe = new BelegData(new Beleg());
        // If validation rejected the script this call would throw and fail the test. The same text
        // is then stored as the live script, so the check and the export read it alike.
        RuleValidator.ValidateRules(Newtonsoft.Json.JsonConvert.DeserializeObject<UebertragungsRegeln>(skript),
            new object[] { probe, new Bestellung(), new Projekt(), new Regie(), new LieferantInfos() }, new object[] { probe });
        _db.Settings.SetValue(KwpKeys.KwpQuelleProjektleitung, KwpKeys.Quelle_Option3);
        _db.Settings.SetValue(KwpKeys.KwpQuelleProjektleitung + "_Skript", skript);
        _db.Seed(new Projekt { ProjNr = "P-100", SachBearb = "MM", Vertrieb = "VK" });
        var rechnung = KwpTestDb.Rechnung("R-16", projekt: "P-100");
        _db.Belege.SaveBelegToDB(rechnung);

        Assert.True(_db.NewErService().HandleBeleg(rechnung, null));

        // `fkUserID` "VK" shows that the export applied the camelCase script, because without it
        // the lead would not come from Vertrieb.
        Assert.Equal("VK", Assert.Single(_db.Rows<rebEinRechnung>()).fkUserID);
    }

    [Fact]
    public void CheckProjektBestellNr_accepts_a_known_order_or_Regie_number_and_rejects_an_unknown_one()
    {
        // The order, the project and the Regie job each carry their own clerk and department, so
        // the values checked below show which source the check used.
        _db.Seed(new Bestellung { BestellNr = "B25-0001", VorgangsNr = "P-100", SachBearb = "BS", AbteilungsNr = 5 });
        _db.Seed(new Projekt { ProjNr = "P-100", SachBearb = "MM", AbtNr = 3 });
        _db.Seed(new Regie { ProjNr = "R-200", SachBearb = "RW", AbtNr = 7, AnlagenNummer = "A-1" });
        var service = _db.NewErService();

        // The padded order number " B25-0001 " must be found and written back trimmed. The project
        // number comes from the order's `VorgangsNr`, and clerk "BS" and department "5" come from
        // the order rather than the project ("MM", 3), with type "P".
        var bestellt = KwpTestDb.Rechnung("R-6", bestellung: " B25-0001 ");
        Assert.True(service.CheckProjektBestellNr(bestellt));
        Assert.Equal(("B25-0001", "P-100", true, true, "BS", "5", "P"),
            (bestellt.BestellNummer, bestellt.ProjektNummer, bestellt.GetKwpIsBestellung(), bestellt.GetKwpProjektValid(), bestellt.GetKwpSachbearb(), bestellt.GetKwpAbtNr(), bestellt.GetKwpProjektTyp()));

        // A number found among the Regie jobs, here one with plant number "A-1", yields type "W"
        // with the job's clerk "RW" and department "7".
        var wartung = KwpTestDb.Rechnung("R-7", projekt: "R-200");
        Assert.True(service.CheckProjektBestellNr(wartung));
        Assert.Equal(("RW", "7", "W"), (wartung.GetKwpSachbearb(), wartung.GetKwpAbtNr(), wartung.GetKwpProjektTyp()));

        // Neither the project nor the order exists, so the check fails and leaves both flags
        // false. The null from `GetRechnung` shows the check does not save the document.
        var unbekannt = KwpTestDb.Rechnung("R-8", projekt: "X-1", bestellung: "B99-9999");
        Assert.False(service.CheckProjektBestellNr(unbekannt));
        Assert.False(unbekannt.GetKwpIsBestellung());
        Assert.False(unbekannt.GetKwpProjektValid());
        Assert.Null(_db.Belege.GetRechnung("R-8"));
    }

    [Fact]
    public void An_invoice_in_KWP_is_updated_in_place_until_it_is_booked_and_other_documents_are_not_transferred()
    {
        // The existing ER24-0099 row does not push its counter into the new ID, which the test
        // expects to be ER25-0001.
        _db.Seed(new Projekt { ProjNr = "P-100" });
        _db.Seed(new rebEinRechnung { ID = "ER24-0099" });
        var service = _db.NewErService();
        var rechnung = KwpTestDb.Rechnung("R-9", projekt: "P-100");
        Assert.True(service.HandleBeleg(rechnung, null));

        // A second export with net 200 must update the same row in place, so a single row for RENr
        // "R-9" carries 200.
        rechnung.NettoGesamtBetrag = 200m;
        Assert.True(service.HandleBeleg(rechnung, null));
        var er = Assert.Single(_db.Rows<rebEinRechnung>(), e => e.RENr == "R-9");
        Assert.Equal(("ER25-0001", 200m), (er.ID, er.Netto));

        // Setting `FibuUebgDatum` on the row marks it as booked. After that a later export with
        // 300 must leave the stored net at 200.
        er.FibuUebgDatum = DateTime.Today;
        _db.Kwp.Updateable(er).ExecuteCommand();
        rechnung.NettoGesamtBetrag = 300m;
        service.HandleBeleg(rechnung, null);
        Assert.Equal(200m, _db.Rows<rebEinRechnung>().Single(e => e.RENr == "R-9").Netto);

        // A delivery note, an unknown project "X-1" and an empty supplier number are each refused.
        // That leaves 2 rows: the seeded one and "R-9".
        var lieferschein = KwpTestDb.Rechnung("LS-9", projekt: "P-100");
        lieferschein.BelegArt = BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF);
        Assert.False(service.HandleBeleg(lieferschein, null));
        Assert.False(service.HandleBeleg(KwpTestDb.Rechnung("R-10", projekt: "X-1"), null));
        var ohneKreditor = KwpTestDb.Rechnung("R-11", projekt: "P-100");
        ohneKreditor.LieferantenNummer = "";
        Assert.False(service.HandleBeleg(ohneKreditor, null));
        Assert.Equal(2, _db.Rows<rebEinRechnung>().Count);
    }

    [Fact]
    public void An_e_invoice_of_a_wholesaler_under_KWP_e_invoice_review_goes_to_the_review_folder_instead_of_KWP()
    {
        // The review folder is a subfolder of the test directory, and it is only written once the
        // setting points at it.
        var ordner = Path.Combine(_db.Folder, "eRechnungskontrolle");
        _db.Seed(new Projekt { ProjNr = "P-100" });
        // The wholesaler flag `KWP_eRechnungskontrolle` turns on the review path. Its `AdrKuerzel`
        // "GC" matches the supplier of the invoice.
        var gh = new Grosshaendler { AdrKuerzel = "GC", KWP_eRechnungskontrolle = true };
        var service = _db.NewErService();
        var rechnung = KwpTestDb.Rechnung("R-12", projekt: "P-100");
        // The last argument is the file name used in the review folder, and the byte content must
        // arrive unchanged, as checked below.
        rechnung.SetDatei("<Invoice/>"u8.ToArray(), "XRechnung", "r12.xml", "20250314_GC_R-12.xml");

        // With an empty folder setting the review path fails: the export returns false and the
        // review flag stays unset.
        _db.Settings.SetValue(KwpKeys.KwpeRechnungskontrolleDir, "");
        Assert.False(service.HandleBeleg(rechnung, gh));
        Assert.False(rechnung.GetKwpErechnungskontrolleFlag());

        _db.Settings.SetValue(KwpKeys.KwpeRechnungskontrolleDir, ordner);
        // Once the folder is set, the file is written, the review flag is stored with the
        // document, and no ER row is created in KWP.
        Assert.True(service.HandleBeleg(rechnung, gh));

        Assert.Equal("<Invoice/>", File.ReadAllText(Path.Combine(ordner, "20250314_GC_R-12.xml")));
        Assert.True(_db.Belege.GetRechnung("R-12").GetKwpErechnungskontrolleFlag());
        Assert.Empty(_db.Rows<rebEinRechnung>());
    }

    [Fact]
    public void An_e_invoice_whose_review_folder_cannot_be_written_is_placed_again_once_the_folder_can_be_written()
    {
        var ordner = Path.Combine(_db.Folder, "eRechnungskontrolle");
        // A plain file at the folder path stops the directory from being created, so the first
        // attempt cannot write.
        File.WriteAllText(ordner, "");
        _db.Seed(new Projekt { ProjNr = "P-100" });
        var gh = new Grosshaendler { AdrKuerzel = "GC", KWP_eRechnungskontrolle = true };
        var service = _db.NewErService();
        var rechnung = KwpTestDb.Rechnung("R-18", projekt: "P-100");
        rechnung.SetDatei("<Invoice/>"u8.ToArray(), "XRechnung", "r18.xml", "20250314_GC_R-18.xml");
        // The document is stored beforehand, so the reload below shows that a failed write does
        // not persist the review flag.
        _db.Belege.SaveBelegToDB(rechnung);

        _db.Settings.SetValue(KwpKeys.KwpeRechnungskontrolleDir, ordner);
        Assert.False(service.HandleBeleg(rechnung, gh));
        Assert.False(_db.Belege.GetRechnung("R-18").GetKwpErechnungskontrolleFlag());

        // After the blocking file is removed, the same call succeeds and places the file. A failed
        // attempt therefore does not stop a later one.
        File.Delete(ordner);
        Assert.True(service.HandleBeleg(rechnung, gh));
        Assert.Equal("<Invoice/>", File.ReadAllText(Path.Combine(ordner, "20250314_GC_R-18.xml")));
    }

    [Fact]
    public void An_order_number_format_with_the_counter_before_the_year_numbers_the_orders_on()
    {
        // In "Bxxxx-jj" the counter comes before the year. The year in the expected numbers comes
        // from the clock, not from the document date 2025-03-14.
        _db.Settings.SetValue(EmKeys.BestellNrFormat, "Bxxxx-jj");
        var helper = new KwpBestellungHelper(_db.NewKwpDataService(), _db.Settings);
        var erste = new BelegData(KwpTestDb.Rechnung("R-19", projekt: "P-100"));
        var zweite = new BelegData(KwpTestDb.Rechnung("R-20", projekt: "P-100"));

        // Two orders in a row get consecutive counters, 0001 and then 0002, with the same year
        // suffix.
        Assert.True(helper.CreateBestellung(erste, "MM"));
        Assert.True(helper.CreateBestellung(zweite, "MM"));

        Assert.Equal(($"B0001-{DateTime.Now:yy}", $"B0002-{DateTime.Now:yy}"), (erste.BestellNummer, zweite.BestellNummer));
    }

    [Fact]
    public void An_order_with_delivery_starts_its_numbers_anew_each_year_and_books_each_position_as_delivered()
    {
        // In "Bjjjj-xxxx" the year comes first. The seeded number from last year has three leading
        // spaces, and the new number must still start at 0001 for the current year.
        _db.Settings.SetValue(EmKeys.BestellNrFormat, "Bjjjj-xxxx");
        _db.Seed(new Bestellung { BestellNr = $"   B{DateTime.Now.Year - 1}-0815" });
        var beleg = new BelegData(KwpTestDb.Rechnung("R-13", projekt: "R-200"));
        // Project type "R" is set by hand here because no Regie row is seeded for "R-200".
        beleg.SetKwpProjektTyp("R");
        beleg.Positionen = new List<BelegPosition> { KwpTestDb.Position(beleg, 10, "ROHR-15", 5m, 10m), KwpTestDb.Position(beleg, 20, "BOGEN-90", 2m, 4m) };

        // With `mitLieferung` the helper also writes one delivery per position, booked in full.
        Assert.True(new KwpBestellungHelper(_db.NewKwpDataService(), _db.Settings).CreateBestellung(beleg, "MM", mitLieferung: true));

        Assert.Equal($"B{DateTime.Now.Year}-0001", beleg.BestellNummer);
        var bestellung = _db.Rows<Bestellung>().Single(b => b.BestellNr == beleg.BestellNummer);
        // The created order's `BestellFortschritt` and `BestellArt` are checked against the stored
        // values 4 and 2.
        Assert.Equal((4, 2), (bestellung.BestellFortschritt, bestellung.BestellArt));
        Assert.Equal($"   {beleg.BestellNummer}", Assert.Single(_db.Rows<Bestellung>(), b => b.BestellNr.StartsWith(" ")).BestellNr);
        Assert.All(_db.Rows<BestellPos>(), p => Assert.Equal(3, p.Status));
        var lieferungen = _db.Rows<Lieferung>().OrderBy(l => l.LieferKey).ToList();
        // Each delivery key is the position's primary key for the new number plus "0000". The
        // quantities 5 and 2 come from the positions' quantities, not from their net amounts 10
        // and 4.
        Assert.Equal(new[] { (KwpBestellungHelper.FormatPrimaryKey(beleg.BestellNummer, 10) + "0000", 5f), (KwpBestellungHelper.FormatPrimaryKey(beleg.BestellNummer, 20) + "0000", 2f) },
            lieferungen.Select(l => (l.LieferKey, l.LieferMenge.Value)));
        // `LSNr` takes the document's `VorgangsNummer`, which `Rechnung` sets as "V-" plus the
        // number, giving "V-R-13".
        Assert.All(lieferungen, l => Assert.Equal(("V-R-13", "XRE"), (l.LSNr, l.BuchungAuf)));
    }

    /// <summary>
    /// Order B25-0001 has three positions: 60 ROHR-15, 10 BOGEN-90 and 3 MUFFE. MUFFE already has a
    /// delivery of 3 recorded under key "K300000".
    /// </summary>
    private void SeedBestellung()
    {
        _db.Seed(new Bestellung { BestellNr = "B25-0001", VorgangsNr = "P-100" });
        _db.Seed(new BestellPos { BestKey = "K10", BestLfdNr = 10, BestellNr = "B25-0001", ArtNr = "ROHR-15", sArtNr = "ROHR-15", BestMenge = 60 },
                 new BestellPos { BestKey = "K20", BestLfdNr = 20, BestellNr = "B25-0001", ArtNr = "BOGEN-90", sArtNr = "BOGEN-90", BestMenge = 10 },
                 new BestellPos { BestKey = "K30", BestLfdNr = 30, BestellNr = "B25-0001", ArtNr = "MUFFE", sArtNr = "MUFFE", BestMenge = 3 });
        _db.Seed(new Lieferung { LieferKey = "K300000", BestKey = "K30", BestellNr = "B25-0001", LSNr = "LS-0", LieferMenge = 3 });
    }

    /// <summary>
    /// The delivery note is always numbered "LS-1", and its positions are numbered 10, 20, 30 in
    /// the given order. The net equals the quantity, so each unit price is 1.
    /// </summary>
    private static Beleg Lieferschein(string bestellung, params (string Artikel, decimal Menge)[] positionen)
    {
        var ls = KwpTestDb.Rechnung("LS-1", projekt: "P-100", bestellung: bestellung);
        ls.BelegArt = BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF);
        ls.Positionen = positionen.Select((p, i) => KwpTestDb.Position(ls, (i + 1) * 10, p.Artikel, p.Menge, p.Menge)).ToList();
        return ls;
    }

    [Fact]
    public void The_order_matching_marks_over_and_unordered_deliveries_as_faulty_and_keeps_a_manual_ok()
    {
        SeedBestellung();
        var service = new KwpBestellungAbgleichService(_db.NewKwpDataService());

        // ROHR-15 at 61 against 60 ordered is an over-delivery, BOGEN-90 at 10 matches, and
        // STOPFEN is not on the order. MUFFE appears last as an order-only entry, and the header
        // is faulty.
        var ls = Lieferschein("B25-0001", ("ROHR-15", 61m), ("BOGEN-90", 10m), ("STOPFEN", 1m));
        var result = service.Abgleichen(ls);
        Assert.Equal(BestellungAbgleichStatus.Fehlerhaft, result.HeaderStatus);
        Assert.Equal(new[] { PositionAbgleichStatus.Ueberlieferung, PositionAbgleichStatus.Uebereinstimmung, PositionAbgleichStatus.NurLieferschein, PositionAbgleichStatus.NurBestellung },
            result.Eintraege.Select(e => e.Status));

        ls = Lieferschein("B25-0001", ("ROHR-15", 61m), ("BOGEN-90", 10m));
        // Marking the over-delivered position `ManuellOk` is enough for the header to turn OK, so
        // a manual decision overrides the quantity difference.
        ls.Positionen[0].AbgleichStatus = PositionAbgleichStatus.ManuellOk;
        Assert.Equal(BestellungAbgleichStatus.OK, service.Abgleichen(ls).HeaderStatus);

        // An unknown order number gives a faulty header with a message naming the number. An empty
        // order number gives "not matched" on the header and on its single entry.
        result = service.Abgleichen(Lieferschein("B99-0001", ("ROHR-15", 1m)));
        Assert.Equal((BestellungAbgleichStatus.Fehlerhaft, "Bestellung 'B99-0001' wurde in KWP nicht gefunden."), (result.HeaderStatus, result.Hinweis));
        result = service.Abgleichen(Lieferschein("", ("ROHR-15", 1m)));
        Assert.Equal((BestellungAbgleichStatus.NichtAbgeglichen, PositionAbgleichStatus.NichtAbgeglichen), (result.HeaderStatus, Assert.Single(result.Eintraege).Status));
    }

    [Fact]
    public void A_delivery_booking_skips_over_deliveries_and_positions_linked_to_an_invoice_and_books_nothing_without_bookable_positions()
    {
        SeedBestellung();
        var kwp = _db.NewKwpDataService();
        var service = new KwpLieferungBuchungService(kwp);
        // ROHR-15 at 61 is above the 60 ordered, while BOGEN-90 at 4 stays below the 10 ordered.
        var ls = Lieferschein("B25-0001", ("ROHR-15", 61m), ("BOGEN-90", 4m));
        var abgleich = new KwpBestellungAbgleichService(kwp).Abgleichen(ls);

        // With BOGEN-90 linked to an invoice and ROHR-15 over-delivered, both are skipped, one per
        // reason. Nothing is left to book, so the booking fails with the message "Keine buchbaren
        // Positionen.".
        abgleich.Eintraege[1].IstErVerknuepft = true;
        var result = service.BucheLieferschein(ls, abgleich, "MM");
        Assert.Equal((false, "Keine buchbaren Positionen.", 1, 1), (result.Success, result.Hinweis, result.UebersprungenMengenDifferenz, result.UebersprungenErGesperrt));

        // Without the invoice link, the partial delivery of BOGEN-90 is booked and only the
        // over-delivery is skipped.
        abgleich.Eintraege[1].IstErVerknuepft = false;
        result = service.BucheLieferschein(ls, abgleich, "MM");
        Assert.Equal((true, 1, 1), (result.Success, result.Gebucht, result.UebersprungenMengenDifferenz));
        var lieferung = Assert.Single(_db.Rows<Lieferung>(), l => l.LSNr == "LS-1");
        // The delivery key is `BestKey` "K20" plus "0000", with quantity 4.
        Assert.Equal(("K20", "K200000", 4f), (lieferung.BestKey, lieferung.LieferKey, lieferung.LieferMenge.Value));
        // After this partial booking the position status stays unset or 0, and the order's
        // progress field stays null.
        Assert.Equal(0, _db.Rows<BestellPos>().Single(p => p.BestKey == "K20").Status ?? 0);
        Assert.Null(_db.Rows<Bestellung>().Single().BestellFortschritt);
    }

    [Fact]
    public async Task A_Wartung_document_is_booked_onto_the_maintenance_pool_project_and_one_without_project_type_is_refused()
    {
        // `Book` runs under a logged-in user, so each test logs in "MM" first.
        _db.Login("MM");
        _db.Seed(new Regie { ProjNr = "R-200", AnlagenNummer = "A-1" });
        // Two pool projects are seeded, told apart by category "XRE" or "XWA". Both have
        // `AuftragStatus` 8.
        _db.Seed(new Projekt { ProjNr = "POOL-R", Kategorie = "XRE", AuftragStatus = 8 }, new Projekt { ProjNr = "POOL-W", Kategorie = "XWA", AuftragStatus = 8 });
        var service = new KwpDataToBstLager(_db.Belege, _db.Users, _db.NewKwpDataService(), _db.Notifications, _db.Settings);
        var beleg = KwpTestDb.Rechnung("R-14", projekt: "R-200");
        beleg.Positionen = new List<BelegPosition> { KwpTestDb.Position(beleg, 10, "ROHR-15", 5m, 10m) };

        // A document without a project type is refused, and no site-store header is written.
        Assert.False(await service.Book(beleg, silent: true));
        Assert.Empty(_db.Rows<BstLagerBeleg>());

        beleg.SetKwpProjektTyp("W");
        Assert.True(await service.Book(beleg, silent: true));
        var kopf = Assert.Single(_db.Rows<BstLagerBeleg>());
        // `ProjektBeleg` is the pool project padded to 15 characters followed by the job number:
        // "POOL-W" plus 9 spaces, then "R-200".
        Assert.Equal(("POOL-W         R-200", "POOL-W", "R-200"), (kopf.ProjektBeleg, kopf.ProjNr, kopf.BelegNr));
        Assert.Equal("POOL-W", Assert.Single(_db.Rows<BstLagerBuchung>()).ProjNr);
    }

    [Fact]
    public async Task A_Regie_document_whose_job_has_an_empty_plant_number_is_booked_onto_the_Regie_pool_project()
    {
        _db.Login("MM");
        // Type "R" with an empty plant number on the Regie job sends the booking to the pool
        // project of category "XRE".
        _db.Seed(new Regie { ProjNr = "R-300", AnlagenNummer = "" });
        _db.Seed(new Projekt { ProjNr = "POOL-R", Kategorie = "XRE", AuftragStatus = 8 }, new Projekt { ProjNr = "POOL-W", Kategorie = "XWA", AuftragStatus = 8 });
        var beleg = KwpTestDb.Rechnung("R-21", projekt: "R-300");
        beleg.SetKwpProjektTyp("R");
        beleg.Positionen = new List<BelegPosition> { KwpTestDb.Position(beleg, 10, "ROHR-15", 5m, 10m) };

        Assert.True(await new KwpDataToBstLager(_db.Belege, _db.Users, _db.NewKwpDataService(), _db.Notifications, _db.Settings).Book(beleg, silent: true));

        Assert.Equal("POOL-R", Assert.Single(_db.Rows<BstLagerBeleg>()).ProjNr);
    }

    [Fact]
    public async Task A_surcharge_is_booked_into_the_site_store_on_its_own_position_only()
    {
        _db.Login("MM");
        _db.Seed(new Projekt { ProjNr = "P-100" });
        var beleg = KwpTestDb.Rechnung("R-17", projekt: "P-100");
        beleg.SetKwpProjektTyp("P");
        // The surcharge shares position number 10 with ROHR-15 and has no article number of its
        // own.
        beleg.Positionen = new List<BelegPosition>
        {
            KwpTestDb.Position(beleg, 10, "ROHR-15", 40m, 120m),
            KwpTestDb.Position(beleg, 20, "BOGEN-90", 20m, 40m),
            KwpTestDb.Position(beleg, 10, "", 0m, 8m, PositionsArt.Zuschlag),
        };

        Assert.True(await new KwpDataToBstLager(_db.Belege, _db.Users, _db.NewKwpDataService(), _db.Notifications, _db.Settings).Book(beleg, silent: true));

        // Only the two article rows are booked. ROHR-15 carries the surcharge per piece, 8 / 40 =
        // 0.2, while BOGEN-90 carries 0, so the surcharge does not spread over other positions.
        Assert.Equal(new[] { ("BOGEN-90", 0m), ("ROHR-15", 0.2m) }, _db.Rows<BstLagerBuchung>().Select(b => (b.ArtNr, b.NettoRohst.Value)).Order());
    }

    [Fact]
    public void A_rule_script_is_checked_against_its_sources_and_targets_and_a_faulty_rule_is_reported_or_skipped()
    {
        // AdminToolsWindow: "Test" of the script KwpEingangsrechnungFeld1.
        object[] quellen = { new BelegData(new Beleg { NettoGesamtBetrag = 75000m }), new rebEinRechnung() };
        // One remark object is used as the target for every check and for the final apply.
        var bemerkung = new rebBemerkung();
        UebertragungsRegeln Regeln(string bedingung, string feld, string wert) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<UebertragungsRegeln>(Skript(bedingung, feld, wert));

        // A condition on an existing property with a valid target field passes without throwing.
        RuleValidator.ValidateRules(Regeln("Beleg.NettoGesamtBetrag > 1000", "rebBemerkung.Feld2", "\"gross\""), quellen, new object[] { bemerkung });
        // An unknown target field is reported with the field's name in the exception message.
        var fehler = Assert.Throws<InvalidOperationException>(() =>
            RuleValidator.ValidateRules(Regeln("true", "rebBemerkung.Feld9", "\"x\""), quellen, new object[] { bemerkung }));
        Assert.Contains("Field 'Feld9' does not exist", fehler.Message);
        // An unknown property in the condition is reported with the whole condition text.
        fehler = Assert.Throws<InvalidOperationException>(() =>
            RuleValidator.ValidateRules(Regeln("Beleg.Unbekannt > 1", "rebBemerkung.Feld2", "\"x\""), quellen, new object[] { bemerkung }));
        Assert.Contains("Condition: Beleg.Unbekannt > 1", fehler.Message);

        var regeln = Regeln("Beleg.Unbekannt > 1", "rebBemerkung.Feld1", "\"nie\"");
        regeln.Regeln.Add(new Regel { Bedingung = "Beleg.NettoGesamtBetrag > 1000", Aktionen = { new Aktion { Feld = "rebBemerkung.Feld2", Wert = "FormatDate(Beleg.BelegDatum, \"yyyy\")" } } });
        ((BelegData)quellen[0]).BelegDatum = new DateTime(2025, 7, 5);
        // The engine skips the faulty first rule, leaving `Feld1` null, and still applies the
        // second. `FormatDate` with "yyyy" turns 2025-07-05 into "2025", and the call returns
        // true.
        Assert.True(new RuleEngine().ApplyRules(regeln, quellen, new object[] { bemerkung }));
        Assert.Equal((null, "2025"), (bemerkung.Feld1, bemerkung.Feld2));
    }
}
