/*
 * Tests the KWP jobs that depend on the chosen tenant. They cover choosing tenant 02 from a
 * mandanten.json on a KWP drive, booking into a tenant's own header table, ending the app when the
 * file is missing, merging suppliers with a tenant filter, and archiving PDFs into a separate blob
 * database. Each instance names its tenant, project and blob databases with fresh GUIDs.
 * ChooseTenant02 writes the tenant file and runs the tenant dialog through the callbacks
 * registered by KwpDrive. Dispose clears the static tenant and drive letter before deleting the
 * database files.
 */
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitorBL.Services;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitor.Tests.Kwp;

/// <summary>
/// The chosen tenant, the supplier cache and the archive connection are process-wide
/// (MandantenInfoService, LieferantenService, KwpArchivDb), so these jobs are tested alone.
/// </summary>
[CollectionDefinition(nameof(KwpProcessWideTests), DisableParallelization = true)]
public class KwpProcessWideCollection
{
}

/// <summary>
/// Joining the collection above makes xUnit run this class apart from all other test classes.
/// </summary>
[Collection(nameof(KwpProcessWideTests))]
public class KwpProcessWideTests : IDisposable
{
    private readonly KwpTestDb _db = new();
    private readonly string _tenantDb = "kwp02_" + Guid.NewGuid().ToString("N");
    private readonly string _projektDb = "kwp02p_" + Guid.NewGuid().ToString("N");
    private readonly string _blobDb = "kwpblob_" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// One entry per dialog call, holding the names shown and the last index passed in.
    /// </summary>
    private readonly List<(string[] Namen, int Letzter)> _dialoge = new();
    /// <summary>
    /// Set by the exit callback when the app is told to end.
    /// </summary>
    private bool _beendet;

    public void Dispose()
    {
        // The tenant and the drive letter are static, so they are reset here and no later test
        // sees this tenant.
        MandantenInfoService.CurrentMandant = null;
        MandantenInfoService.SetKwpDriveLetter(null);
        _db.Dispose();
        foreach (var name in new[] { _tenantDb, _projektDb, _blobDb })
            File.Delete(KwpTestDb.SqlSugarScopeFile(name));
    }


    /// <summary>The KWP drive with EinkaufsMonitor\Mandanten\mandanten.json (null: no file), as the app sets it up.</summary>
    private string KwpDrive(string mandantenJson)
    {
        // The drive is a folder inside the test folder, and the Mandanten folder is created even
        // when no file is written.
        var drive = Path.Combine(_db.Folder, "K");
        Directory.CreateDirectory(Path.Combine(drive, "EinkaufsMonitor", "Mandanten"));
        if (mandantenJson != null)
            File.WriteAllText(Path.Combine(drive, "EinkaufsMonitor", "Mandanten", "mandanten.json"), mandantenJson);
        // The dialog callback records its arguments and always answers 1, which selects the second
        // tenant.
        _db.Mandanten.SetApplicationContext(drive, () => _beendet = true, (namen, letzter) =>
        {
            _dialoge.Add((namen, letzter));
            return Task.FromResult(1);
        });
        return drive;
    }

    private async Task ChooseTenant02()
    {
        // Tenant 01 points at the test's own KWP database. Tenant 02 has its own server settings,
        // a separate project database, its own site-store header table and the supplier filter 02.
        KwpDrive($$"""
            { "Mandanten": [
              { "MandantenId": "01", "MandantenName": "Haupt", "EmDbName": "EM_01", "KwpDbName": "{{_db.KwpDbName}}" },
              { "MandantenId": "02", "MandantenName": "Zweig", "EmDbName": "EM_02", "KwpDbName": "{{_tenantDb}}", "KwpSqlServer": "localhost",
                "KwpDbUser": "kwp02", "KwpDbPassword": "geheim02",
                "KwpDetailInfos": { "KwpProjekt": { "KwpDbName": "{{_projektDb}}" }, "KwpBaustellenlager": { "KwpTabellenName": "BstLagerBeleg02" } },
                "LieferantenInfo": { "FilterADR_KST": "02" } } ] }
            """);
        // The tenant file must be found before the dialog is shown.
        Assert.True(await _db.Mandanten.MandantenDirectoryExists());
        await _db.Mandanten.ShowMandantenDialog();
    }

    [Fact]
    public async Task Mandantenauswahl_gives_the_database_name_folder_and_KWP_connection_of_the_chosen_tenant()
    {
        using var tenant = KwpTestDb.CreateKwpDatabase(_tenantDb);
        using var projekte = KwpTestDb.CreateKwpDatabase(_projektDb);
        tenant.Insertable(new Bestellung { BestellNr = "B02-0001" }).ExecuteCommand();
        projekte.Insertable(new Projekt { ProjNr = "P-02" }).ExecuteCommand();
        // B01-0001 exists only in tenant 01's database, so the check against tenant 02 keeps only
        // B02-0001.
        _db.Seed(new Bestellung { BestellNr = "B01-0001" });

        await ChooseTenant02();

        Assert.Equal(new[] { "01: Haupt", "02: Zweig" }, _dialoge.Single().Namen);
        // 0 is the last index handed to the dialog before any choice is made.
        Assert.Equal(0, _dialoge.Single().Letzter);
        Assert.Equal("EM_02", _db.Mandanten.GetEmDatabaseName());
        Assert.True(Directory.Exists(_db.Mandanten.GetMainDirectory()));
        Assert.Equal("02", Path.GetFileName(_db.Mandanten.GetMainDirectory()));
        // The chosen index 1 is kept in the local settings.
        Assert.Equal("1", _db.LocalSettings.GetValue("LetzerMandantIndex"));
        var service = _db.NewErService();
        Assert.Equal(new[] { "B02-0001" }, service.CheckValidKwpBestellungen(new List<string> { "B01-0001", "B02-0001" }));
        // Projects come from tenant 02's separate project database, so only P-02 is found.
        Assert.Equal(new[] { "P-02" }, service.CheckValidKwpProjekte(new List<string> { "P-02", "P-01" }));
        Assert.False(_beendet);
    }

    [Fact]
    public async Task Materialbuchung_for_a_tenant_with_its_own_table_name_books_the_header_there_and_the_bookings_into_the_booking_table()
    {
        using var tenant = KwpTestDb.CreateKwpDatabase(_tenantDb);
        using var projekte = KwpTestDb.CreateKwpDatabase(_projektDb);
        projekte.Insertable(new Projekt { ProjNr = "P-02" }).ExecuteCommand();
        using (var sqlite = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + KwpTestDb.SqlSugarScopeFile(_tenantDb)))
        {
            sqlite.Open();
            using var create = sqlite.CreateCommand();
            // In SQLite this copies BstLagerBeleg's columns into BstLagerBeleg02 without rows,
            // since WHERE 0 matches nothing.
            create.CommandText = "CREATE TABLE BstLagerBeleg02 AS SELECT * FROM BstLagerBeleg WHERE 0";
            create.ExecuteNonQuery();
        }
        await ChooseTenant02();
        _db.Login("MM");
        var beleg = KwpTestDb.Rechnung("R-16", projekt: "P-02");
        beleg.SetKwpProjektTyp("P");
        beleg.Positionen = new List<BelegPosition> { KwpTestDb.Position(beleg, 10, "ROHR-15", 5m, 10m) };

        Assert.True(await new KwpDataToBstLager(_db.Belege, _db.Users, _db.NewKwpDataService(), _db.Notifications, _db.Settings).Book(beleg, silent: true));

        // The header goes to the tenant's own table, while the booking row goes to the usual
        // BstLagerBuchung table.
        var kopf = Assert.Single(tenant.Queryable<BstLagerBeleg>().AS("BstLagerBeleg02").ToList());
        var buchung = Assert.Single(tenant.Queryable<BstLagerBuchung>().ToList());
        Assert.Equal((kopf.ProjektBeleg, "ROHR-15"), (buchung.ProjektBeleg, buchung.ArtNr));
    }

    [Fact]
    public async Task A_tenant_folder_without_mandanten_json_ends_the_app()
    {
        KwpDrive(null);
        // Without mandanten.json the check returns false, calls the exit callback and shows
        // exactly one error.
        Assert.False(await _db.Mandanten.MandantenDirectoryExists());
        Assert.True(_beendet);
        Assert.Equal(NotificationLevel.Error, Assert.Single(_db.Notifications.Messages).Level);
    }

    [Fact]
    public async Task Lieferanten_of_EM_and_KWP_are_merged_with_their_KWP_conditions_and_filtered_by_the_tenant()
    {
        using var tenant = KwpTestDb.CreateKwpDatabase(_tenantDb);
        // Created only so that tenant 02's project database exists, and disposed right away.
        KwpTestDb.CreateKwpDatabase(_projektDb).Dispose();
        tenant.Insertable(new adrKonditionen { KonditionsNr = 5, Skonto = 3, SkontoTage = 10, NettoTage = 30 }).ExecuteCommand();
        tenant.Insertable(new adrOrte { OrtID = 1, PLZ = "80331", Ort = "München" }).ExecuteCommand();
        foreach (var adresse in new[]
                 {
                     new adrAdressen { AdrNrGes = "GC", AdressArt = 1, DebitKreditNr = 70010, Name = "GC Gruppe", ZahlungsKondition = 5, Ort = 1, UmsatzSteuerID = "de 123 456" },
                     new adrAdressen { AdrNrGes = "ZG", AdressArt = 1, DebitKreditNr = 70020, Name = "Zweig-Händler", KST = "02" },
                     new adrAdressen { AdrNrGes = "XY", AdressArt = 1, DebitKreditNr = 70030, KST = "03" },
                     new adrAdressen { AdrNrGes = "OK", AdressArt = 1, DebitKreditNr = 0 },
                     new adrAdressen { AdrNrGes = "KD", AdressArt = 2, DebitKreditNr = 10001 },
                 })
            tenant.Insertable(adresse).ExecuteCommand();
        tenant.Insertable(new KATALOG { KatAdr1 = "ZG", KatZ1 = "ZG1" }).ExecuteCommand();
        _db.Ghs.SaveGh(new Grosshaendler { AdrKuerzel = "GC", KatalogName = "GC", Info = "" });
        await ChooseTenant02();

        var lieferanten = new LieferantenService(_db.NewKwpDataService(), _db.Ghs, _db.Mandanten).GetLieferantenInfos();

        // Only GC and ZG are expected. XY carries another KST than the tenant's filter, OK has
        // creditor number 0, and KD is address type 2.
        Assert.Equal(new[] { "GC", "ZG" }, lieferanten.Select(l => l.AdrKuerzel));
        var gc = lieferanten[0];
        // GC's Skonto and payment days come from condition 5, and its post code and town from
        // place 1.
        Assert.Equal(("70010", "GC Gruppe", "80331", "München", true, 3m, 10, 30), (gc.KreditorenNummer, gc.Name, gc.PLZ, gc.Ort, gc.KwpKonditionenVorhanden, gc.Skonto, gc.SkontoTage, gc.NettoTage));
        // ZG's catalogue comes from its KATALOG row, and GC's VAT id is uppercased with its spaces
        // removed.
        Assert.Equal(("70020", "ZG1", "DE123456"), (lieferanten[1].KreditorenNummer, lieferanten[1].KatalogName, gc.UsStId));
    }

    /// <summary>The KWP archive with its blob database in a database of its own, as the Archive row names it.</summary>
    private SqlSugar.SqlSugarScope ArchivDatenbank()
    {
        // Pfad names this test's blob database, and CreateKwpDatabase makes it.
        _db.Seed(new Archive { Name = "Blobs", Attribut = 0, Pfad = $"1|localhost|{_blobDb}|0|kwp|geheim" });
        return KwpTestDb.CreateKwpDatabase(_blobDb);
    }

    [Fact]
    public void Archiv_stores_the_pdf_of_an_invoice_in_the_KWP_archive_and_links_it_to_its_ER()
    {
        using var blob = ArchivDatenbank();
        var pdf = "%PDF-1.4 Rechnung R-4"u8.ToArray();
        var rechnung = KwpTestDb.Rechnung("R-4", projekt: "P-100", bestellung: "B25-0001");
        rechnung.SetDatei(pdf, "PDF", "R-4.pdf", "20250314_GC_R-4.pdf");
        rechnung.SetKwpErNummer("ER25-0007");
        rechnung.SetKwpProjektTyp("P");
        _db.Belege.SaveBelegToDB(rechnung, saveAll: true);
        // AdminToolsWindow "Archiv-Übertragung": load the file, archive, save the document.
        var beleg = new BelegData(_db.Belege.GetRechnung("R-4"));
        _db.Belege.LoadDatei(beleg);

        // BelegToArchiv sets the archive flag on the document, and the save below persists it.
        _db.NewErService().BelegToArchiv(beleg);
        _db.Belege.SaveBelegToDB(beleg);

        var archiv = Assert.Single(_db.Rows<Archive>());
        var header = Assert.Single(_db.Rows<ArchivHeader>());
        // Benutzerfeld3 holds the document id, HBezugsNr1 the ER number, HBezugsNr2 the order, and
        // HVorgangsNr the project.
        Assert.Equal((rechnung.ID.ToString("D"), "ER25-0007", "B25-0001", -180, "P-100", 1, "GC"),
            (header.Benutzerfeld3, header.HBezugsNr1, header.HBezugsNr2, header.HBezugsArt2, header.HVorgangsNr, header.HVorgangsArt, header.HAdrNrGes1));
        var datei = Assert.Single(_db.Rows<ArchivFiles>());
        Assert.Equal(header.ID, datei.fkArchivHeader);
        var revision = Assert.Single(_db.Rows<ArchivFilesRevision>());
        Assert.Equal((datei.ID, archiv.ID, "R-4.pdf", 1), (revision.fkArchivFiles, revision.fkArchive, revision.Dateiname, revision.DateiLfdNr));
        // The file bytes are not stored in the main KWP database but in the blob database, with
        // the MD5 of the PDF in hex as CheckHash.
        Assert.Empty(_db.Rows<ArchivDateiBlob>());
        var gespeichert = Assert.Single(blob.Queryable<ArchivDateiBlob>().ToList());
        Assert.Equal((revision.ID, archiv.ID, Convert.ToHexString(System.Security.Cryptography.MD5.HashData(pdf))),
            (gespeichert.fkArchivFilesRevision, gespeichert.fkArchive, gespeichert.CheckHash));
        Assert.Equal(pdf, gespeichert.Datei);
        Assert.True(_db.Belege.GetRechnung("R-4").GetKwpArchivEintragErfolgt());
    }

    [Fact]
    public void An_archived_invoice_that_changes_updates_its_archive_header_and_a_delivery_note_without_archive_id_is_not_archived()
    {
        using var blob = ArchivDatenbank();
        _db.Settings.SetValue(KwpKeys.KwpArchivOption, KwpKeys.Archiv_Option2);
        _db.Seed(new Projekt { ProjNr = "P-100" }, new Projekt { ProjNr = "P-200" });
        var rechnung = KwpTestDb.Rechnung("R-15", projekt: "P-100");
        rechnung.SetDatei("%PDF"u8.ToArray(), "PDF", "R-15.pdf", "R-15.pdf");
        var service = _db.NewErService();
        // Handling the invoice writes ER25-0001 and archives it under project P-100.
        Assert.True(service.HandleBeleg(rechnung, null));
        Assert.Equal(("P-100", "ER25-0001"), (Assert.Single(_db.Rows<ArchivHeader>()).HVorgangsNr, Assert.Single(_db.Rows<ArchivHeader>()).HBezugsNr1));

        // Changing project and order and handling the invoice again updates the single header and
        // adds no second blob.
        rechnung.ProjektNummer = "P-200";
        rechnung.BestellNummer = "B25-0009";
        Assert.True(service.HandleBeleg(rechnung, null));

        var header = Assert.Single(_db.Rows<ArchivHeader>());
        Assert.Equal(("P-200", -180, "B25-0009"), (header.HVorgangsNr, header.HBezugsArt2, header.HBezugsNr2));
        Assert.Single(blob.Queryable<ArchivDateiBlob>().ToList());

        // With this setting cleared, archiving a delivery note writes no header and leaves its
        // archive flag false.
        _db.Settings.SetValue(KwpKeys.LieferscheinArchivIDBez, "");
        var lieferschein = KwpTestDb.Rechnung("LS-15", projekt: "P-100");
        lieferschein.BelegArt = BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF);
        lieferschein.SetDatei("%PDF"u8.ToArray(), "PDF", "LS-15.pdf", "LS-15.pdf");
        service.BelegToArchiv(lieferschein);
        Assert.False(lieferschein.GetKwpArchivEintragErfolgt());
        Assert.Single(_db.Rows<ArchivHeader>());
    }
}
