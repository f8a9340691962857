/*
 * Tests that drop UGL and other files into a temporary inbox, run ImportFileService.ImportFiles
 * the way the transfer loop does, and then check the stored Beleg, the UGL copy written under the
 * data folder and where each inbox file ends up. Each test first registers the wholesaler with
 * GrosshaendlerAbc, then drops files, then imports. The round-trip tests parse both the dropped
 * text and the written copy with UglProcessService and compare them through Inhalt.
 */
using System.Text;
using static EinkaufsMonitor.Tests.Import.UglSatz;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Data.Types.UGL;
using EinkaufsMonitorBL.UGL.Processor;
using Newtonsoft.Json.Linq;

namespace EinkaufsMonitor.Tests.Import;

/// <summary>
/// The Datei-Import of UGL files and the UGL export it writes, run through ImportFileService as the transfer loop calls it.
/// </summary>
public class ImportJobTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test gets its own world,
    /// and Dispose releases it.
    /// </summary>
    private readonly ImportWorld _w = new();

    public void Dispose() => _w.Dispose();


    /// <summary>A UGL 4.0 delivery note (LF) of customer 4711 with one article, its copper surcharge and a text.</summary>
    private static string UglLieferschein(string vorgang = "V-1001") => string.Join("\r\n",
        Satz((1, "KOP"), (4, "0000004711"), (14, "70001"), (24, "LF"), (26, "P24-0815"), (41, "Baustelle Nord"),
            (91, vorgang), (106, "20250310"), (114, "EUR"), (117, "04.00"), (122, "Meier"), (162, "20250305")),
        Satz((1, "ADR"), (4, "Elektro Muster GmbH"), (94, "Hauptstr. 1"), (124, "D"), (127, "12345"), (133, "Musterstadt")),
        Satz((1, "POA"), (4, "0000000001"), (14, "0000000010"), (24, "NYM-315"), (39, "00000002000"),
            (50, "Mantelleitung NYM-J 3x1,5"), (130, "00000004500"), (141, "0"), (142, "00000008000"), (153, "01000"),
            (184, "MTR")),
        Satz((1, "POZ"), (4, "0000000001"), (14, "0000000010"), (24, "CU"), (26, "Kupferzuschlag"),
            (106, "00000085000"), (117, "00000000500")),
        Satz((1, "POT"), (4, "0000000001"), (14, "0000000010"), (24, "Lieferung an Baustelle")),
        Satz((1, "END"), (4, "Vielen Dank"))) + "\r\n";

    /// <summary>
    /// KundenNrHW 4711 and LieferantenNrGH 70001 are the values in the test KOP records at columns
    /// 4 and 14; the fremd.ugl test changes both and that file lands in Unbekannt.
    /// </summary>
    private void GrosshaendlerAbc() => _w.Ghs.SaveGh(new Grosshaendler
    {
        Aktiv = true, AdrKuerzel = "ABC", KatalogName = "ABCKAT", Info = "ABC Elektrogroßhandel",
        KundenNrHW = "4711", LieferantenNrGH = "70001", UsStId = "DE123456789"
    });

    [Fact]
    public void A_UGL_delivery_note_in_the_inbox_becomes_a_Beleg_with_positions_supplier_and_total()
    {
        GrosshaendlerAbc();
        // The project number matches the KOP value at column 26.
        _w.Kwp.Insertable(new Projekt { ProjNr = "P24-0815" }).ExecuteCommand();
        var inboxFile = _w.Drop("lf_1001.ugl", UglLieferschein());

        _w.NewImportFileService().ImportFiles();

        var beleg = _w.Stored(b => b.VorgangsNummer == "V-1001");
        Assert.Equal(("LF", "ABC", "ABCKAT", "P24-0815"), (beleg.BelegArt, beleg.LieferantAdressKuerzel, beleg.LieferantKatalogName, beleg.ProjektNummer));
        // The date comes from KOP column 162 (20250305), not from column 106 (20250310).
        Assert.Equal(new DateTime(2025, 3, 5), beleg.BelegDatum);
        // The total is the article's 80.00 plus the surcharge's 5.00.
        Assert.Equal(85.00m, beleg.NettoGesamtBetrag);
        Assert.Equal("Elektro Muster GmbH", beleg.KundenName1);
        var artikel = Assert.Single(beleg.Positionen, p => p.PositionsArt == PositionsArt.Normal);
        // The fixed-width fields carry implied decimals: "00000002000" is 2.000, "00000008000" is
        // 80.00 and "01000" is 10.00.
        Assert.Equal(("NYM-315", 2.000m, 80.00m, 10.00m), (artikel.ArtikelNummerLieferant, artikel.Menge, artikel.NettoBetragGesamt, artikel.Rabatt1));
        Assert.Equal(5.00m, Assert.Single(beleg.Positionen, p => p.PositionsArt == PositionsArt.Zuschlag).NettoBetragGesamt);
        Assert.Equal("Lieferung an Baustelle", Assert.Single(beleg.Positionen, p => p.PositionsArt == PositionsArt.Text).Infotext1);
        Assert.Equal("UGL", Assert.Single(beleg.Dateien).DateiTyp);
        Assert.False(File.Exists(inboxFile));
        // The import log is passed as the failure message, so a missing copy shows why.
        Assert.True(File.Exists(Path.Combine(_w.DatenDir, "UGL", beleg.DateiNameNeu)), _w.LogText());
    }

    [Fact]
    public void A_delivery_note_with_invoice_data_over_two_KOP_blocks_becomes_one_Beleg_with_all_positions_and_the_invoice_net()
    {
        GrosshaendlerAbc();
        // The RGD record comes first and covers both KOP blocks: gross 327.25 at column 27, VAT
        // 52.25, rate 19.00 and net 275.00. The three POA values add to that net: 83.60 + 100.00 +
        // 91.40 = 275.00.
        var ugl = string.Join("\r\n",
            Satz((1, "RGD"), (4, "RE-4711"), (14, "LS"), (16, "20250306"), (24, "EUR"), (27, "00000032725"), (38, "00000005225"),
                (49, "01900"), (54, "00000027500")),
            Satz((1, "KOP"), (4, "0000004711"), (14, "70001"), (24, "LS"), (91, "V-1"), (106, "20250306"), (114, "EUR"), (117, "04.00")),
            Satz((1, "POA"), (4, "0000000001"), (14, "0000000010"), (24, "NYM-315"), (39, "00000001000"), (142, "00000008360")),
            Satz((1, "KOP"), (4, "0000004711"), (14, "70001"), (24, "LS"), (91, "V-2"), (106, "20250306"), (114, "EUR"), (117, "04.00")),
            Satz((1, "POA"), (4, "0000000001"), (14, "0000000010"), (24, "SD-16"), (39, "00000004000"), (142, "00000010000")),
            Satz((1, "POA"), (4, "0000000002"), (14, "0000000020"), (24, "LS-10"), (39, "00000002000"), (142, "00000009140")),
            Satz((1, "END"))) + "\r\n";
        _w.Drop("ls_rechnung.ugl", ugl);

        _w.NewImportFileService().ImportFiles();

        var beleg = _w.Stored(b => true);
        // Both Vorgang numbers are kept, joined by ';' in the order of the KOP blocks.
        Assert.Equal(("LS", "RE-4711", "V-1;V-2"), (beleg.BelegArt, beleg.BelegNummer, beleg.VorgangsNummer));
        Assert.Equal((275.00m, 52.25m, 327.25m), (beleg.NettoGesamtBetrag, beleg.MwStGesamtBetrag, beleg.BruttoGesamtBetrag));
        Assert.Equal(new[] { "NYM-315", "SD-16", "LS-10" }, beleg.Positionen.Select(p => p.ArtikelNummerLieferant));
    }

    [Fact]
    public void The_import_reads_its_folders_from_DatenVerzeichnis_when_it_runs_not_when_it_was_built()
    {
        GrosshaendlerAbc();
        // The service is built before the setting changes, so the import can only find the new
        // folder if it reads the path when ImportFiles runs.
        var import = _w.NewImportFileService();
        var neu = Path.Combine(_w.DatenDir, "..", "DatenNeu");
        _w.Settings.SetValue(EmKeys.DatenVerzeichnis, neu);
        // Belegeingang under the new data folder is where the import looks for this file.
        var inboxFile = Path.Combine(Directory.CreateDirectory(Path.Combine(neu, "Belegeingang")).FullName, "lf_1001.ugl");
        File.WriteAllText(inboxFile, UglLieferschein());

        import.ImportFiles();

        Assert.Equal("LF", _w.Stored(b => b.VorgangsNummer == "V-1001").BelegArt);
        Assert.False(File.Exists(inboxFile));
        Assert.True(Directory.Exists(Path.Combine(neu, "Archiv")));
    }

    [Fact]
    public void The_same_file_again_even_renamed_is_dropped_without_a_second_Beleg()
    {
        GrosshaendlerAbc();
        _w.Drop("lf_1001.ugl", UglLieferschein());
        // The first run stores the Beleg. The second run gets the same content under the old name
        // and under a new name.
        _w.NewImportFileService().ImportFiles();
        _w.Drop("lf_1001.ugl", UglLieferschein());
        _w.Drop("kopie.ugl", UglLieferschein());

        _w.NewImportFileService().ImportFiles();

        Assert.Single(_w.Belege.GetAllBelege());
        // The search includes subfolders, so neither copy was moved to Unbekannt either.
        Assert.Empty(Directory.GetFiles(_w.Inbox, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void Files_the_import_cannot_use_go_to_the_Unbekannt_folder()
    {
        GrosshaendlerAbc();
        // An RG invoice header placed in front of a complete LF delivery note; the test expects
        // this whole file in Unbekannt.
        var rechnung = Satz((1, "RGD"), (4, "RE-77"), (14, "RG"), (16, "20250305"), (24, "EUR"), (27, "00000011900")) + "\r\n"
                       + UglLieferschein("V-2002");
        _w.Drop("rechnung.ugl", rechnung);
        _w.Drop("notiz.txt", "Bitte Rückruf, keine UGL-Daten.");
        _w.Drop("kaputt.xml", "<rsm:CrossIndustryInvoice><rsm:ExchangedDocument>");
        // The trailing spaces pad 70001 to the ten-character field, so only the supplier field at
        // column 14 is replaced.
        _w.Drop("fremd.ugl", UglLieferschein("V-3003").Replace("0000004711", "0000009999").Replace("70001     ", "99999     "));

        _w.NewImportFileService().ImportFiles();

        Assert.Empty(_w.Belege.GetAllBelege());
        Assert.Empty(Directory.GetFiles(_w.Inbox));
        // Order() sorts the names, so the comparison does not depend on the order of the directory
        // listing.
        Assert.Equal(new[] { "fremd.ugl", "kaputt.xml", "notiz.txt", "rechnung.ugl" },
            Directory.GetFiles(Path.Combine(_w.Inbox, "Unbekannt")).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void The_UGL_file_written_by_the_import_reads_back_to_the_same_data()
    {
        GrosshaendlerAbc();
        var original = UglLieferschein();
        _w.Drop("lf_1001.ugl", original);

        _w.NewImportFileService().ImportFiles();

        var beleg = _w.Stored(b => b.VorgangsNummer == "V-1001");
        // The name joins project, Beleg type, supplier abbreviation, the KOP text at column 41,
        // the Vorgang number and the Beleg date.
        Assert.Equal("P24-0815_LF_ABC_Baustelle Nord_V-1001_20250305.ugl", beleg.DateiNameNeu);
        var geschrieben = File.ReadAllLines(Path.Combine(_w.DatenDir, "UGL", beleg.DateiNameNeu), Encoding.UTF8);
        // Every written record is padded to the fixed width of 200 characters.
        Assert.All(geschrieben, zeile => Assert.Equal(200, zeile.Length));
        var service = new UglProcessService();
        // RemoveEmptyEntries drops the empty element left after the final CRLF.
        var vorher = service.GetUglDataFromFile("vorher.ugl", original.Split("\r\n", StringSplitOptions.RemoveEmptyEntries));
        var nachher = service.GetUglDataFromFile("nachher.ugl", geschrieben);
        Assert.Equal(Inhalt(vorher), Inhalt(nachher));
        Assert.Equal("Kupferzuschlag", nachher.Kopfdaten[0].Positionzuschlagsdaten[0].Zuschlagsbezeichnung);
    }

    [Fact]
    public void A_copper_deduction_and_a_position_text_of_two_lines_stand_unchanged_in_the_UGL_copy()
    {
        GrosshaendlerAbc();
        var zweiteTextzeile = Satz((1, "POT"), (4, "0000000001"), (14, "0000000010"), (24, "2. OG, Treppenhaus"));
        // "-0000000350" keeps the eleven-character width and turns the 5.00 surcharge into a 3.50
        // deduction. A second POT line is inserted just before END.
        var original = UglLieferschein().Replace("00000000500", "-0000000350")
            .Replace("\r\nEND", "\r\n" + zweiteTextzeile + "\r\nEND");
        _w.Drop("lf_1001.ugl", original);

        _w.NewImportFileService().ImportFiles();

        var beleg = _w.Stored(b => b.VorgangsNummer == "V-1001");
        var geschrieben = File.ReadAllLines(Path.Combine(_w.DatenDir, "UGL", beleg.DateiNameNeu), Encoding.UTF8);
        var service = new UglProcessService();
        var vorher = service.GetUglDataFromFile("vorher.ugl", original.Split("\r\n", StringSplitOptions.RemoveEmptyEntries));
        var nachher = service.GetUglDataFromFile("nachher.ugl", geschrieben);
        Assert.Equal(Inhalt(vorher), Inhalt(nachher));
        Assert.Equal((-3.50m, "2. OG, Treppenhaus"),
            (nachher.Kopfdaten[0].Positionzuschlagsdaten[0].NettoPositionswert, nachher.Kopfdaten[0].Positiontextdaten[1].Infotext1));
    }

    /// <summary>What a UGL file says, without the record ids and creation times.</summary>
    private static string Inhalt(UglDaten daten)
    {
        // Only the content fields go into the JSON, so other UglDaten members do not take part in
        // the comparison.
        var json = JObject.FromObject(new { daten.Anfrageart, daten.VorgangsNummer, daten.ProjektNummer, daten.UglVersion, daten.Kopfdaten, daten.Endedaten });
        // Properties whose names end in Id, or are named ID or Created, are collected with ToList
        // first, because removing them while Descendants is still being enumerated would change
        // the tree under the enumerator.
        foreach (var id in json.Descendants().OfType<JProperty>().Where(p => p.Name.EndsWith("Id") || p.Name is "ID" or "Created").ToList())
        {
            id.Remove();
        }
        return json.ToString();
    }
}
