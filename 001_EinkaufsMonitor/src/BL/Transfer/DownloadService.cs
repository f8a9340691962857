/*
 * Fetches invoice files for each enabled supplier over FTP and moves them into the local receipt
 * intake folder. HandleDownload walks the suppliers, stores each in _currentGH and passes it
 * through a fixed chain: check credentials, test the connection, then run the UGL pass and the
 * ZUGFeRD pass one after the other. Each pass lists the server directory, drops files the receipt
 * database already knows, downloads the rest and copies each file into "Belegeingang" with a
 * supplier suffix. It then archives the local file into a dated folder and optionally deletes it
 * on the server. Results come back in a DownloadInfo and are written to the system log.
 */
using EinkaufsMonitor.BL.Data.KWP.Settings;
using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Interfaces;
using SolmeRo.Common;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.Misc;
using SolmeRo.Common.SysLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EinkaufsMonitor.Setting;

namespace EinkaufsMonitor.BL.Transfer
{
	/// <summary>
	/// Not built for parallel use: every helper reads the supplier from _currentGH and the data
	/// root from _mainDir, which HandleDownload overwrites as it runs.
	/// </summary>
	public class DownloadService
	{
		private readonly IFTPService _ftpService;
		private readonly IGHService _ghService;
		private readonly ISettingsService _settingsService;
		private readonly IBelegDbService _belegDbService;
		private readonly ISysLogService _sysLogService;
		/// <summary>
		/// The supplier being processed, set once per loop pass in HandleDownload; every private
		/// helper works on it instead of taking a parameter.
		/// </summary>
		private Grosshaendler _currentGH;
		/// <summary>
		/// Data root read from settings at the start of each HandleDownload; all local download,
		/// archive and "Belegeingang" paths are built under it.
		/// </summary>
		private string _mainDir;
		/// <summary>
		/// Marker placed between the original file name and the supplier short name, e.g.
		/// "rechnung.pdf" from supplier "ABC" becomes "rechnung_GH_ABC.pdf".
		/// </summary>
		private const string GH_PREFIX = "_GH_";

		public DownloadService(IFTPService ftpService, IGHService ghService, ISettingsService settingsService,
			IBelegDbService belegDbService, ISysLogService sysLogService)
		{
			_ftpService = ftpService;
			_ghService = ghService;
			_settingsService = settingsService;
			_belegDbService = belegDbService;
			_sysLogService = sysLogService;
		}

		/// <summary>
		/// Entry point; SetMainDirectory must run before any path helper, so it comes first. Errors
		/// are caught per step and per supplier, so one broken supplier is logged and the loop
		/// moves on to the next.
		/// </summary>
		public void HandleDownload()
		{
			try
			{
				_sysLogService.Debug("FTP", "Start FTP-Download.", "");
				SetMainDirectory();
				foreach (var gh in _ghService.EnabledGHs)
				{
					try
					{
						try
						{
							// Set before the settings check so the catch blocks below can name the
							// supplier in their log message.
							_currentGH = gh;
							if (!CheckFtpServerSettings())
							{
								continue;
							}
						}
						catch (System.Exception exCheckFtpServerSettings)
						{
							var message = $" Fehler (Lieferant:" + _currentGH?.AdrKuerzel + ") bei CheckFtpServerSettings: " + exCheckFtpServerSettings.Message;
							_sysLogService.Error("FTP", message, ExHelper.GetExtendedMessage("", exCheckFtpServerSettings));
							continue;
						}

						try
						{
							if (!CheckFtpConnection()) continue;
						}
						catch (System.Exception exCheckFtpConnection)
						{
							var message = "Unerwarteter Fehler (Lieferant:" + _currentGH?.AdrKuerzel + ") bei CheckFtpConnection: " + exCheckFtpConnection.Message;
							_sysLogService.Error("FTP", message, ExHelper.GetExtendedMessage("", exCheckFtpConnection));
							continue;
						}

						// The UGL and ZUGFeRD passes are independent: a missing or empty directory
						// for one does not stop the other. Each pass logs an error, an info line
						// if files arrived, or nothing when no file was new.
						if (CheckUglFtpDirectory())
						{
							HandleFtpUglFiles(out var uglInfo);

							if (!string.IsNullOrEmpty(uglInfo.Error))
								_sysLogService.Error("FTP", $"Fehler beim FTP-UGL-Download: {uglInfo.Error}",
									uglInfo.Details);
							else if (uglInfo.FileCount > 0)
								_sysLogService.Info("FTP", $"{uglInfo.FileCount} UGL-Dateien von {uglInfo.GH} herunter geladen.",
									uglInfo.Details);
						}

						if (CheckZugferdFtpDirectory())
						{
							HandleFtpZugFerdFiles(out var zugferdInfo);

							if (!string.IsNullOrEmpty(zugferdInfo.Error))
								_sysLogService.Error("FTP", $"Fehler beim FTP-ZUGFeRD-Download: {zugferdInfo.Error}",
									zugferdInfo.Details);
							else if (zugferdInfo.FileCount > 0)
								_sysLogService.Info("FTP", $"{zugferdInfo.FileCount} ZUGFeRD-Dateien von {zugferdInfo.GH} herunter geladen.",
									zugferdInfo.Details);
						}
					}
					catch (System.Exception exGh)
					{
						var message = "Unerwarteter Fehler (Lieferant:" + _currentGH?.AdrKuerzel + ") beim FTP-Download: " + exGh.Message;
						_sysLogService.Error("FTP", message, ExHelper.GetExtendedMessage("", exGh));
					}
				}
			}
			catch (System.Exception e)
			{
				var message = "Unerwarteter Fehler beim FTP-Download: " + e.Message;
				_sysLogService.Error("FTP", message, ExHelper.GetExtendedMessage("", e));
			}
		}

		/// <summary>
		/// True only when the supplier has a non-blank UGL directory that exists on the server; a
		/// configured but absent directory is logged as an error.
		/// </summary>
		private bool CheckUglFtpDirectory()
		{
			if (_currentGH.FTPDownloadDirectory == null)
			{
				return false;
			}
			var ftpDir = _currentGH.FTPDownloadDirectory.Trim();
			if (string.IsNullOrEmpty(ftpDir)) { return false; }
			if (!CheckFtpDir(ftpDir))
			{
				_sysLogService.Error("FTP", "FTP-UGL-Verzeichnis '" + ftpDir + "' für " +
												_currentGH.AdrKuerzel + " nicht auf dem Server vorhanden.", "");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Normalises the path before asking the FTP service whether it exists; the two extra
		/// outputs of CheckDirectory are discarded.
		/// </summary>
		private bool CheckFtpDir(string directory)
		{
			string EnsureSlashes(string dir)
			{
				dir = dir.TrimStart('/').TrimStart('\\').TrimEnd('/').TrimEnd('\\');
				dir = dir.Replace("\\", "/");
				if (string.IsNullOrEmpty(dir))
				{
					dir = "/";
				}
				else
				{
					dir = "/" + dir + "/";
				}
				return dir;
			}

			directory = EnsureSlashes(directory);
			return _ftpService.CheckDirectory(_currentGH, directory, out _, out _);
		}

		/// <summary>
		/// Same rule as the UGL check, but a null ZUGFeRD directory is folded into the blank case
		/// by the null-conditional Trim.
		/// </summary>
		private bool CheckZugferdFtpDirectory()
		{
			var ftpDir = _currentGH.ZugFerdDownloadDirectory?.Trim();
			if (string.IsNullOrEmpty(ftpDir)) { return false; }
			if (!CheckFtpDir(ftpDir))
			{
				_sysLogService.Error("FTP", "FTP-ZUGFeRD-Verzeichnis '" + ftpDir + "'für " +
												_currentGH.AdrKuerzel + " nicht auf dem Server vorhanden.", "");
				return false;
			}
			return true;
		}

		/// <summary>
		/// On failure the service's message, or an empty string if it gave none, is logged together
		/// with the exception details.
		/// </summary>
		private bool CheckFtpConnection()
		{
			var connected =
				_ftpService.TestConnection(_currentGH, out string message, out var ex);
			if (!connected)
			{
				_sysLogService.Error("FTP", message ?? "", ExHelper.GetExtendedMessage("", ex));
			}

			return connected;
		}

		/// <summary>
		/// Checks that server, user and password are all non-empty; each missing item adds its own
		/// sentence to the log detail.
		/// </summary>
		private bool CheckFtpServerSettings()
		{
			var noFtpServer = string.IsNullOrEmpty(_currentGH.FTPServer);
			var noFtpUser = string.IsNullOrEmpty(_currentGH.FTPUser);
			var noFtpPassword = string.IsNullOrEmpty(_currentGH.FTPPassword);
			string errorMessage = string.Empty;
			if (noFtpServer)
			{
				errorMessage += "Kein FTP-Server eingetragen. ";
			}

			if (noFtpUser)
			{
				errorMessage += "Kein FTP-Benutzer eingetragen. ";
			}

			if (noFtpPassword)
			{
				errorMessage += "Kein FTP-Passwort eingetragen. ";
			}

			// Example: missing user and password gives false, with the detail "Kein FTP-Benutzer
			// eingetragen. Kein FTP-Passwort eingetragen. ".
			var succeeded = !noFtpServer && !noFtpUser && !noFtpPassword;

			if (!succeeded)
			{
				// Side effect: a supplier with incomplete credentials is switched off and saved,
				// so it stops being retried until someone fixes and re-enables it.
				_currentGH.Aktiv = false;
				_ghService.SaveGh(_currentGH);
				var message = "Fehler in den FTP-Lieferanten-Einstellungen für " + _currentGH.AdrKuerzel +
									"! Der Lieferant wurde deaktiviert.";
				_sysLogService.Error("FTP", message, errorMessage);
			}

			return succeeded;
		}

		/// <summary>
		/// Reports through downloadInfo rather than throwing; FileCount stays 0 when the server
		/// list is empty or nothing new was found.
		/// </summary>
		private void HandleFtpZugFerdFiles(out DownloadInfo downloadInfo)
		{
			downloadInfo = new DownloadInfo();
			downloadInfo.GH = _currentGH.AdrKuerzel;

			List<string>
				ftpDownloadFileList;
			string currentZugferdLocalDownloadDirectory = string.Empty;
			try
			{
				// Trim is called without a null check; HandleDownload only gets here after
				// CheckZugferdFtpDirectory has rejected a null directory.
				if (string.IsNullOrEmpty(_currentGH.ZugFerdDownloadDirectory.Trim()))
				{
					return;
				}

				currentZugferdLocalDownloadDirectory = GetCurrentZugferdLocalDownloadDirectory();
				ftpDownloadFileList = GetZugFerdDownloadFileListFromGH();
				if (ftpDownloadFileList == null || ftpDownloadFileList.Count <= 0) return;
				// Removes files the receipt database already records for this supplier, so a file
				// left on the server is not imported twice.
				ftpDownloadFileList = GetFileListNotDownloadedYet(ftpDownloadFileList, currentZugferdLocalDownloadDirectory);
				if (ftpDownloadFileList.Count > 0)
				{
					DownloadZugFerdFiles(ftpDownloadFileList);
				}

				downloadInfo.FileCount = ftpDownloadFileList.Count;
				if (ftpDownloadFileList.Count <= 0)
					return;
			}
			catch (Exception e)
			{
				downloadInfo.Error = "Fehler beim Zugferd FTP Download. " + e.Message;
				downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
				return;
			}

			// The copy and archive steps run even when the download is skipped by an earlier
			// return; the list below is the server listing without the files already imported,
			// and each file is handled independently so one failure does not stop the rest.
			foreach (var fileName in ftpDownloadFileList)
			{
				// Details holds the semicolon-joined names of all files in this run, e.g.
				// "a.pdf;b.pdf".
				downloadInfo.Details = string.Join(';', ftpDownloadFileList);
				var localFilenameWithPath = Path.Combine(currentZugferdLocalDownloadDirectory, fileName);

				try
				{
					// The extension is forced to ".pdf"; the listing was already filtered to names
					// ending in ".pdf".
					var targetFilenameWithGhName = Path.GetFileNameWithoutExtension(fileName) + GH_PREFIX + _currentGH.AdrKuerzel + ".pdf";
					var targetCopyFilenameWithPath =
						Path.Combine(Path.Combine(_mainDir, "Belegeingang"), targetFilenameWithGhName);
					FileEx.Copy(localFilenameWithPath, targetCopyFilenameWithPath, true);

					// Archive target is a subfolder named by today's date, e.g. "20240131", beside
					// the downloaded file; the move overwrites an existing archive copy.
					var destArchiveFilenameWithPath = Path.Combine(Path.Combine(currentZugferdLocalDownloadDirectory, DateTime.Now.ToString("yyyyMMdd")), fileName);
					FileEx.Move(localFilenameWithPath, destArchiveFilenameWithPath, true);
				}
				catch (Exception e)
				{
					downloadInfo.Error = "Fehler beim lokalen Kopieren der Zugferd Datei " + fileName + ". " + e.Message;
					downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
					continue;
				}

				try
				{
					// Server deletion is attempted only after the local copy and archive
					// succeeded; a failed copy skips it through the continue above.
					DeleteZugferdFilesOnFTPServer(new List<string>() { fileName });
				}
				catch (Exception e)
				{
					downloadInfo.Error =
						$"Fehler beim Löschen der Datei {fileName} vom FTP Server {_currentGH.AdrKuerzel}. {e.Message}";
					downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
				}
			}
		}

		/// <summary>
		/// Any failure in listing, filtering or downloading ends the whole UGL pass through the
		/// outer catch. Copy or delete failures for a single file only record an error and go on
		/// with the next file.
		/// </summary>
		private void HandleFtpUglFiles(out DownloadInfo downloadInfo)
		{
			downloadInfo = new DownloadInfo();
			downloadInfo.GH = _currentGH.AdrKuerzel;

			List<string> ftpDownloadFileList;
			string localDownloadDirectory;
			List<string> downloadFileList;

			try
			{
				if (string.IsNullOrEmpty(_currentGH.FTPDownloadDirectory.Trim()))
				{
					return;
				}

				localDownloadDirectory = GetUglLocalDownloadDirectory();
				ftpDownloadFileList = GetUglDownloadFileListFromGH();

				// Checked twice: once on the raw listing and again after PDF and already-imported
				// files are removed.
				if (NoFilesToDownload(ftpDownloadFileList)) return;
				ftpDownloadFileList = RemovePdfFilesFromUglList(ftpDownloadFileList);
				ftpDownloadFileList = GetFileListNotDownloadedYet(ftpDownloadFileList, localDownloadDirectory);

				if (NoFilesToDownload(ftpDownloadFileList)) return;
				DownloadFtpFiles(ftpDownloadFileList, localDownloadDirectory);
				downloadInfo.FileCount = ftpDownloadFileList.Count;
				// Processes every file now at the top level of the local folder, not just the
				// names just downloaded. Any file left from an earlier failed run is handled too,
				// while the dated archive subfolders are skipped.
				downloadFileList = Directory
					.GetFiles(localDownloadDirectory, "*", SearchOption.TopDirectoryOnly).ToList()
					.Select(Path.GetFileName)
					.ToList();
				downloadInfo.Details = string.Join(';', downloadFileList);

				foreach (var fileName in downloadFileList)
				{
					try
					{
						var localFilenameWithPath = Path.Combine(localDownloadDirectory, fileName);
						var fileExtension = Path.GetExtension(fileName);
						// Keeps the original extension, e.g. "order.ugl" from "ABC" becomes
						// "order_GH_ABC.ugl".
						var targetFilenameWithGhName = Path.GetFileNameWithoutExtension(fileName) + GH_PREFIX + _currentGH.AdrKuerzel + fileExtension;
						var targetCopyFilenameWithPath =
							Path.Combine(Path.Combine(_mainDir, "Belegeingang"), targetFilenameWithGhName);
						FileEx.Copy(localFilenameWithPath, targetCopyFilenameWithPath, true);

						var destArchiveFilenameWithPath = Path.Combine(Path.Combine(localDownloadDirectory, DateTime.Now.ToString("yyyyMMdd")), fileName);
						FileEx.Move(localFilenameWithPath, destArchiveFilenameWithPath, true);

						var message = $"UGL-Datei {fileName} von {_currentGH.AdrKuerzel} heruntergeladen.";
					}
					catch (Exception e)
					{
						downloadInfo.Error = $"Fehler beim kopieren der UGl-FTP-Datei {fileName} von {_currentGH}. {e.Message}";
						downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
						continue;
					}

					try
					{
						// Deletes one file at a time, so a deletion error affects only that file.
						DeleteUglFilesOnFTPServer(new List<string>() { fileName });
					}
					catch (Exception e)
					{
						downloadInfo.Error = $"Fehler beim Löschen der UGl-FTP-Datei {fileName} von {_currentGH}. {e.Message}";
						downloadInfo.Details = ExHelper.GetExtendedMessage("", e) ?? "";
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
		/// Keeps the order of the input and returns a new list. Matching is case-insensitive and on
		/// the extension only, so "a.PDF" is dropped while "pdf_list.txt" is kept.
		/// </summary>
		private List<string> RemovePdfFilesFromUglList(List<string> ftpDownloadFileList)
		{
			List<string> newList = new List<string>();
			foreach (string fileName in ftpDownloadFileList)
			{
				var extension = Path.GetExtension(fileName);
				if (!extension.ToLower().Contains("pdf"))
				{
					newList.Add(fileName);
				}
			}

			return newList;
		}

		/// <summary>
		/// Null and empty lists are treated alike, which also covers a null listing from the FTP
		/// service.
		/// </summary>
		private static bool NoFilesToDownload(List<string> ftpDownloadFileList)
		{
			if (ftpDownloadFileList == null || ftpDownloadFileList.Count <= 0) return true;
			return false;
		}

		private void DeleteUglFilesOnFTPServer(List<string> fileList)
		{
			// Deletion happens only when the setting converts to true with Convert.ToBoolean, e.g.
			// a stored "True".
			if (!Convert.ToBoolean(_settingsService.GetValue(TransferKeys.DeleteFTPFilesAfterDownload))) return;
			_ftpService.DeleteFiles(fileList, _currentGH, _currentGH.FTPDownloadDirectory);
		}

		private void DeleteZugferdFilesOnFTPServer(List<string> fileUglDataList)
		{
			if (!Convert.ToBoolean(_settingsService.GetValue(TransferKeys.DeleteFTPFilesAfterDownload))) return;
			_ftpService.DeleteFiles(fileUglDataList, _currentGH, _currentGH.ZugFerdDownloadDirectory);
		}

		/// <summary>
		/// Downloads from the supplier's UGL directory into the given local folder.
		/// </summary>
		private void DownloadFtpFiles(List<string> ftpDownloadFileList, string localDownloadDirectory)
		{
			_ftpService.DownloadFiles(ftpDownloadFileList, _currentGH.FTPDownloadDirectory, localDownloadDirectory, _currentGH);
		}

		/// <summary>
		/// Resolves the local folder again itself, so the result matches the path
		/// HandleFtpZugFerdFiles uses for copying and archiving.
		/// </summary>
		private void DownloadZugFerdFiles(List<string> ftpDownloadFileList)
		{
			string localDownloadDirectory = GetCurrentZugferdLocalDownloadDirectory();
			_ftpService.DownloadFiles(ftpDownloadFileList, _currentGH.ZugFerdDownloadDirectory, localDownloadDirectory, _currentGH);
		}

		/// <summary>
		/// Makes one database lookup per file name, keyed by file name and supplier short name; the
		/// original order is kept.
		/// </summary>
		private List<string> GetFileListNotDownloadedYet(List<string> ftpDownloadFileList,
			string downloadDirectory)
		{
			List<string> newFileList = new List<string>();
			foreach (var filename in ftpDownloadFileList)
			{
				if (!_belegDbService.CheckFileWasImportedAlready(filename, _currentGH.AdrKuerzel))
					newFileList.Add(filename);
			}

			return newFileList;
		}

		private void SetMainDirectory()
		{
			_mainDir = _settingsService.GetValue(EmKeys.DatenVerzeichnis);
		}

		/// <summary>
		/// Builds &lt;data root&gt;/Transfer/FTP/UGL/Download/&lt;supplier short name&gt; and
		/// creates it if needed, so each supplier has its own folder.
		/// </summary>
		private string GetUglLocalDownloadDirectory()
		{
			var targetDirectory = Path.Combine(_mainDir, "Transfer", "FTP", "UGL", "Download", _currentGH.AdrKuerzel);
			FileEx.EnsureDirectoryExists(targetDirectory);
			return targetDirectory;
		}

		/// <summary>
		/// Same layout as the UGL folder, with ZUGFERD in place of UGL.
		/// </summary>
		private string GetCurrentZugferdLocalDownloadDirectory()
		{
			var targetDirectory = Path.Combine(_mainDir, "Transfer", "FTP", "ZUGFERD", "Download", _currentGH.AdrKuerzel);
			FileEx.EnsureDirectoryExists(targetDirectory);
			return targetDirectory;
		}

		/// <summary>
		/// A null listing stays null through the null-conditional operator, and NoFilesToDownload
		/// treats that null as nothing to do.
		/// </summary>
		private List<string> GetUglDownloadFileListFromGH()
		{
			return _ftpService.GetFileListFromGH(_currentGH, _currentGH.FTPDownloadDirectory)
				?.Where(IsPlainFileName).ToList();
		}

		/// <summary>
		/// Accepts only bare file names, so Path.Combine with a local folder cannot leave that
		/// folder. Example: "sub/a.ugl" is rejected because GetFileName returns "a.ugl", and "."
		/// and ".." are rejected explicitly.
		/// </summary>
		private static bool IsPlainFileName(string name)
		{
			return !string.IsNullOrEmpty(name) && name != "." && name != ".."
				&& Path.GetFileName(name) == name
				&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		/// <summary>
		/// Returns null for a missing directory, which the caller treats as an empty listing.
		/// Otherwise it keeps plain names ending in ".pdf" in any letter case.
		/// </summary>
		private List<string> GetZugFerdDownloadFileListFromGH()
		{
			if (string.IsNullOrEmpty(_currentGH.ZugFerdDownloadDirectory))
			{
				return null;
			}

			return _ftpService
				.GetFileListFromGH(_currentGH, _currentGH.ZugFerdDownloadDirectory)
				.Where(s => IsPlainFileName(s) && s.ToLower().EndsWith(".pdf")).ToList();
		}

		private Encoding FromGhEncoding => EncodingHelper.GetEncoding(_currentGH.VomGHEncoding);

		private Encoding OutputEncoding =>
			EncodingHelper.GetEncoding(_settingsService.GetValue(TransferKeys.FromGhEncoding));
	}

	/// <summary>
	/// Result of one download pass for one supplier. Error and Details are overwritten by each
	/// later failure, so only the last error of a pass is reported.
	/// </summary>
	public class DownloadInfo
	{
		public string GH { get; set; }
		public string Error { get; set; }
		public string Info { get; set; }
		public string Details { get; set; }
		public int FileCount { get; set; }
	}

	/// <summary>
	/// Turns a setting value into an Encoding, accepting either a code page number or an encoding
	/// name.
	/// </summary>
	public static class EncodingHelper
	{
		public static Encoding GetEncoding(string encodingNameOrCodePageNumberAsString)
		{
			try
			{
				// A numeric string such as "1252" is used as a code page. A name such as "utf-8"
				// makes the conversion throw, which falls through to the name lookup below.
				int encodingCodePage = Convert.ToInt32(encodingNameOrCodePageNumberAsString);
				return Encoding.GetEncoding(encodingCodePage,
					new EncoderReplacementFallback("_"), new DecoderReplacementFallback("_"));
			}
			catch (Exception)
			{
				try
				{
					// Both lookups use "_" as the replacement for any character that cannot be
					// encoded or decoded.
					return Encoding.GetEncoding(encodingNameOrCodePageNumberAsString,
						new EncoderReplacementFallback("_"), new DecoderReplacementFallback("_"));
				}
				catch (Exception)
				{
					// When neither the code page nor the name resolves, UTF-8 is used instead of
					// failing.
					return Encoding.UTF8;
				}
			}
		}
	}
}
