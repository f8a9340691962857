/*
 * Imports the files found in the inbox folder under the configured data directory and turns them
 * into document records (Beleg). The inbox is scanned on each run, and every file is copied to a
 * dated temp folder and hashed with SHA-256. If a stored record already has that hash, both copies
 * of the file are deleted. PDFs with embedded ZUGFeRD XML and XML e-invoices are parsed with the
 * ZUGFeRD library; any other file is tried as UGL data. Each handler resolves the supplier from a
 * "_GH_" marker in the file name, from tax ids, or from customer and creditor numbers. It then
 * builds a Beleg, runs the cost-carrier analysis and the KWP project/order checks, saves the
 * record and moves the source into a dated archive folder. Files that can't be used go to the
 * capture folder (PDFs) or to the "Unbekannt" folder. SetDirectories must run before HandleFiles
 * because it fills every folder field, and ImportFiles keeps that order.
 */
using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Data.Types.UGL;
using EinkaufsMonitorBL.Import;
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitorBL.PDF;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Setting;
using EinkaufsMonitorBL.UGL;
using EinkaufsMonitorBL.UGL.Processor;
using EinkaufsMonitorBL.UGL.Processor.Export;
using EinkaufsMonitorBL.ZugFerd;
using SolmeRo.CommonBL.Helper;
using SolmeRo.CommonBL.Services;
using s2industries.ZUGFeRD;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace EinkaufsMonitorBL.Transfer
{
    /// <summary>
    /// The folder fields are filled by SetDirectories at the start of each run and read by all file
    /// handlers. The injected services are only read after construction.
    /// </summary>
    public class ImportFileService : IImportFileService
    {
        private readonly ISettingsService _settingsService;
        private readonly IBelegDbService _belegDbService;
        private readonly IGHService _ghService;
        private readonly IUserService _userService;
        private readonly IUglProcessService _uglProcessService;
        private readonly ISysLogService _sysLogService;
        private readonly IKwpErService _kwpErService;
        private readonly IKostentraegerAnalyserService _kostentraegerAnalyserService;
        private readonly ILieferantenService _lieferantenService;
        private readonly IMandantenService _mandantenService;
        private readonly IKwpBestellungAbgleichService _bestellungAbgleichService;

        private string _mainDir;
        private string _eingangDir;
        private string _erfassungDir;
        private string _uglDir;
        private string _zugferdDir;
        private string _fehlerDir;
        private string _archivDir;
        /// <summary>
        /// Marker in file names that separates the original base name from a supplier address
        /// abbreviation. For example, "R123_GH_ABC.pdf" names supplier "ABC", and its original name
        /// is taken as "R123.pdf".
        /// </summary>
        private const string GH_PREFIX = "_GH_";

        /// <summary>
        /// Category tag passed with every log entry written by this class.
        /// </summary>
        const string IMPORT = "IMPORT";

        public ImportFileService(ISettingsService settingsService, IBelegDbService belegDbService, IGHService ghService, IUserService userService, IUglProcessService uglProcessService, ISysLogService sysLogService, IKwpErService kwpErService, IKostentraegerAnalyserService kostentraegerAnalyserService, ILieferantenService lieferantenService, IMandantenService mandantenService, IKwpBestellungAbgleichService bestellungAbgleichService)
        {
            _settingsService = settingsService;
            _belegDbService = belegDbService;
            _ghService = ghService;
            _userService = userService;
            _uglProcessService = uglProcessService;
            _sysLogService = sysLogService;
            _kwpErService = kwpErService;
            _kostentraegerAnalyserService = kostentraegerAnalyserService;
            _lieferantenService = lieferantenService;
            _mandantenService = mandantenService;
            _bestellungAbgleichService = bestellungAbgleichService;
        }

        /// <summary>
        /// Entry point for one import run. An exception from folder setup or from listing the inbox
        /// is logged here and not rethrown. Errors for a single file are caught inside HandleFiles,
        /// so one bad file doesn't stop the rest.
        /// </summary>
        public void ImportFiles()
        {
            try
            {
                // The folders follow DatenVerzeichnis as it is when the import runs.
                SetDirectories();
                HandleFiles();
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT, "Unerwarteter Fehler beim Datei-Import!", ExHelper.GetExtendedMessage("", ex));
            }
        }

        /// <summary>
        /// Back-fills supplier data on stored invoices that have none. The supplier list is loaded
        /// once, and each invoice's VAT id is compared with whitespace removed, e.g. "DE 123 456"
        /// becomes "DE123456". The compared value is the info's UsStId as stored. The first match
        /// wins and the invoice is saved. Invoices without a match are left unchanged.
        /// </summary>
        public void AssignRechnungWithoutLieferant()
        {
            var lieferanteninfos = _lieferantenService.GetLieferantenInfos();

            foreach (var rechnung in _belegDbService.GetRechnungWithoutLieferant())
            {
                var li = lieferanteninfos.FirstOrDefault(gi => gi.UsStId == Regex.Replace(rechnung.LieferantUsStId, @"\s+", ""));
                if (li != null)
                {
                    rechnung.LieferantAdressKuerzel = li.AdrKuerzel;
                    rechnung.LieferantKatalogName = li.KatalogName;
                    rechnung.LieferantenNummer = li.KreditorenNummer;
                    _sysLogService.Debug(IMPORT, $"Rechnung {rechnung.BelegNummer} dem Lieferanten {li.AdrKuerzel} zugeordnet.", "");
                    _belegDbService.SaveBelegToDB(rechnung, false);
                }
            }
        }

        /// <summary>
        /// Only top-level files are listed. Because the "Unbekannt" folder lies inside the inbox,
        /// files moved there are not picked up again on the next run.
        /// </summary>
        private void HandleFiles()
        {
            var fileNames = System.IO.Directory.GetFiles(_eingangDir, "*", System.IO.SearchOption.TopDirectoryOnly).ToList();
            if (fileNames.Count > 0)
            {
                // Logs one summary per run with all file names joined by ';'. When a client is
                // active its id is prefixed, e.g. "[01] 3 Dateien im Belegeingang.".
                var filesString = string.Join(';', fileNames.Select(fp => System.IO.Path.GetFileName(fp)).ToList());
                var mid = _mandantenService.CurrentMandant?.MandantenId;
                var midPrefix = string.IsNullOrEmpty(mid) ? string.Empty : $"[{mid}] ";
                var message = $"{midPrefix}{fileNames.Count} Dateien im Belegeingang.";
                _sysLogService.Info(IMPORT, message, filesString);
            }

            foreach (var file in fileNames)
            {
                try
                {
                    // The handlers work on a copy in %TEMP%/EM/<day>, overwriting an older copy of
                    // the same name. The inbox file is only moved or deleted once the outcome for
                    // that file is known.
                    var tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "EM", $"{System.DateTime.Now:yyyy-MM-dd}");
                    var tempFileName = System.IO.Path.GetFileName(file);
                    var tempFilePath = System.IO.Path.Combine(tempDir, tempFileName);
                    FileEx.Copy(file, tempFilePath, true);

                    // If the copy is missing, the inbox file stays untouched and is tried again on
                    // the next run.
                    if (!FileEx.Exists(tempFilePath))
                    {
                        _sysLogService.Error(IMPORT, $"Datei {file} konnte nicht in das temporäre Verzeichnis kopiert werden!", "");
                        continue;
                    }

                    // The duplicate check goes by content, not by name. A renamed resend of a
                    // stored file has the same hash, so both the temp copy and the inbox file are
                    // deleted.
                    using var sha256 = SHA256.Create();
                    var byteArray = System.IO.File.ReadAllBytes(tempFilePath);
                    var hashByteArray = sha256.ComputeHash(byteArray);
                    if (_belegDbService.IsBelegWithFileHashInDb(hashByteArray))
                    {
                        _sysLogService.Debug(IMPORT, $"Die Datei '{file}'ist bereits in der DB vorhanden und wird ignoriert.", "");
                        FileEx.Delete(tempFilePath);
                        FileEx.Delete(file);
                        continue;
                    }

                    // Dispatch is by extension, compared in lower case, so ".PDF" and ".Xml" match
                    // too. Files with any other extension, or none, go to the UGL handler.
                    var extension = System.IO.Path.GetExtension(tempFilePath);
                    if (!string.IsNullOrEmpty(extension) && extension.ToLower() == ".pdf")
                    {
                        HandlePdfFile(file, tempFilePath);
                    }
                    else if (!string.IsNullOrEmpty(extension) && extension.ToLower() == ".xml")
                    {
                        HandleXRechnung(file, tempFilePath);
                    }
                    else
                    {
                        // False covers every case where the UGL handler doesn't import the file,
                        // including unreadable files, UGL invoices and duplicates. All of them end
                        // up in "Unbekannt", overwriting a file of the same name there.
                        var success = HandleUglFile(file, tempFilePath);
                        if (!success)
                        {
                            _sysLogService.Info(IMPORT, $"Die Datei {System.IO.Path.GetFileName(file)} wird nicht importiert und verschoben nach {_fehlerDir}.", "");
                            var fehlerPath = System.IO.Path.Combine(_fehlerDir, System.IO.Path.GetFileName(file));
                            FileEx.Move(tempFilePath, fehlerPath, true);
                            FileEx.Delete(file);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // After logging, the loop continues with the next file. Whatever the handler
                    // had not yet moved or deleted stays where it is for the next run.
                    _sysLogService.Error(IMPORT, $"Fehler bei Datei-Import: {file}!", ExHelper.GetExtendedMessage("", ex));
                }
            }
        }

        /// <summary>
        /// Imports an XML e-invoice. Any exception not caught by the inner blocks lands in the
        /// outer catch, which moves the temp copy to "Unbekannt" and deletes the inbox file. That
        /// includes a failed parse, a failed supplier duplicate lookup and a failed first save.
        /// </summary>
        private void HandleXRechnung(string filePath, string tempFilePath)
        {
            try
            {
                var fileName = System.IO.Path.GetFileName(filePath);

                InvoiceDescriptor invoice;
                // The raw XML is kept in memory for the PDF visualisation later on. Load moves the
                // file stream's position, so it is rewound to the start before copying, otherwise
                // the copy would be empty or partial.
                var stream = new MemoryStream();
                using (var fileStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read))
                {
                    invoice = InvoiceDescriptor.Load(fileStream);
                    fileStream.Seek(0, SeekOrigin.Begin);
                    fileStream.CopyTo(stream);
                }

                _sysLogService.Debug(IMPORT, $"Datei {fileName} enthält Daten, automatischer Import.", "");

                // The supplier may be null. The duplicate check by supplier abbreviation and
                // document number only runs when a supplier was found, and on a match the inbox
                // file is archived without a new record.
                var gh = GetGh(invoice, fileName);
                var beleg = Data.HT.FromZugferd.Get(invoice, gh);

                var belegNummer = beleg.BelegNummer;
                if (gh != null)
                {
                    var belegImDb = _belegDbService.GetRechnungFromLieferant(gh.AdrKuerzel, belegNummer);
                    if (belegImDb != null)
                    {
                        MoveFileToArchivDir(filePath);
                        _sysLogService.Debug(IMPORT, $"Die XRechnung-Datei {fileName} von {gh.AdrKuerzel}, R-Nr:{belegNummer} ist bereits in der DB vorhanden und wird nicht erneut importiert!", "");
                        return;
                    }
                }

                // Everything from the first marker up to the extension is dropped.
                // "R123_GH_ABC.xml" gives "R123.xml"; a name without a marker stays as it is.
                var dateinameOriginal = fileName;
                if (fileName.Contains(GH_PREFIX))
                {
                    var extension = System.IO.Path.GetExtension(fileName);
                    var index = fileName.IndexOf(GH_PREFIX);
                    dateinameOriginal = fileName.Substring(0, index) + extension;
                }
                beleg.DateiNameOriginal = dateinameOriginal;

                // The stored name gets the marker and the supplier abbreviation, always with
                // ".pdf" as extension. For example, "inv.xml" with supplier "ABC" becomes
                // "inv_GH_ABC.pdf". A name that already has a marker, or has no known supplier,
                // stays as it is.
                var dateiName = fileName;
                if (!fileName.Contains(GH_PREFIX) && gh != null)
                {
                    dateiName = System.IO.Path.GetFileNameWithoutExtension(fileName) + GH_PREFIX + gh.AdrKuerzel + ".pdf";
                }
                beleg.EingangStatus = 1;
                // The record is saved before the file and cost-centre data are attached, with the
                // hash of the received file, so the inbox's hash check knows it from the first
                // save on. The saves after the PDF step then carry those additions.
                var byteArray = System.IO.File.ReadAllBytes(filePath);
                beleg.FileHash = SHA256.HashData(byteArray);
                _belegDbService.SaveBelegToDB(beleg, true);

                // Cost-carrier errors are logged at Info level and don't stop the import. The KWP
                // project/order check only runs when HandleKostentraegerAnalyseResult returns
                // true.
                try
                {
                    beleg.SetDatei(byteArray, "XRechnung", dateinameOriginal, dateiName);
                    _kostentraegerAnalyserService.AnalyzeZugferd(beleg);
                    if (_kostentraegerAnalyserService.HandleKostentraegerAnalyseResult(beleg))
                    _kwpErService.CheckProjektBestellNr(beleg);
                }
                catch (System.Exception ex)
                {
                    _sysLogService.Info(IMPORT,"Fehler beim erweiterten Ermitteln der Kostenträger", ExHelper.GetExtendedMessage("", ex));
                }

                try
                {
                    // A readable PDF is built from the record and the XML copy. Only a non-empty
                    // result is attached, as a second file with ".pdf" appended to both names, and
                    // saved. If building the PDF throws, the record is still saved without the
                    // PDF, so the additions made above are kept.
                    var pdfStream = PdfFromBeleg.CreatePdfFromBeleg(beleg, stream, "xrechnung.xml");
                    if (pdfStream.Length > 0)
                    {
                        using var memoryStream = new System.IO.MemoryStream();
                        pdfStream.CopyTo(memoryStream);
                        beleg.SetDatei(memoryStream.ToArray(), "XRechnung_PDF", beleg.DateiNameOriginal + ".pdf", beleg.DateiNameNeu + ".pdf", true);
                        _belegDbService.SaveBelegToDB(beleg, true);
                    }
                }
                catch (System.Exception ex)
                {
                    _sysLogService.Info(IMPORT, "Fehler beim Erzeugen der Belegdatenvisualisierung (PDF) für XRechnung", ExHelper.GetExtendedMessage("", ex));
                    _belegDbService.SaveBelegToDB(beleg, true);
                }

                try
                {
                    // An archive failure is only logged. The saved record carries the file's hash,
                    // so the file left in the inbox is recognised as a duplicate on the next run
                    // and deleted.
                    MoveFileToArchivDir(filePath);
                }
                catch (System.Exception ex)
                {
                    _sysLogService.Info(IMPORT, "Fehler beim Verschieben XRechnung-Datei ins Archiv Verzeichnis", ExHelper.GetExtendedMessage("", ex));
                }
            }
            catch (System.Exception)
            {
                // The file name is kept in "Unbekannt", and FileEx.Move is called with overwrite,
                // so an earlier file of the same name there is replaced.
                _sysLogService.Info(IMPORT, $"Die Datei {System.IO.Path.GetFileName(filePath)} wird nicht importiert und verschoben nach {_fehlerDir}.", "");
                var fehlerPath = System.IO.Path.Combine(_fehlerDir, System.IO.Path.GetFileName(filePath));
                FileEx.Move(tempFilePath, fehlerPath, true);
                FileEx.Delete(filePath);
            }
        }

        /// <summary>
        /// Runs the UGL pipeline and returns true only once the record is saved and the inbox file
        /// is archived. The supplier is looked up from the file name before reading, because it
        /// decides the text encoding. Otherwise it comes from the header numbers after parsing.
        /// Every false return makes HandleFiles move the file to "Unbekannt", while a failed save
        /// rethrows to HandleFiles' catch.
        /// </summary>
        private bool HandleUglFile(string filePath, string tempFilePath)
        {
            var fileName = System.IO.Path.GetFileName(tempFilePath);

            // Den Großhändler aus dem Dateinamen ermitteln
            var gh = GetGhFromFilename(fileName);

            // Dateizeilen lesen
            if (!TryLoadFileLines(tempFilePath, gh, fileName, out var lines))
                return false;

            // Die UGL Daten auslesen und im UGL-Objekt ablegen
            var uglData = TryGetUglDatenFromLines(fileName, lines);
            if (uglData == null)
                return false;

            // Prüfen, ob die UGL-Datei vom Typ Rechnung ist, dann nicht importieren
            if (!CheckIsUglRechnung(uglData))
                return false;

            // Gh von den Kunden/Kreditoren Nr. ermitteln, wenn nicht über den Dateinamen ermittelt
            if (gh == null)
            {
                if (!TryGetGhFromUglData(uglData, out gh, fileName))
                    return false;
            }

            // Beleg-Datensatz anlegen
            Data.Types.HT.Beleg? beleg;
            try
            {
                // This mutates uglData with supplier fields that CopyAndRenameUgl reads later, so
                // it must run before the rename.
                beleg = GetBelegFromUglDaten(tempFilePath, uglData, gh, fileName);
                if (beleg == null)
                    return false;
            }
            catch (System.Exception)
            {
                return false;
            }

            // check DuplicateBeleg in Datenbank
            try
            {
                // Duplicates are matched by supplier abbreviation, document kind and process
                // number. A failed lookup is treated like a duplicate and the file is not
                // imported.
                var belegImDb = _belegDbService.GetBelegFromLieferant(gh.AdrKuerzel, beleg.BelegArt, beleg.VorgangsNummer);
                if (belegImDb != null)
                {
                    _sysLogService.Debug(IMPORT, $"Der UGL Beleg aus Datei {fileName} mit Vorgangsnummer {beleg.VorgangsNummer}, Belegart:{beleg.BelegArt} von {gh.AdrKuerzel} ist bereits in der Datenbank vorhanden und wird nicht erneut importiert.", "");
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT, "Fehler bei UGL-Datei Überprüfung in Datenbank.", ExHelper.GetExtendedMessage("", ex));
                return false;
            }

            // Datei kopieren und umbenennen
            try
            {
                // Sets DateiNameNeu, which the catch around the save below uses to remove the
                // written UGL file, so this step must come before the save.
                CopyAndRenameUgl(beleg, lines, uglData);
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT, "Fehler bei UGL-Datei-Veredlung.", ExHelper.GetExtendedMessage("", ex));
                return false;
            }

            // UGL-Projekt- und Bestellnummer analysieren
            try
            {
                // Analysis and checks are chained. The KWP check needs a successful cost-carrier
                // result, and the automatic matching needs a successful KWP check. Exceptions are
                // logged and the import still goes on to the save.
                _kostentraegerAnalyserService.AnalyzeUgl(beleg);
                if (_kostentraegerAnalyserService.HandleKostentraegerAnalyseResult(beleg))
                {
                    _sysLogService.Debug(IMPORT, $"Kostenträgeranalyse erfolgreich für Beleg {beleg.VorgangsNummer}", "");
                    // Projekt- und Bestellnummerüberprüfung
                    if (_kwpErService.CheckProjektBestellNr(beleg))
                    {
                        _sysLogService.Debug(IMPORT, $"KWP Projektüberprüfung erfolgreich für Beleg {beleg.VorgangsNummer}", "");

                        // Auto-Abgleich nach Import (A3): Bestell-Pos <-> UGL-Pos neutral gegenüberstellen
                        TryAutoAbgleich(beleg);
                    }
                    else
                    {
                        _sysLogService.Debug(IMPORT, $"KWP Projektüberprüfung nicht erfolgreich für Beleg {beleg.VorgangsNummer}", "");
                    }
                }
                else
                {
                    _sysLogService.Debug(IMPORT, $"Kostenträgeranalyse nicht erfolgreich für Beleg {beleg.VorgangsNummer}", "");
                }
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT, "Fehler bei Kostenträgeranalyse UGL", ExHelper.GetExtendedMessage("", ex));
            }
                
            // Save first, then archive, then drop the temp copy. If the save throws, the UGL copy
            // is removed and the inbox file stays for the next run.
            try
            {
                _belegDbService.SaveBelegToDB(beleg, true);
            }
            catch (System.Exception)
            {
                FileEx.Delete(System.IO.Path.Combine(_uglDir, beleg.DateiNameNeu));
                throw;
            }
            MoveFileToArchivDir(filePath);
            FileEx.Delete(tempFilePath);

            return true;
        }

        /// <summary>
        /// Copies the supplier's catalogue name and abbreviation into uglDaten and marks it as
        /// coming from a supplier, then builds the record. The raw temp file is attached as "UGL"
        /// with an empty new name, which CopyAndRenameUgl fills in later.
        /// </summary>
        private Data.Types.HT.Beleg? GetBelegFromUglDaten(string tempFilePath, UglDaten uglDaten, Data.Types.Grosshaendler? gh, string fileName)
        {
            // Werte die für HT Ablage noch nicht vorhanden sind setzen
            uglDaten.GHKatalogName = gh.KatalogName;
            uglDaten.GHAdrKuerzel = gh.AdrKuerzel;
            uglDaten.VomGH = true;

            var beleg = FromUGL.Get(uglDaten, gh);
            if (beleg == null)
            {
                _sysLogService.Error(IMPORT, $"Beleg-Daten konnten nicht aus den UGL-Daten der Datei '{fileName}' erzeugt werden.", "");
                return null;
            }

            // Same marker stripping as in the other handlers, e.g. "L9_GH_ABC.ugl" gives "L9.ugl".
            var dateinameOriginal = fileName;
            if (fileName.Contains(GH_PREFIX))
            {
                var extension = System.IO.Path.GetExtension(fileName);
                var index = fileName.IndexOf(GH_PREFIX);
                dateinameOriginal = fileName.Substring(0, index) + extension;                
            }
            beleg.DateiNameOriginal = dateinameOriginal;
            beleg.LieferantAdressKuerzel = gh.AdrKuerzel;

            var uglDateiData = System.IO.File.ReadAllBytes(tempFilePath);
            beleg.SetDatei(uglDateiData, "UGL", dateinameOriginal, "");

            return beleg;
        }

        /// <summary>
        /// Builds the target name from project number, request kind, supplier, order text, process
        /// number and process date. Each part is followed by '_' except the date. For example,
        /// project "P12345", kind "AB", supplier "ABC", text "Halle 3", number "4711" and no date
        /// give "P12345_AB_ABC_Halle 3_4711_.ugl". A null text adds only its separator.
        /// </summary>
        private void CopyAndRenameUgl(Data.Types.HT.Beleg beleg, string[] lines, UglDaten uglData)
        {
            // Ziel: Dateiname, dient als Archivdatei und Hot-Folder Datei

            var ghAdrKuerzel = uglData.GHAdrKuerzel;
            var projektNummer = uglData.ProjektNummer;
            var anfragenart = uglData.Anfrageart;

            var vorgangsDatum = string.Empty;
            var auftragsText = string.Empty;
            var addTitel = true;

            // Project numbers shorter than 3 characters are left out, and longer ones are cut to
            // at most 20 characters.
            if (projektNummer.Length < 3) projektNummer = string.Empty;

            // maximal 20 Stellen
            projektNummer = projektNummer.Substring(0, Math.Min(projektNummer.Length, 20));

            // Only the first header record supplies the date and the order text.
            if (uglData.Kopfdaten != null && uglData.Kopfdaten.Count > 0)
            {
                var kopf = uglData.Kopfdaten.FirstOrDefault();
                vorgangsDatum = kopf?.VorgangsDatum;
                auftragsText = kopf?.Kundenauftragstext;
            }

            var newUglFileName = string.Empty;
            if (!string.IsNullOrEmpty(projektNummer))
            {
                newUglFileName = projektNummer + "_";
            }

            newUglFileName = newUglFileName + anfragenart + "_" + ghAdrKuerzel + "_";
            if (addTitel)
            {
                newUglFileName = newUglFileName + auftragsText + "_";
            }
            if (!string.IsNullOrEmpty(uglData.VorgangsNummer))
            {
                newUglFileName = newUglFileName + uglData.VorgangsNummer + "_";
            }
            if (!string.IsNullOrEmpty(vorgangsDatum))
            {
                newUglFileName += vorgangsDatum;
            }
            newUglFileName = RemoveNotAllowedCharsForFilename(newUglFileName);
            newUglFileName += ".ugl";

            // Kopieren des Ergebnisses
            string hotfolderDirName = _uglDir;

            // Wenn die Datei bereits vorhanden ist Eindeutigkeit herstellen
            var newFilename = System.IO.Path.Combine(hotfolderDirName, newUglFileName);
            // On a name clash, a 6-hex-digit suffix from a new GUID is tried, e.g. "X.ugl" becomes
            // "X_3fa9c1.ugl". Up to sixteen suffixed names are tested before UglServiceException
            // is thrown, which HandleUglFile turns into a false result.
            int i = 0;
            while (FileEx.Exists(newFilename))
            {
                string guid = System.Guid.NewGuid().ToString("N").Substring(0, 6);
                string newBasename = System.IO.Path.GetFileNameWithoutExtension(newUglFileName);
                string newExtension = System.IO.Path.GetExtension(newUglFileName);
                newFilename = System.IO.Path.Combine(hotfolderDirName, newBasename + "_" + guid + newExtension);
                if (i++ > 15)
                {
                    throw new UglServiceException($"Neuer Dateiname für {beleg.DateiNameOriginal} von {beleg.LieferantAdressKuerzel} konnte nicht erzeugt werden!", null);
                }
            }

            // Data of a version above 4.0 is set down to 4.0 before FixErrors and Export. The file
            // written is the re-exported data in OutputEncoding, not the lines read from the
            // inbox.
            if (uglData.UglVersion > new System.Version("4.0"))
            {
                Tools.SetUglVersion(new System.Version("4.0"), uglData);
            }

            UglExport.FixErrors(uglData);
            var neueLines = UglExport.Export(uglData);

            FileEx.WriteAllLines(newFilename, neueLines, OutputEncoding);
            beleg.DateiNameNeu = System.IO.Path.GetFileName(newFilename);

            string message = "UGL-Datei " + beleg.DateiNameOriginal + " kopiert nach " + newFilename;
            _sysLogService.Debug(IMPORT, message, "");
        }

        /// <summary>
        /// Each listed character is replaced by '_', e.g. "A/B.C" becomes "A_B_C". The ".ugl"
        /// extension is added after this call, so its dot is kept.
        /// </summary>
        private string RemoveNotAllowedCharsForFilename(string fileName)
        {
            char[] notAllowed = new char[] { ',', '.', '/', '\\', '*', '+', '?', '%', '&', '#', '|', '<', '>', '^', '°', ':', '"' };
            var replaceWith = '_';

            var newFileName = fileName;
            foreach (var c in notAllowed)
            {
                newFileName = newFileName.Replace(c, replaceWith);
            }
            return newFileName;
        }

        /// <summary>
        /// Reads the customer and supplier numbers from the first header record. A supplier found
        /// by customer number wins over one found by creditor number. If neither gives a match, gh
        /// stays null, an Info entry is logged and false is returned.
        /// </summary>
        private bool TryGetGhFromUglData(UglDaten uglDaten, out Data.Types.Grosshaendler gh, string fileName)
        {
            gh = null;

            var lieferantenNr = uglDaten.Kopfdaten[0].LieferantenNr;
            var kundenNr = uglDaten.Kopfdaten[0].KundenNr;

            if (!string.IsNullOrEmpty(kundenNr))
            {
                var gh2 = _ghService.GetGhByKundenNr(kundenNr);
                if (gh2 != null)
                {
                    gh = gh2;
                    return true;
                }
            }
            if (!string.IsNullOrEmpty(lieferantenNr))
            {
                var gh3 = _ghService.GetGhByKreditorNr(lieferantenNr);
                if (gh3 != null)
                {
                    gh = gh3;
                    return true;
                }
            }

            var msg = "Für die UGL-Datei " + fileName + " konnte kein Lieferant ermittelt werden, kein Import!";
            _sysLogService.Info(IMPORT, msg, "");

            return false;
        }

        /// <summary>
        /// Auto-Abgleich beim Import (A3, User-Wunsch): gleicht Bestell-Positionen
        /// und UGL-Positionen direkt beim Import neutral gegeneinander ab. Schreibt
        /// KEINE Freigabe (FreigabeJn/-Wer), setzt nur AbgleichStatus pro UGL-Position
        /// und den Header-Status am Beleg. Fehler im Abgleich dürfen den Import nie
        /// abbrechen (try/catch).
        /// </summary>
        private void TryAutoAbgleich(Data.Types.HT.Beleg beleg)
        {
            // Without an order number there is nothing to match, and a null record is skipped the
            // same way.
            if (string.IsNullOrWhiteSpace(beleg?.BestellNummer))
                return;

            try
            {
                var result = _bestellungAbgleichService.Abgleichen(beleg);

                // je UGL-Position Status + zugeordnete Best-Position-Kennung speichern
                // (kein FreigabeJn/-Wer — neutraler Initial-Abgleich)
                foreach (var e in result.Eintraege)
                {
                    // Entries without a UGL position are ignored. A UGL position without a matched
                    // order position gets an empty BestKey.
                    if (e.UglPosition != null)
                    {
                        e.UglPosition.AbgleichStatus = e.Status;
                        e.UglPosition.BestKey = e.BestellPosition?.BestKey ?? string.Empty;
                    }
                }

                // The abbreviation is empty when there is no user service or no current user.
                var userAbbr = _userService?.CurrentUser?.Abbreviation ?? string.Empty;
                beleg.SetAbgleichStatus(result.HeaderStatus, result.Hinweis ?? string.Empty, userAbbr);

                _sysLogService.Debug(IMPORT,
                    $"Auto-Abgleich beim Import {beleg.VorgangsNummer} / Best {beleg.BestellNummer}: " +
                    $"HeaderStatus={result.HeaderStatus}, Eintraege={result.Eintraege.Count}", "");
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT, "Fehler beim Auto-Abgleich des UGL-Imports " + beleg.VorgangsNummer,
                    ExHelper.GetExtendedMessage("", ex));
            }
        }

        /// <summary>
        /// Returns true when the file may be imported. A file without invoice data always passes.
        /// With invoice data, only kinds "LS" and "LF" pass, and their kind is copied into the
        /// first header record; any other kind is logged and rejected.
        /// </summary>
        private bool CheckIsUglRechnung(UglDaten uglDaten)
        {
            if (uglDaten.Rechnungsdaten != null)
            {
                if (uglDaten.Anfrageart == "LS" || uglDaten.Anfrageart == "LF")
                {
                    uglDaten.Kopfdaten[0].AnfrageArt = uglDaten.Anfrageart; // fix UGL Datei, wg. falschem Lieferant
                }
                else
                {
                    _sysLogService.Info(IMPORT, "UGL-Rechnung erkannt, kein Import!", "");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A parse exception is logged at Debug level and returned as null, which HandleUglFile
        /// reads as "not a UGL file".
        /// </summary>
        private UglDaten TryGetUglDatenFromLines(string fileName, string[] lines)
        {
            UglDaten uglDaten;
            try
            {
                uglDaten = _uglProcessService.GetUglDataFromFile(fileName, lines);
            }
            catch (System.Exception ex)
            {
                _sysLogService.Debug(IMPORT, $"Die Datei {fileName} ist keine gültige UGL-Datei.", ExHelper.GetExtendedMessage("", ex));
                return null;
            }

            return uglDaten;
        }

        /// <summary>
        /// On a read error, lines stays null, the error is logged at Debug level and false is
        /// returned. Otherwise the lines come back with control characters replaced.
        /// </summary>
        private bool TryLoadFileLines(string tempFilePath, Data.Types.Grosshaendler? gh, string fileName, out string[] lines)
        {
            lines = null;

            try
            {
                // The supplier's own encoding is used when the file name names a supplier;
                // otherwise the InputEncoding setting is used.
                var enc = gh != null ? FromGhEncoding(gh) : InputEncoding;

                lines = FileEx.ReadAllLines(tempFilePath, enc);
                lines = ReplaceBadCharacters(lines);
            }
            catch (System.Exception ex)
            {
                var msg = $"Die Datei {fileName} konnte nicht geladen werden.";
                _sysLogService.Debug(IMPORT, msg, ExHelper.GetExtendedMessage("", ex));
                return false;
            }

            return true;
        }

        /// <summary>
        /// A PDF whose embedded XML can't be extracted, or whose ZUGFeRD import throws, goes to the
        /// capture folder for manual entry. After a successful import the inbox file is archived,
        /// and an archive error is only logged.
        /// </summary>
        private void HandlePdfFile(string filePath, string tempFilePath)
        {
            System.IO.Stream xmlStream;
            try
            {
                xmlStream = PDFtoXML.GetXmlStream(tempFilePath);
                if (xmlStream == null)
                    throw new System.Exception("Keine Stream-Daten!");
            }
            catch (System.Exception)
            {
                MoveFileToErfassung(tempFilePath, filePath);
                return;
            }

            try
            {
                ImportZugferd(tempFilePath, xmlStream);
            }
            catch (System.Exception ex)
            {
                var originalFileName = System.IO.Path.GetFileName(filePath);
                _sysLogService.Error(IMPORT, $"Unerwarteter Fehler beim ZUGFeRD-Import der Datei {originalFileName}", ExHelper.GetExtendedMessage("", ex));
                MoveFileToErfassung(tempFilePath, filePath);
                return;
            }

            try
            {
                MoveFileToArchivDir(filePath);
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT, "Fehler beim Verschieben ZUGFeRD-Datei ins Archiv Verzeichnis", ExHelper.GetExtendedMessage("", ex));
            }
        }

        /// <summary>
        /// If a file of the same name already exists in the capture folder, both files are compared
        /// by SHA-256. Equal content means both copies of the new file are deleted. Different
        /// content gets a time suffix, e.g. "scan.pdf" becomes "scan_yyyy-MM-dd_hh-mm-ss.pdf"
        /// filled with the current time. A failed move is logged and leaves the files where they
        /// are.
        /// </summary>
        private void MoveFileToErfassung(string tempFilePath, string filePath)
        {
            var fileName = System.IO.Path.GetFileName(tempFilePath);
            var erfassungsFilePath = System.IO.Path.Combine(_erfassungDir, fileName);

            // Wenn die Datei bereits vorhanden ist Eindeutigkeit herstellen
            if (System.IO.File.Exists(erfassungsFilePath))
            {
                var newByteArray = System.IO.File.ReadAllBytes(erfassungsFilePath);
                var tempByteArray = System.IO.File.ReadAllBytes(tempFilePath);
                using var sha256 = SHA256.Create();
                var byteArray = sha256.ComputeHash(newByteArray);
                var hash = sha256.ComputeHash(tempByteArray);
                if (byteArray.SequenceEqual(hash))
                {
                    FileEx.Delete(filePath);
                    FileEx.Delete(tempFilePath);
                    _sysLogService.Error(IMPORT, $"PDF-Datei {fileName} ist bereits in der Belegerfassung vorhanden und wird gelöscht.", "");
                    return;
                }

                var extension = System.IO.Path.GetExtension(fileName);
                var fileBase = System.IO.Path.GetFileNameWithoutExtension(fileName);
                erfassungsFilePath = System.IO.Path.Combine(_erfassungDir, $"{fileBase}_{System.DateTime.Now:yyyy-MM-dd_hh-mm-ss}{extension}");
            }

            try
            {
                FileEx.Move(tempFilePath, erfassungsFilePath, true);
                FileEx.Delete(filePath);
                _sysLogService.Info(IMPORT, $"PDF-Datei {fileName} enthält keine gültigen ZUGFeRD Daten, verschoben zur Belegerfassung.", "");
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT, $"Fehler beim Verschieben/Löschen der Datei {fileName}", ExHelper.GetExtendedMessage("", ex));
            }
        }

        /// <summary>
        /// Target is Archiv/&lt;yyyyMMdd&gt;/&lt;name&gt;, overwriting a file of the same name from
        /// the same day.
        /// </summary>
        private void MoveFileToArchivDir(string filePath)
        {
            var originalFileName = System.IO.Path.GetFileName(filePath);
            var archivTargetFilePath = System.IO.Path.Combine(_archivDir, $"{System.DateTime.Now:yyyyMMdd}", originalFileName);
            FileEx.Move(filePath, archivTargetFilePath, true);
        }

        /// <summary>
        /// HandlePdfFile passes the temp copy as filePath, so the attached bytes and the archive
        /// move on duplicates use that copy. Any exception thrown here sends the PDF to the capture
        /// folder.
        /// </summary>
        private void ImportZugferd(string filePath, System.IO.Stream stream)
        {
            var fileName = System.IO.Path.GetFileName(filePath);

            // Eingangsrechnung anlegen
            InvoiceDescriptor invoice;
            // The extracted stream goes through FromZugferd.FixZugferdXml before the library
            // parses it.
            var fStream = EinkaufsMonitorBL.Data.HT.FromZugferd.FixZugferdXml(stream);
            invoice = InvoiceDescriptor.Load(fStream);

            // Lieferant ermitteln
            var gh = GetGh(invoice, fileName);

            // Beleg-Datensatz anlegen
            EinkaufsMonitorBL.Data.Types.HT.Beleg? beleg;
            beleg = EinkaufsMonitorBL.Data.HT.FromZugferd.Get(invoice, gh);

            if (beleg == null)
            {
                throw new System.Exception("Die Beleg-Daten konnten nicht aus der Zugferd-Datei ausgelesen werden!");
            }

            // Prüfung Belegnummer/Datum
            if (string.IsNullOrEmpty(beleg.BelegNummer.Trim()) || beleg.BelegDatum < new System.DateTime(2020, 01, 01))
            {
                throw new System.Exception("Beleg-Nummer oder Beleg-Datum nicht korrekt aus Zugferd-Datei ausgelesen!");
            }

            // The supplier master supplies the payment terms when the setting says so, or when the
            // data has no due date. The Debug note is written only in the second case. With the
            // setting on, the supplier master is used even when a due date is present.
            var zahlungskonditionenHerkunft = _settingsService.GetValue(EmKeys.ZahlungskonditionenHerkunft, "");
            // wenn keine Fälligkeit ermittelt werden konnte, bzw. eingestellt ist dass der Lieferantenstamm als Quelle genutzt werden soll
            if (zahlungskonditionenHerkunft.Equals(EmKeys.ZahlungskonditionLieferant) || !beleg.FaelligkeitsDatum.HasValue)
            {
                if (!zahlungskonditionenHerkunft.Equals(EmKeys.ZahlungskonditionLieferant) && !beleg.FaelligkeitsDatum.HasValue)
                {
                    var msg = $"Für den Beleg {beleg.BelegNummer} von {beleg.LieferantName1} konnte das Nettozahlungsziel nicht aus den Zugferd-Daten ermittelt werden!\r\n" +
                        $"Alternativ wird die Ermittlung der Zahlungsziele aus dem KWP-Lieferantenstamm versucht.";
                    _sysLogService.Debug(IMPORT, msg, "");
                }
                Zahlungskonditionen.ZkAusLieferantenstamm(beleg, _lieferantenService);
            }

            _sysLogService.Debug(IMPORT, $"Datei {fileName} enthält Daten, automatischer Import.", "");

            var belegNummer = beleg.BelegNummer;
            var dateinameOriginal = fileName;
            if (fileName.Contains(GH_PREFIX))
            {
                var extension = System.IO.Path.GetExtension(fileName);
                var index = fileName.IndexOf(GH_PREFIX);
                dateinameOriginal = fileName.Substring(0, index) + extension;
            }
            beleg.DateiNameOriginal = dateinameOriginal;

            var dateiName = fileName;
            if (!fileName.Contains(GH_PREFIX) && gh != null)
            {
                dateiName = System.IO.Path.GetFileNameWithoutExtension(fileName) + GH_PREFIX + gh.AdrKuerzel + ".pdf";
            }

            // Die Datei des Lieferanten
            var byteArray = System.IO.File.ReadAllBytes(filePath);
            beleg.SetDatei(byteArray, "ZUGFeRD", dateinameOriginal, dateiName);

            // check DuplicateBeleg in Datenbank
            if (gh != null)
            {
                var belegImDb = _belegDbService.GetRechnungFromLieferant(gh.AdrKuerzel, belegNummer);
                if (belegImDb != null)
                {
                    MoveFileToArchivDir(filePath);
                    _sysLogService.Debug(IMPORT, $"Die ZUGFeRD-Datei {fileName} von {gh.AdrKuerzel}, R-Nr:{belegNummer} ist bereits in der DB vorhanden und wird nicht erneut importiert!", "");
                    return;
                }
            }

            beleg.EingangStatus = 1;

            try
            {
                // The analysis result isn't used to gate the KWP check here, unlike in the
                // XRechnung path.
                _kostentraegerAnalyserService.AnalyzeZugferd(beleg);
                _kostentraegerAnalyserService.HandleKostentraegerAnalyseResult(beleg);
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT,"Fehler beim erweiterten Ermitteln der Kostenträger", ExHelper.GetExtendedMessage("", ex));
            }

            // Überprüfung KWP ER ausführen
            // Hilfestellung zur Zuordnung in Bestellung wenn nicht zugeordnet
            try
            {
                // The KWP check only runs when the record already has a project or order number.
                if (!string.IsNullOrEmpty(beleg.ProjektNummer) || !string.IsNullOrEmpty(beleg.BestellNummer))
                {
                    _kwpErService.CheckProjektBestellNr(beleg);
                }
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT,"Unerwarteter Fehler bei der KWP-Projektüberprüfung.", ExHelper.GetExtendedMessage("", ex));
            }

            if (gh != null)
            {
                // Suche nach existierendem Parent (AB, LS, LF) mit gleicher VorgangsNummer und Großhändler
                var parent = new List<Data.Types.HT.Beleg>();
                // For each process number, only the part before the first '/' with all whitespace
                // removed is searched, e.g. "12 345/2" becomes "12345". Hits must come from the
                // same supplier and be an order confirmation, delivery notice or delivery note.
                var vorgangsNummern = beleg.GetVorgangsNummern();
                foreach (var vorgangsnummer in vorgangsNummern)
                {
                    if (string.IsNullOrWhiteSpace(vorgangsnummer))
                        continue;

                    var nurVgNummer = new string((vorgangsnummer.Split('/')[0]).Where(c => !char.IsWhiteSpace(c)).ToArray());
                    if (string.IsNullOrEmpty(nurVgNummer))
                        continue;
                    parent.AddRange(_belegDbService.GetBelegeForVorgangsNummer(nurVgNummer)
                        .Where(b => b.LieferantAdressKuerzel == gh.AdrKuerzel && (
                                b.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Auftragsbestätigung_AB) || 
                                b.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferavis_LS) || 
                                b.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF))));
                }

                var lsProjektNummern = parent.Select(b => b.ProjektNummer).Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
                var bestellNummern = parent.Select(b => b.BestellNummer).Where(b => !string.IsNullOrEmpty(b)).Distinct().ToList();

                // Order numbers from the earlier documents take precedence over project numbers.
                // Each candidate is saved and then checked, stopping at the first that passes. If
                // none passes, the last candidate stays on the record.
                if (bestellNummern.Count > 0)
                {
                    foreach (var bestellNummer in bestellNummern)
                    {
                        beleg.BestellNummer = bestellNummer;
                        _belegDbService.SaveBelegToDB(beleg, false);
                        if (_kwpErService.CheckProjektBestellNr(beleg))
                            break;
                    }
                }
                else if (lsProjektNummern.Count > 0)
                {
                    foreach (var p in lsProjektNummern)
                    {
                        beleg.ProjektNummer = p;
                        _belegDbService.SaveBelegToDB(beleg, false);
                        if (_kwpErService.CheckProjektBestellNr(beleg))
                            break;
                    }
                }
                
                // More than one distinct candidate is logged as an error even when one of them
                // passed the check.
                if (bestellNummern.Count > 1 || lsProjektNummern.Count > 1)
                {
                    _sysLogService.Error(IMPORT, $"Mehrdeutige Bestell-/Projektnummern über Lieferscheine zu Beleg {beleg.VorgangsNummer} gefunden: Bestellungen={string.Join(", ", bestellNummern)}; Projekte={string.Join(", ", lsProjektNummern)}", "");
                }
            }

            // Final save after all additions. Without a supplier, the parent search above is
            // skipped entirely.
            _belegDbService.SaveBelegToDB(beleg, true);
        }

        /// <summary>
        /// Resolves the supplier in order: the file name marker, then the seller's VAT or tax id
        /// compared with whitespace-stripped ids from the supplier list. No hit gives null, one hit
        /// gives that supplier, and several hits are narrowed by the buyer id. Any exception is
        /// logged and gives null.
        /// </summary>
        private Grosshaendler? GetGh(InvoiceDescriptor invoice, string fileName)
        {
            Grosshaendler gh;
            try
            {
                gh = GetGhFromFilename(fileName);
                if (gh != null)
                    return gh;
                
                var usStId = GetUsStIdFromInvoice(invoice); // suche den GH über die USd-IdNr
                if (string.IsNullOrEmpty(usStId))
                    return null; 

                var ghInfos = _lieferantenService.GetLieferantenInfos()
                    .Where(gi => !string.IsNullOrEmpty(gi.UsStId) && Regex.Replace(gi.UsStId, @"\s+", "") == usStId)
                    .ToList();

                gh = ghInfos.Count switch
                {
                    0 => null,
                    1 => Data.Types.LieferantInfos.GetGhFromLieferantenInfo(ghInfos[0])!,
                    _ => HandleMultipleGhInfoMatches(ghInfos, invoice),
                };
            }
            catch (System.Exception ex)
            {
                _sysLogService.Error(IMPORT, "Fehler beim Ermitteln des Lieferanten für " + fileName + ".", ExHelper.GetExtendedMessage("", ex));
                gh = null;
            }
            return gh;
        }

        /// <summary>
        /// The VAT id (scheme VA) is preferred over the tax number (scheme FC). Whitespace is
        /// removed, and an empty string is returned when neither is present.
        /// </summary>
        private string GetUsStIdFromInvoice(InvoiceDescriptor invoice)
        {
            // suche den GH über die USd-IdNr
            var usStReg = invoice.SellerTaxRegistration.FirstOrDefault(t => t.SchemeID == TaxRegistrationSchemeID.VA);
            if (usStReg != null && !string.IsNullOrEmpty(usStReg.No))
            {
                return Regex.Replace(usStReg.No, @"\s+", "");
            }

            // Versuch die Steuernummer zu nutzen, ist nicht ganz so sicher
            usStReg = invoice.SellerTaxRegistration.FirstOrDefault(t => t.SchemeID == TaxRegistrationSchemeID.FC);
            if (usStReg == null || string.IsNullOrEmpty(usStReg.No))
                return string.Empty;

            return Regex.Replace(usStReg.No, @"\s+", "");
        }

        /// <summary>
        /// Picks the entry whose own customer number equals the buyer id, both trimmed. Without a
        /// buyer id, or without such an entry, the first entry of the list is used.
        /// </summary>
        private Data.Types.Grosshaendler? HandleMultipleGhInfoMatches(List<Data.Types.LieferantInfos> ghInfos, InvoiceDescriptor invoice)
        {
            // wähle den LieferantInfo mit der Kundennummer des Käufers (invoice.Buyer.ID)
            var kundenNummer = invoice.Buyer?.ID?.ID?.Trim();
            if (string.IsNullOrEmpty(kundenNummer))
                return Data.Types.LieferantInfos.GetGhFromLieferantenInfo(ghInfos[0]);

            var ghInfo = ghInfos.FirstOrDefault(gi => !string.IsNullOrEmpty(gi.EigeneKundenNummer) && gi.EigeneKundenNummer.Trim() == kundenNummer);
            if (ghInfo == null)
                return Data.Types.LieferantInfos.GetGhFromLieferantenInfo(ghInfos[0]);

            return Data.Types.LieferantInfos.GetGhFromLieferantenInfo(ghInfo);
        }

        /// <summary>
        /// Checks for the marker case-sensitively, then takes the text after its last occurrence as
        /// the address abbreviation. For example, "R1_GH_X_GH_ABC.ugl" gives "ABC", which is looked
        /// up by exact match in the supplier list.
        /// </summary>
        private Data.Types.Grosshaendler? GetGhFromFilename(string fileName)
        {
            Data.Types.Grosshaendler gh = null;
            var fileBaseName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            if (fileBaseName.Contains(GH_PREFIX))
            {
                var index = fileBaseName.LastIndexOf(GH_PREFIX, System.StringComparison.InvariantCultureIgnoreCase) + GH_PREFIX.Length;
                var ghAdrKuerzel = fileBaseName.Substring(index);
                gh = Data.Types.LieferantInfos.GetGhFromLieferantenInfo(_lieferantenService.GetLieferantenInfos().FirstOrDefault(gi => gi.AdrKuerzel == ghAdrKuerzel));
            }
            return gh;
        }

        /// <summary>
        /// With a null supplier this falls back to encoding "850". TryLoadFileLines only calls it
        /// with a non-null supplier.
        /// </summary>
        private Encoding FromGhEncoding(Data.Types.Grosshaendler? gh)
        {
            if (gh == null)
                return EncodingHelper.GetEncoding("850")!;
            return EncodingHelper.GetEncoding(gh.VomGHEncoding)!;
        }

        /// <summary>
        /// Creates the folder tree under the data directory: Belegeingang with its Unbekannt
        /// subfolder, Erfassung, UGL and Archiv.
        /// </summary>
        private void SetDirectories()
        {
            _mainDir = _settingsService.GetValue(EmKeys.DatenVerzeichnis, "");
            FileEx.EnsureDirectoryExists(_mainDir);
            _eingangDir = System.IO.Path.Combine(_mainDir, "Belegeingang");
            FileEx.EnsureDirectoryExists(_eingangDir);
            _erfassungDir = System.IO.Path.Combine(_mainDir, "Erfassung");
            FileEx.EnsureDirectoryExists(_erfassungDir);
            _uglDir = System.IO.Path.Combine(_mainDir, "UGL");
            FileEx.EnsureDirectoryExists(_uglDir);
            _fehlerDir = System.IO.Path.Combine(_eingangDir, "Unbekannt");
            FileEx.EnsureDirectoryExists(_fehlerDir);
            _archivDir = System.IO.Path.Combine(_mainDir, "Archiv");
            FileEx.EnsureDirectoryExists(_archivDir);
        }

        /// <summary>
        /// Each run of characters in Unicode category "Other" becomes a single '_', e.g. "A\t\tB"
        /// becomes "A_B". The line count stays the same.
        /// </summary>
        private string[] ReplaceBadCharacters(string[] lines)
        {
            var newLines = new List<string>();
            foreach (var line in lines)
            {
                // ungültige Steuerzeichen (auch Tabulator) durch '_' ersetzen
                var noControl = Regex.Replace(line, @"\p{C}+", "_");
                newLines.Add(noControl);
            }
            return newLines.ToArray();
        }

        /// <summary>
        /// Both properties read their setting anew on each access. InputEncoding is used to read
        /// UGL files whose supplier isn't named in the file name, and OutputEncoding to write the
        /// renamed UGL file.
        /// </summary>
        private Encoding? InputEncoding => EncodingHelper.GetEncoding(_settingsService.GetValue(TransferKeys.ToGhEncoding, ""));
        private Encoding? OutputEncoding => EncodingHelper.GetEncoding(_settingsService.GetValue(TransferKeys.FromGhEncoding, ""));
    }
}
