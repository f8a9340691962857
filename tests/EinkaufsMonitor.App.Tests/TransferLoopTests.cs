using static EinkaufsMonitor.Tests.Import.UglSatz;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Setting;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitor.App.Tests;

/// <summary>
/// The timed transfer loop (001 Services/BackgroundTransferService). A pass begins 30 s after
/// StartBackgroundTask, takes the TRANSFER_SERVICE lock, waits out an update, and works only with a
/// valid licence. Without the maker's signed licence no licence is valid here (the trial date is read
/// from the Windows registry), so the pass is refused at the licence; its steps are tested through
/// the services the loop calls, in the loop's order, below.
/// </summary>
public abstract class TransferLoopTestBase : IDisposable
{
    protected readonly TransferLoopWorld W = new();
    protected int TaskActiveChanges;

    /// <summary>Everything a pass would work on: a download due, a file in the inbox and one in KWP's UGL out-folder.</summary>
    protected TransferLoopTestBase()
    {
        W.Settings.SetValue(EmKeys.FileImport, "true");
        W.Settings.SetValue(TransferKeys.DownloadActive, "true");
        W.Settings.SetValue(TransferKeys.DownloadIntervalInMinutes, "0");
        W.Settings.SetValue(TransferKeys.EmailDownloadIntervalInMinutes, "0");
        W.Settings.SetBoolValue(KwpKeys.KwpHandleUglOut, true);
        W.Settings.SetValue(KwpKeys.KwpUglOutDir, Directory.CreateDirectory(W.KwpUglOut).FullName);
        W.Ghs.SaveGh(new Grosshaendler { Aktiv = true, AdrKuerzel = "ABC", KatalogName = "ABC", FTPServer = TestServers.Host, FTPUser = "niemand" });
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(W.Inbox).FullName, "notiz.txt"), "im Belegeingang");
        File.WriteAllText(Path.Combine(W.KwpUglOut, "kwp.ugl"), "von KWP");
    }

    /// <summary>Starts the loop, waits until its first pass has got as far as the given signal, lets it finish, stops it.</summary>
    protected async Task RunFirstPass(Func<bool> passReached)
    {
        var loop = W.NewLoop();
        loop.TaskActiveChanged += (_, _) => Interlocked.Increment(ref TaskActiveChanges);
        loop.StartBackgroundTask();
        try
        {
            var until = DateTime.Now.AddSeconds(60);
            while (!passReached() && DateTime.Now < until)
                await Task.Delay(250);
            Assert.True(passReached(), "the loop's first pass did not come");
            await Task.Delay(2000);
        }
        finally
        {
            loop.StopBackgroundTask();
        }
    }

    protected void AssertNothingTransferred()
    {
        Assert.Equal(0, TaskActiveChanges);
        Assert.True(File.Exists(Path.Combine(W.Inbox, "notiz.txt")));
        Assert.True(File.Exists(Path.Combine(W.KwpUglOut, "kwp.ugl")));
        Assert.Empty(W.Belege.GetAllBelege());
    }

    public void Dispose() => W.Dispose();
}

public class TransferLoopLicenceTests : TransferLoopTestBase
{
    [Fact]
    public async Task A_pass_takes_the_transfer_lock_but_does_nothing_while_the_licence_is_not_valid()
    {
        await RunFirstPass(() => W.SysLogInfos.Any(m => m.StartsWith("Der Transfer-Dienst wird auf der Instanz")));

        Assert.True(W.LicenseSeenByLoop.ValidityReads > 0, "the pass did not reach the licence check");
        Assert.False(W.License.IsLicenseValid);
        var transferLock = Assert.Single(W.Storage.GetGenericAccess<SystemLocking>().GetWhere(l => l.LockedService == "TRANSFER_SERVICE"));
        Assert.Equal(W.Locks.InstanceId, transferLock.InstanzId);
        AssertNothingTransferred();
    }
}

public class TransferLoopLockTests : TransferLoopTestBase
{
    [Fact]
    public async Task A_pass_does_nothing_while_another_instance_holds_the_transfer_lock()
    {
        var other = new SystemLockingDbService(W.Storage);
        other.SetDataDirectory(Directory.CreateDirectory(Path.Combine(W.Folder, "andere-instanz")).FullName);
        Assert.True(other.SystemLockGranted("TRANSFER_SERVICE", TimeSpan.FromMinutes(5)));

        await RunFirstPass(() => TestRun.LogMessages.Contains("Der Transfer-Dienst läuft bereits auf einer anderen Instanz."));

        var transferLock = Assert.Single(W.Storage.GetGenericAccess<SystemLocking>().GetWhere(l => l.LockedService == "TRANSFER_SERVICE"));
        Assert.Equal(other.InstanceId, transferLock.InstanzId);
        Assert.DoesNotContain(W.SysLogInfos, m => m.StartsWith("Der Transfer-Dienst wird auf der Instanz"));
        Assert.Equal(0, W.LicenseSeenByLoop.ValidityReads);
        AssertNothingTransferred();
    }
}

/// <summary>
/// The steps of a pass, in the loop's order, through the services it holds and on the settings it
/// reads: the supplier's FTP download and the file import (the mailbox, the daily mail and the
/// supplier assignment run on their own settings and are tested in EinkaufsMonitor.Tests/Transfer).
/// </summary>
public class TransferPassStepsTests : IDisposable
{
    private readonly TransferLoopWorld _w = new();

    public void Dispose() => _w.Dispose();


    [ServerFact("EM_FTP_PORT")]
    public void A_delivery_note_on_the_suppliers_FTP_server_is_downloaded_into_the_inbox_and_imported_as_a_Beleg()
    {
        var id = Guid.NewGuid().ToString("N")[..12];
        var remote = Directory.CreateDirectory(Path.Combine(TestServers.Get("EM_FTP_ROOT"), id)).FullName;
        File.WriteAllText(Path.Combine(remote, "lf_1001.ugl"), string.Join("\r\n",
            Satz((1, "KOP"), (4, "0000004711"), (14, "70001"), (24, "LF"), (26, "P24-0815"), (91, "V-1001"), (106, "20250310"), (114, "EUR"), (117, "04.00"), (162, "20250305")),
            Satz((1, "POA"), (4, "0000000001"), (14, "0000000010"), (24, "NYM-315"), (39, "00000002000"), (50, "Mantelleitung"), (130, "00000004500"), (141, "0"), (142, "00000008000"), (184, "MTR")),
            Satz((1, "END"))) + "\r\n");
        _w.Ghs.SaveGh(new Grosshaendler
        {
            Aktiv = true, AdrKuerzel = "ABC", KatalogName = "ABCKAT", KundenNrHW = "4711", LieferantenNrGH = "70001",
            FTPServer = TestServers.Host, FTPUser = TestServers.Get("EM_FTP_USER"), FTPPasswordDecoded = TestServers.Get("EM_FTP_PASSWORD"),
            FTPDownloadDirectory = "/" + id,
        });
        _w.Settings.SetValue(EmKeys.FileImport, "true");

        _w.Download.HandleDownload();
        var downloaded = Directory.GetFiles(_w.Inbox).Select(Path.GetFileName).ToArray();
        _w.Import.ImportFiles();

        Assert.Equal(new[] { "lf_1001_GH_ABC.ugl" }, downloaded);
        Assert.Empty(_w.SysLogErrors);
        var beleg = Assert.Single(_w.Belege.GetAllBelege());
        Assert.Equal(("LF", "ABC", "V-1001"), (beleg.BelegArt, beleg.LieferantAdressKuerzel, beleg.VorgangsNummer));
        Assert.Empty(Directory.GetFiles(_w.Inbox));
    }

    [ServerFact("EM_FTP_PORT")]
    public void An_XRechnung_imported_from_the_FTP_server_is_not_downloaded_again_while_it_stays_there()
    {
        var id = Guid.NewGuid().ToString("N")[..12];
        var remote = Directory.CreateDirectory(Path.Combine(TestServers.Get("EM_FTP_ROOT"), id)).FullName;
        File.WriteAllText(Path.Combine(remote, "R-7.xml"), """
            <rsm:CrossIndustryInvoice xmlns:rsm="urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100" xmlns:ram="urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100" xmlns:udt="urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100">
              <rsm:ExchangedDocument><ram:ID>R-7</ram:ID><ram:TypeCode>380</ram:TypeCode><ram:IssueDateTime><udt:DateTimeString format="102">20250304</udt:DateTimeString></ram:IssueDateTime></rsm:ExchangedDocument>
              <rsm:SupplyChainTradeTransaction><ram:ApplicableHeaderTradeSettlement><ram:SpecifiedTradeSettlementHeaderMonetarySummation>
                <ram:TaxBasisTotalAmount>10.00</ram:TaxBasisTotalAmount><ram:GrandTotalAmount>11.90</ram:GrandTotalAmount>
              </ram:SpecifiedTradeSettlementHeaderMonetarySummation></ram:ApplicableHeaderTradeSettlement></rsm:SupplyChainTradeTransaction>
            </rsm:CrossIndustryInvoice>
            """);
        _w.Ghs.SaveGh(new Grosshaendler
        {
            Aktiv = true, AdrKuerzel = "ABC", KatalogName = "ABCKAT", FTPServer = TestServers.Host, FTPUser = TestServers.Get("EM_FTP_USER"),
            FTPPasswordDecoded = TestServers.Get("EM_FTP_PASSWORD"), FTPDownloadDirectory = "/" + id,
        });
        _w.Download.HandleDownload();
        _w.Import.ImportFiles();

        _w.Download.HandleDownload();

        var beleg = Assert.Single(_w.Belege.GetAllBelege());
        Assert.Equal(("R-7", "ABC"), (beleg.BelegNummer, beleg.LieferantAdressKuerzel));
        Assert.Empty(Directory.GetFiles(_w.Inbox));
        Assert.True(File.Exists(Path.Combine(remote, "R-7.xml")));
    }
}
