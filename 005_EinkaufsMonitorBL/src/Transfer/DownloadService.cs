/*
 * Fetches invoice files for each enabled supplier (Grosshaendler) from its FTP server in two
 * channels, UGL files and ZUGFeRD PDFs, and passes them to the local Belegeingang folder.
 * HandleDownload walks the suppliers and stores the current one in _currentGH, which every helper
 * reads; it then checks settings, connection and remote directories before running each channel.
 * Each channel lists the remote files, drops those already imported, downloads the rest into a
 * per-supplier local folder, copies each file to Belegeingang with a supplier suffix, moves the
 * local copy into a dated subfolder and, if configured, deletes it on the server. Results come
 * back as DownloadInfo and are written to the system log.
 */
using System.Text;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Transfer.FTP;
using EinkaufsMonitorBL.Setting;
using EinkaufsMonitorBL.Services;
using SolmeRo.CommonBL.Helper;
using SolmeRo.CommonBL.Services;
using EinkaufsMonitorBL.Mandanten;

namespace EinkaufsMonitorBL.Transfer
{
    public class DownloadService
    {
        private readonly IFTPService _ftpService;
        private readonly IGHService _ghService;
        private readonly ISettingsService _settingsService;
        private readonly IBelegDbService _belegDbService;
        private readonly ISysLogService _sysLogService;
        private readonly IMandantenService _mandantenService;

        /// <summary>
        /// Supplier being processed. It is set at the top of each loop pass in HandleDownload and
        /// read by every helper, so helpers must only run after it is set.
        /// </summary>
        private Grosshaendler _currentGH;
        /// <summary>
        /// Data root, read from settings once per HandleDownload run; it is the base for the
        /// Belegeingang and Transfer folders.
        /// </summary>
        private string _mainDir;

        /// <summary>
        /// Inserted between the file name and the supplier short name in Belegeingang, e.g. RE1.pdf
        /// from supplier ABC becomes RE1_GH_ABC.pdf.
        /// </summary>
        private const string GH_PREFIX = "_GH_";

        public DownloadService(
            IFTPService ftpService
            , IGHService ghService
            , ISettingsService settingsService
            , IBelegDbService belegDbService
            , ISysLogService sysLogService
            , IMandantenService mandantenService)
        {
            _ftpService = ftpService;
            _ghService = ghService;
            _settingsService = settingsService;
            _belegDbService = belegDbService;
            _sysLogService = sysLogService;
            _mandantenService = mandantenService;
        }

        /// <summary>
        /// Entry point for one download run. Errors are caught per step and per supplier and only
        /// logged, so one broken supplier does not stop the others and nothing is thrown to the
        /// caller.
        /// </summary>
        public void HandleDownload()
        {
            try
            {
                //trace
                _sysLogService.Debug("FTP", "Start FTP-Download.", "");

                // Must run before the loop because every local path is built from _mainDir.
                SetMainDirectory();

                var enabledGhs = _ghService.EnabledGHs;

                foreach (var gh in enabledGhs)
                {
                    try
                    {
                        try
                        {
                            // Set before any check, since all helpers and the error messages below
                            // read _currentGH.
                            _currentGH = gh;

                            // Prüfe FTP-Einstellungen 
                            if (!CheckFtpServerSettings())
                                continue;
                        }
                        catch (Exception e)
                        {
                            var msg = $" Fehler (Lieferant:{_currentGH?.AdrKuerzel}) bei CheckFtpServerSettings: {e.Message}";
                            _sysLogService.Error("FTP", msg, ExHelper.GetExtendedMessage("", e));
                            continue;
                        }

                        // Prüfe Verbindung
                        try
                        {
                            // A failed test is already logged inside CheckFtpConnection, so the
                            // supplier is just skipped here.
                            if (!CheckFtpConnection())
                                continue;
                        }
                        catch (Exception e)
                        {
                            var msg = $"Unerwarteter Fehler (Lieferant:{_currentGH?.AdrKuerzel}) bei CheckFtpConnection: {e.Message}";
                            _sysLogService.Error("FTP", msg, ExHelper.GetExtendedMessage("", e));
                            continue;
                        }

                        // verwendete MandantenId für das Logging ermitteln
                        var mandantenId = _mandantenService.CurrentMandant?.MandantenId;
                        // E.g. MandantenId "M01" gives the prefix "[M01] "; a null or empty id
                        // gives no prefix. The prefix only appears in success messages.
                        var mandantenInfo = string.IsNullOrEmpty(mandantenId) ? string.Empty : $"[{mandantenId}] ";

                        // handle uglDownload
                        if (CheckUglFtpDirectory())
                        {
                            // Error holds the last failure recorded in the pass; when it is set,
                            // the error is logged and the file count is not reported.
                            HandleFtpUglFiles(out DownloadInfo downloadUglInfo);
                            if (!string.IsNullOrEmpty(downloadUglInfo.Error))
                            {
                                _sysLogService.Error("FTP", $"Fehler beim FTP-UGL-Download: {downloadUglInfo.Error}", downloadUglInfo.Details);
                            }
                            else if(downloadUglInfo.FileCount > 0)
                            {
                                _sysLogService.Info("FTP", $"{mandantenInfo}{downloadUglInfo.FileCount} UGL-Dateien von {downloadUglInfo.GH} herunter geladen.", downloadUglInfo.Details);
                            }
                        }

                        // handle ZugferdDownload
                        if (CheckZugferdFtpDirectory())
                        {
                            // Same reporting rule as the UGL channel: an error wins over the
                            // success count, and nothing is logged when no files were fetched.
                            HandleFtpZugFerdFiles(out DownloadInfo downloadZugferdInfo);
                            if (!string.IsNullOrEmpty(downloadZugferdInfo.Error))
                            {
                                _sysLogService.Error("FTP", $"Fehler beim FTP-ZUGFeRD-Download: {downloadZugferdInfo.Error}", downloadZugferdInfo.Details);
                            }
                            else if (downloadZugferdInfo.FileCount > 0)
                            {
                                _sysLogService.Info("FTP", $"{mandantenInfo}{downloadZugferdInfo.FileCount} ZUGFeRD-Dateien von {downloadZugferdInfo.GH} herunter geladen.", downloadZugferdInfo.Details);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches anything that escapes the directory checks or the channel
                        // handlers, logs it with the supplier short name and continues with the
                        // next supplier.
                        var msg = $"Unerwarteter Fehler (Lieferant:{_currentGH?.AdrKuerzel}) beim FTP-Download: {ex.Message}";
                        _sysLogService.Error("FTP", msg, ExHelper.GetExtendedMessage("", ex));
                    }
                }
            }
            catch (Exception e)
            {
                var msg = "Unerwarteter Fehler beim FTP-Download: " + e.Message;
                _sysLogService.Error("FTP", msg, ExHelper.GetExtendedMessage("", e));
            }
        }

        /// <summary>
        /// Returns true only when the supplier has a non-blank UGL directory that exists on the
        /// server. A blank setting quietly turns the UGL channel off, while a missing server
        /// directory is logged as an error.
        /// </summary>
        private bool CheckUglFtpDirectory()
        {
            if (_currentGH.FTPDownloadDirectory is null) return false;
            var dir = _currentGH.FTPDownloadDirectory.Trim();
            if (string.IsNullOrEmpty(dir))
                return false;

            // Prüfe Directory
            if (!CheckFtpDir(dir))
            {
                _sysLogService.Error("FTP", $"FTP-UGL-Verzeichnis '{dir}' für {_currentGH.AdrKuerzel} nicht auf dem Server vorhanden.", "");
                return false;
            }

            return true;
        }

        private bool CheckFtpDir(string directory)
        {
            string EnsureSlashes(string dir)
            {
                // 1. Eventuelle Slashes/Backslashes am Anfang/Ende entfernen
                dir = dir.TrimStart('/').TrimStart('\\').TrimEnd('/').TrimEnd('\\');

                // 2. Alle Backslashes in Slashes umwandeln
                dir = dir.Replace("\\", "/");

                // 3. Slash am Anfang und Ende hinzufügen
                dir = string.IsNullOrEmpty(dir) ? "/" : "/" + dir + "/";

                return dir;
            }
            
            // Directory normalisieren
            directory = EnsureSlashes(directory);
            
            // Prüfe Directory
            var isOK = _ftpService.CheckDirectory(_currentGH, directory, out string errorMessage, out Exception exception);
            return isOK;
        }

        /// <summary>
        /// Same rules as CheckUglFtpDirectory, applied to the ZugFerdDownloadDirectory setting.
        /// </summary>
        private bool CheckZugferdFtpDirectory()
        {
            if (_currentGH.ZugFerdDownloadDirectory is null) return false;
            var dir = _currentGH.ZugFerdDownloadDirectory.Trim();
            if (string.IsNullOrEmpty(dir))
                return false;

            //Prüfe Directory
            if (!CheckFtpDir(dir))
            {
                _sysLogService.Error("FTP", $"FTP-ZUGFeRD-Verzeichnis '{dir}'für {_currentGH.AdrKuerzel} nicht auf dem Server vorhanden.", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// On failure, logs the service's message together with the exception details; the caller
        /// only checks the result.
        /// </summary>
        private bool CheckFtpConnection()
        {
            var isOk = _ftpService.TestConnection(_currentGH, out string message, out Exception exception);
            if (!isOk)
            {
                _sysLogService.Error("FTP", $"{message}", ExHelper.GetExtendedMessage("", exception));
            }
            return isOk;
        }

        /// <summary>
        /// Server, user and password must all be non-empty. If any one is missing, the supplier is
        /// set inactive and saved, so it is switched off persistently and not just for this run.
        /// For example, a missing password alone logs "Kein FTP-Passwort eingetragen. " as details.
        /// </summary>
        private bool CheckFtpServerSettings()
        {
            bool hasNoServer = string.IsNullOrEmpty(_currentGH.FTPServer);
            bool hasNoUser = string.IsNullOrEmpty(_currentGH.FTPUser);
            bool hasNoPassword = string.IsNullOrEmpty(_currentGH.FTPPassword);

            string addErrMessage = string.Empty;
            if (hasNoServer)
                addErrMessage += "Kein FTP-Server eingetragen. ";

            if (hasNoUser)
                addErrMessage += "Kein FTP-Benutzer eingetragen. ";

            if (hasNoPassword)
                addErrMessage += "Kein FTP-Passwort eingetragen. ";

            var settingsAreOk = !(hasNoServer || hasNoUser || hasNoPassword);
            if (!settingsAreOk)
            {
                _currentGH.Aktiv = false;
                _ghService.SaveGh(_currentGH);
                var msg = $"Fehler in den FTP-Lieferanten-Einstellungen für {_currentGH.AdrKuerzel}! Der Lieferant wurde deaktiviert.";
                _sysLogService.Error("FTP", msg, addErrMessage);
            }
            return settingsAreOk;
        }

        private void HandleFtpZugFerdFiles(out DownloadInfo downloadInfo)
        {
            // downloadInfo is assigned before anything else, so the caller can read GH and Error
            // even after an early return.
            downloadInfo = new DownloadInfo();
            downloadInfo.GH = _currentGH.AdrKuerzel;

            List<string> ftpDownloadFileList;
            string localDownloadDirectory = string.Empty;

            try
            {
                // Trim would throw on null; HandleDownload only calls this after
                // CheckZugferdFtpDirectory has rejected null or blank values.
                if (string.IsNullOrEmpty(_currentGH.ZugFerdDownloadDirectory.Trim()))
                    return;

                localDownloadDirectory = GetCurrentZugferdLocalDownloadDirectory();

                ftpDownloadFileList = GetZugFerdDownloadFileListFromGH();
                if (ftpDownloadFileList == null || ftpDownloadFileList.Count <= 0) {
                    return;
                }
                // The remote list already holds only plain .pdf names, so the XRechnung branch of
                // the filter does not apply in this channel.
                ftpDownloadFileList = GetFileListNotDownloadedYet(ftpDownloadFileList, localDownloadDirectory);

                if (ftpDownloadFileList.Count > 0)
                {
                    DownloadZugFerdFiles(ftpDownloadFileList);
                }
                // Counts the files requested from the server; it is set only after
                // DownloadZugFerdFiles returned without throwing.
                downloadInfo.FileCount = ftpDownloadFileList.Count;
                if (ftpDownloadFileList.Count <= 0) {
                    return;
                }

            }
            catch (Exception e)
            {
                downloadInfo.Error = "Fehler beim Zugferd FTP Download. " + e.Message;
                downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
                return ;
            }

            // Per file: copy to Belegeingang, move the local copy aside, then delete on the
            // server. A copy or move failure skips the server delete, so that file stays on the
            // server.
            foreach (var fileName in ftpDownloadFileList)
            {
                // Reset on each pass to the full list; a later failure overwrites it with
                // exception details.
                downloadInfo.Details = string.Join(';', ftpDownloadFileList);
                var localFilepath = Path.Combine(localDownloadDirectory, fileName);

                // Kopieren
                try
                {
                    // The new name always ends in .pdf and carries the supplier suffix, e.g.
                    // RE1.pdf from ABC becomes RE1_GH_ABC.pdf.
                    var newFileName = Path.GetFileNameWithoutExtension(fileName)
                        + GH_PREFIX + _currentGH.AdrKuerzel
                        + ".pdf";
                    var belegeingangFile = Path.Combine(
                        Path.Combine(_mainDir, "Belegeingang"),
                        newFileName);
                    FileEx.Copy(localFilepath, belegeingangFile, true);

                    // anschließend die Quelldatei funktional verschieben (umbenennen), so bleibt sie eimalig sichtbar
                    var processedFilePath = Path.Combine(Path.Combine(localDownloadDirectory, DateTime.Now.ToString("yyyyMMdd")), fileName);
                    FileEx.Move(localFilepath, processedFilePath, true);
                }
                catch (Exception e)
                {
                    downloadInfo.Error = "Fehler beim lokalen Kopieren der Zugferd Datei " + fileName + ". " + e.Message;
                    downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
                    continue;
                }

                // Löschen auf Server
                try
                {
                    // Called with one file at a time, so a deletion only follows a successful copy
                    // of that same file.
                    DeleteZugferdFilesOnFTPServer(new List<string> { fileName });
                }
                catch (Exception e)
                {
                    downloadInfo.Error = $"Fehler beim Löschen der Datei {fileName} vom FTP Server {_currentGH.AdrKuerzel}. {e.Message}";
                    downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
                }
            }
        }

        /// <summary>
        /// As for ZUGFeRD, files are filtered against the import database before downloading.
        /// </summary>
        private void HandleFtpUglFiles(out DownloadInfo downloadInfo)
        {
            // The UGL channel drops PDFs from the remote list and downloads the rest into the
            // supplier's UGL folder. Unlike the ZUGFeRD channel, the hand-off loop below works on
            // every file found in the local folder.
            downloadInfo = new DownloadInfo();
            downloadInfo.GH = _currentGH.AdrKuerzel;

            try
            {
                if (string.IsNullOrEmpty(_currentGH.FTPDownloadDirectory.Trim()))
                    return;

                var localDownloadDirectory = GetUglLocalDownloadDirectory();

                var ftpDownloadFileList = GetUglDownloadFileListFromGH();

                if (NoFilesToDownload(ftpDownloadFileList))
                    return;

                // Applied before the import filter, so PDFs in the UGL directory are never
                // downloaded by this channel.
                ftpDownloadFileList = RemovePdfFilesFromUglList(ftpDownloadFileList);
                ftpDownloadFileList = GetFileListNotDownloadedYet(ftpDownloadFileList, localDownloadDirectory);

                if (NoFilesToDownload(ftpDownloadFileList))
                    return;

                DownloadFtpFiles(ftpDownloadFileList, localDownloadDirectory);

                downloadInfo.FileCount = ftpDownloadFileList.Count;


                // Verschiebe Dateien ins Belegeingang-Verzeichnis
                var localDownloadFileList = Directory.GetFiles(localDownloadDirectory, "*", SearchOption.TopDirectoryOnly).ToList().Select(path => Path.GetFileName(path)).ToList();
                downloadInfo.Details = string.Join(';', localDownloadFileList);

                foreach (var localDownloadFileName in localDownloadFileList)
                {
                    try
                    {
                        var localFilepath = Path.Combine(localDownloadDirectory, localDownloadFileName);
                        var fileExtension = Path.GetExtension(localDownloadFileName);
                        // The original extension is kept here, unlike in the ZUGFeRD channel, e.g.
                        // A1.ugl from ABC becomes A1_GH_ABC.ugl.
                        var newFileName = Path.GetFileNameWithoutExtension(localDownloadFileName)
                            + GH_PREFIX + _currentGH.AdrKuerzel
                            + fileExtension;
                        var belegeingangFile = Path.Combine(
                            Path.Combine(_mainDir, "Belegeingang"),
                            newFileName);
                        FileEx.Copy(localFilepath, belegeingangFile, true);

                        // anschließend die Quelldatei funktional verschieben (umbenennen), so bleibt sie eimalig sichtbar
                        var processedFilePath = Path.Combine(Path.Combine(localDownloadDirectory, DateTime.Now.ToString("yyyyMMdd")), localDownloadFileName);
                        FileEx.Move(localFilepath, processedFilePath, true);
                    }
                    catch (Exception e)
                    {
                        downloadInfo.Error = $"Fehler beim kopieren der UGl-FTP-Datei {localDownloadFileName} von {_currentGH}. {e.Message}";
                        downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
                        continue;
                    }
                    try
                    {
                        // Deletes by local file name inside FTPDownloadDirectory, and only once
                        // that file's copy and move have succeeded.
                        DeleteUglFilesOnFTPServer(new List<string> { localDownloadFileName });
                    }
                    catch (Exception e)
                    {
                        downloadInfo.Error = $"Fehler beim Löschen der UGl-FTP-Datei {localDownloadFileName} von {_currentGH}. {e.Message}";
                        downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
                        continue;
                    }

                }
            }
            catch (Exception e)
            {
                downloadInfo.Error = $"Fehler beim UGl-FTP-Download von {_currentGH}. {e.Message}";
                downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
            }
        }

        /// <summary>
        /// Drops each name whose extension contains "pdf" in any letter case, e.g. a.PDF; names
        /// without an extension are kept.
        /// </summary>
        private List<string> RemovePdfFilesFromUglList(List<string> ftpDownloadFileList)
        {
            List<string> newFileList = new List<string>();
            foreach (var file in ftpDownloadFileList)
            {
                if (!Path.GetExtension(file).ToLower().Contains("pdf"))
                {
                    newFileList.Add(file);
                }
            }

            return newFileList;
        }

        /// <summary>
        /// Treats null and empty the same, so the callers need no separate null check.
        /// </summary>
        private static bool NoFilesToDownload(List<string> ftpDownloadFileList)
        {
            if (ftpDownloadFileList == null || ftpDownloadFileList.Count <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletion happens only when the DeleteFTPFilesAfterDownload setting converts to true; any
        /// conversion or FTP error propagates to the per-file catch in the caller.
        /// </summary>
        private void DeleteUglFilesOnFTPServer(List<string> fileList)
        {
            if (!Convert.ToBoolean(_settingsService.GetValue(TransferKeys.DeleteFTPFilesAfterDownload, "")))
                return;

            _ftpService.DeleteFiles(fileList, _currentGH, _currentGH.FTPDownloadDirectory);
        }

        /// <summary>
        /// Same setting check as DeleteUglFilesOnFTPServer, but deletes inside the ZUGFeRD
        /// directory.
        /// </summary>
        private void DeleteZugferdFilesOnFTPServer(List<string> fileUglDataList)
        {
            if (!Convert.ToBoolean(_settingsService.GetValue(TransferKeys.DeleteFTPFilesAfterDownload, "")))
                return;

            _ftpService.DeleteFiles(fileUglDataList, _currentGH, _currentGH.ZugFerdDownloadDirectory);
        }

        private void DownloadFtpFiles(List<string> ftpDownloadFileList, string localDownloadDirectory)
        {
            _ftpService.DownloadFiles(
                ftpDownloadFileList,
                _currentGH.FTPDownloadDirectory,
                localDownloadDirectory,
                _currentGH);
        }

        /// <summary>
        /// Resolves the same per-supplier folder that HandleFtpZugFerdFiles filtered against,
        /// creating it if it is missing.
        /// </summary>
        private void DownloadZugFerdFiles(List<string> ftpDownloadFileList)
        {
            string localDownloadDirectory = GetCurrentZugferdLocalDownloadDirectory();

            _ftpService.DownloadFiles(
                ftpDownloadFileList,
                _currentGH.ZugFerdDownloadDirectory,
                localDownloadDirectory,
                _currentGH);
        }

        /// <summary>
        /// Keeps the input order and drops each name that the import database already knows for the
        /// current supplier. Example: for RE1.xml the check also looks for RE1.xml.pdf, and the
        /// file is skipped if either name was imported.
        /// </summary>
        private List<string> GetFileListNotDownloadedYet(List<string> ftpDownloadFileList, string downloadDirectory)
        {
            List<string> downLoadFileList = new();

            foreach (var file in ftpDownloadFileList)
            {
                // An imported XRechnung is kept as its visualisation PDF, stored under the received
                // name with ".pdf" appended (ImportFileService.HandleXRechnung).
                var xRechnungPdf = Path.GetExtension(file).Equals(".xml", StringComparison.OrdinalIgnoreCase)
                    && _belegDbService.CheckFileWasImportedAlready(file + ".pdf", _currentGH.AdrKuerzel);
                if (!xRechnungPdf && !_belegDbService.CheckFileWasImportedAlready(file, _currentGH.AdrKuerzel))
                {
                    downLoadFileList.Add(file);
                }
            }

            return downLoadFileList;
        }

        private void SetMainDirectory()
        {
            _mainDir = _settingsService.GetValue(EmKeys.DatenVerzeichnis, "");
        }


        /// <summary>
        /// Builds &lt;DatenVerzeichnis&gt;/Transfer/FTP/UGL/Download/&lt;AdrKuerzel&gt; and creates
        /// it if missing. Having one folder per supplier keeps their files apart in the top-level
        /// listing of HandleFtpUglFiles.
        /// </summary>
        private string GetUglLocalDownloadDirectory()
        {
            var dir = Path.Combine(_mainDir
                , "Transfer"
                , "FTP"
                , "UGL"
                , "Download"
                , _currentGH.AdrKuerzel);

            FileEx.EnsureDirectoryExists(dir);

            return dir;
        }

        /// <summary>
        /// Same layout as the UGL folder, with ZUGFERD in place of UGL.
        /// </summary>
        private string GetCurrentZugferdLocalDownloadDirectory()
        {
            var dir = Path.Combine(_mainDir
                , "Transfer"
                , "FTP"
                , "ZUGFERD"
                , "Download"
                , _currentGH.AdrKuerzel);

            FileEx.EnsureDirectoryExists(dir);

            return dir;
        }

        /// <summary>
        /// A null list from the service passes through as null, which NoFilesToDownload treats as
        /// empty; otherwise only plain names are kept.
        /// </summary>
        private List<string> GetUglDownloadFileListFromGH()
        {
            return _ftpService.GetFileListFromGH(_currentGH, _currentGH.FTPDownloadDirectory)
                ?.Where(IsPlainFileName).ToList();
        }

        /// <summary>
        /// Rejects names that could leave the local folder when combined into a path: empty, "."
        /// and "..", anything with a directory part such as sub/x.ugl (GetFileName returns x.ugl),
        /// and names with characters that are invalid in file names.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".."
                && Path.GetFileName(name) == name
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Returns null for an empty setting. Otherwise it keeps only plain names ending in .pdf,
        /// compared after ToLower, so RE1.PDF is kept.
        /// </summary>
        private List<string> GetZugFerdDownloadFileListFromGH()
        {
            if (string.IsNullOrEmpty(_currentGH.ZugFerdDownloadDirectory)) {
                return null;
            }

            var list = _ftpService.GetFileListFromGH(_currentGH, _currentGH.ZugFerdDownloadDirectory);

            return list.Where(s => IsPlainFileName(s) && s.ToLower().EndsWith(".pdf")).ToList(); ;
        }

        /// <summary>
        /// Both encodings are resolved through EncodingHelper, so an unknown or empty value yields
        /// UTF-8.
        /// </summary>
        private Encoding FromGhEncoding => EncodingHelper.GetEncoding(_currentGH.VomGHEncoding);
        private Encoding OutputEncoding => EncodingHelper.GetEncoding(_settingsService.GetValue(TransferKeys.FromGhEncoding, ""));
    }
}
