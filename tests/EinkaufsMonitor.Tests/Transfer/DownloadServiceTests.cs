/*
 * Exercises DownloadService.HandleDownload against the local FTP and SFTP servers. Each test
 * writes files straight into a server's root folder on disk and registers suppliers whose FTP
 * fields point there. It then runs one download and checks Belegeingang, the files left on the
 * server, which suppliers are still enabled, and the log. Downloaded names get _GH_ and the
 * supplier's Kuerzel appended, so R1.ugl from GH1 becomes R1_GH_GH1.ugl.
 */
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Setting;
using EinkaufsMonitorBL.Transfer;
using EinkaufsMonitorBL.Transfer.FTP;

namespace EinkaufsMonitor.Tests.Transfer;

/// <summary>
/// DownloadService.HandleDownload with FTPService, WinScpClient and the WinSCP stand-in against the
/// local FTP (pyftpdlib, port 21) and SFTP (openssh, port 22) servers; the suppliers' FTP fields point at them.
/// </summary>
public class DownloadServiceTests : TransferTestBase
{
    private readonly GHServiceLocalDb _ghs;
    private readonly DownloadService _download;

    public DownloadServiceTests()
    {
        _ghs = new GHServiceLocalDb(Storage);
        _download = new DownloadService(new FTPService(), _ghs, Settings, new BelegDbService(Storage), SysLog, Mandanten);
        // Deleting after download is switched on, so the files left on the server show which ones
        // the service took and which it skipped.
        Settings.SetValue(TransferKeys.DeleteFTPFilesAfterDownload, "true");
    }

    /// <summary>An active supplier with the FTP fields of the local server; folders relative to the login folder.</summary>
    private Grosshaendler Supplier(string kuerzel, bool sftp, string uglDir, string zugferdDir, string password = null)
    {
        // The prefix selects the EM_FTP_ or EM_SFTP_ user and password from servers.env.
        var prefix = sftp ? "EM_SFTP_" : "EM_FTP_";
        var gh = new Grosshaendler
        {
            Aktiv = true, AdrKuerzel = kuerzel, KatalogName = kuerzel, SFTP = sftp,
            FTPServer = TestServers.Host, FTPUser = TestServers.Get(prefix + "USER"),
            FTPPasswordDecoded = password ?? TestServers.Get(prefix + "PASSWORD"),
            FTPDownloadDirectory = uglDir, ZugFerdDownloadDirectory = zugferdDir,
        };
        // The supplier is saved before it is returned, so callers that change it afterwards must
        // save it again.
        _ghs.SaveGh(gh);
        return gh;
    }

    /// <summary>Puts files onto the server by writing into its root folder; the folders stay writable for the SFTP user.</summary>
    private static string Remote(string rootKey, string dir, params string[] files)
    {
        // The path is built from the server's root on disk, so files written here appear on the
        // server under the same relative folder.
        var path = Path.Combine(TestServers.Get(rootKey), dir);
        Directory.CreateDirectory(path);
        // On systems other than Windows, walks up from the new folder to just below the root and
        // sets each folder's mode, because the SFTP user must be able to delete files there. The
        // root's own mode is left unchanged.
        for (var p = path; p != TestServers.Get(rootKey) && !OperatingSystem.IsWindows(); p = Path.GetDirectoryName(p))
            File.SetUnixFileMode(p, (UnixFileMode)0x1FF);
        foreach (var file in files)
            File.WriteAllText(Path.Combine(path, file), "Inhalt " + file);
        return path;
    }

    /// <summary>
    /// Sorted, so that assertions compare name lists regardless of the order in which the directory
    /// lists them.
    /// </summary>
    private static string[] Names(string dir) => Directory.GetFiles(dir).Select(Path.GetFileName).Order().ToArray();

    /// <summary>
    /// The UGL folder holds R0.ugl, R1.ugl and scan.pdf, and a Beleg for GH1 with the original name
    /// R0.ugl already exists. The ZUGFeRD folder holds Z1.pdf and info.txt. Only R1.ugl and Z1.pdf
    /// are fetched and removed from the server.
    /// </summary>
    [ServerFact("EM_FTP_PORT")]
    public void Ftp_download_brings_new_UGL_and_ZUGFeRD_files_into_the_inbox_and_leaves_imported_ones_on_the_server()
    {
        var ugl = Remote("EM_FTP_ROOT", $"{Id}/ugl", "R0.ugl", "R1.ugl", "scan.pdf");
        var zugferd = Remote("EM_FTP_ROOT", $"{Id}/zugferd", "Z1.pdf", "info.txt");
        // The UGL folder is given without a trailing slash and the ZUGFeRD folder with one, so
        // both forms are covered.
        Supplier("GH1", false, $"/{Id}/ugl", $"/{Id}/zugferd/");
        new BelegDbService(Storage).SaveBelegToDB(new Beleg { DateiNameOriginal = "R0.ugl", LieferantAdressKuerzel = "GH1", BelegArt = "RNG" });

        _download.HandleDownload();

        Assert.Empty(Errors);
        Assert.Equal(new[] { "R1_GH_GH1.ugl", "Z1_GH_GH1.pdf" }, FilesIn("Belegeingang"));
        Assert.Equal("Inhalt R1.ugl", File.ReadAllText(Path.Combine(DataDir, "Belegeingang", "R1_GH_GH1.ugl")));
        Assert.Equal(new[] { "R0.ugl", "scan.pdf" }, Names(ugl));
        Assert.Equal(new[] { "info.txt" }, Names(zugferd));
        Assert.Contains("1 UGL-Dateien von GH1 herunter geladen.", Infos);
        Assert.Contains("1 ZUGFeRD-Dateien von GH1 herunter geladen.", Infos);
    }

    [ServerFact("EM_SFTP_PORT")]
    public void Sftp_download_brings_a_UGL_file_from_the_login_folder_into_the_inbox()
    {
        var ugl = Remote("EM_SFTP_ROOT", $"{Id}/ugl", "S1.ugl");
        // The SFTP folder is given relative to the login folder and with a backslash. The expected
        // download shows that it still resolves to the folder written above.
        Supplier("GH2", true, $"{Id}\\ugl", null);

        _download.HandleDownload();

        Assert.Empty(Errors);
        Assert.Equal(new[] { "S1_GH_GH2.ugl" }, FilesIn("Belegeingang"));
        Assert.Empty(Names(ugl));
    }

    /// <summary>
    /// Three suppliers: PW has a wrong password, DIR has a missing UGL folder but an existing
    /// ZUGFeRD folder, and OHNE has an empty user. Each error is logged for its own supplier, DIR's
    /// ZUGFeRD file still arrives, and only OHNE ends up disabled.
    /// </summary>
    [ServerFact("EM_FTP_PORT")]
    public void Wrong_password_missing_folder_and_missing_user_are_logged_per_supplier_and_the_others_still_download()
    {
        Remote("EM_FTP_ROOT", $"{Id}/ugl", "P1.ugl");
        Remote("EM_FTP_ROOT", $"{Id}/zugferd", "Z2.pdf");
        Supplier("PW", false, $"/{Id}/ugl", null, password: "falsch");
        Supplier("DIR", false, $"/{Id}/fehlt", $"/{Id}/zugferd");
        var ohneUser = Supplier("OHNE", false, $"/{Id}/ugl", null);
        // Supplier has already saved the record, so the emptied user has to be saved again.
        ohneUser.FTPUser = "";
        _ghs.SaveGh(ohneUser);

        _download.HandleDownload();

        Assert.Equal(new[] { "Z2_GH_DIR.pdf" }, FilesIn("Belegeingang"));
        Assert.Contains("Fehler beim Verbinden zum FTP-Server von PW", Errors);
        Assert.Contains($"FTP-UGL-Verzeichnis '/{Id}/fehlt' für DIR nicht auf dem Server vorhanden.", Errors);
        Assert.Contains("Fehler in den FTP-Lieferanten-Einstellungen für OHNE! Der Lieferant wurde deaktiviert.", Errors);
        Assert.Equal(new[] { "DIR", "PW" }, _ghs.EnabledGHs.Select(g => g.AdrKuerzel).Order());
    }
}
