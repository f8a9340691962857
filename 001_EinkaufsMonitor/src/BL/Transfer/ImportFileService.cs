/*
 * Imports incoming documents from an inbox folder under the configured data directory, one file at
 * a time, turning each recognised file into a Beleg stored through the Beleg DB service. Each file
 * is first copied to a per-day temp folder and hashed; content already in the database is deleted.
 * Other files are routed by extension: PDFs are probed for embedded ZUGFeRD XML, .xml files are
 * loaded as XRechnung, and everything else is parsed as UGL. The Grosshaendler comes from a "_GH_"
 * marker in the file name, the seller tax ID of the invoice, or UGL header numbers. Imported files
 * go to a per-day archive folder, PDFs without usable data to the Erfassung folder, and rejected
 * files to the Unbekannt folder.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using EinkaufsMonitor.BL.Data;
using EinkaufsMonitor.BL.Data.HT;
using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.BL.Data.Types.UGL;
using EinkaufsMonitor.BL.HT;
using EinkaufsMonitor.BL.Interfaces;
using EinkaufsMonitor.BL.PDF;
using EinkaufsMonitor.BL.UGL.Processor.Export;
using EinkaufsMonitor.BL.ZugFerd;
using EinkaufsMonitor.Config;
using EinkaufsMonitor.Setting;
using EinkaufsMonitor.Views.Dialog;
using SolmeRo.Common;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.Misc;
using SolmeRo.Common.SysLog;
using global::EinkaufsMonitor.BL.Data.KWP.Settings;
using global::EinkaufsMonitor.BL.KWP;
using global::EinkaufsMonitor.BL.Data.KWP.Workflow;
using global::EinkaufsMonitor.BL.UGL.Processor;
using global::EinkaufsMonitor.BL.Import;
using global::EinkaufsMonitor.BL;
using global::EinkaufsMonitor.BL.Data.Types.UGL.Fehler;

namespace EinkaufsMonitor.BL.Transfer;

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

    /// <summary>
    /// Folder paths are filled once by SetDirectories in the constructor and never refreshed, so a
    /// changed data directory setting only takes effect for a new instance.
    /// </summary>
    private string _mainDir;
    private string _eingangDir;
    private string _erfassungDir;
    private string _uglDir;
    private string _zugferdDir;
    private string _fehlerDir;
    private string _archivDir;
    /// <summary>
    /// Marker in file names placed before an AdrKuerzel, e.g. "R123_GH_ABC.pdf" resolves to
    /// AdrKuerzel "ABC" and, with the marker stripped, to the original name "R123.pdf".
    /// </summary>
    private const string GH_PREFIX = "_GH_";
    /// <summary>
    /// Log category passed with every sys-log entry written by this service.
    /// </summary>
    private const string IMPORT = "IMPORT";

    public ImportFileService(ISettingsService settingsService, IBelegDbService belegDbService, IGHService ghService, IUserService userService,
        IUglProcessService uglProcessService, ISysLogService sysLogService, IKwpErService kwpErService, IKostentraegerAnalyserService kostentraegerAnalyserService)
    {
        _settingsService = settingsService;
        _belegDbService = belegDbService;
        _ghService = ghService;
        _userService = userService;
        _uglProcessService = uglProcessService;
        _sysLogService = sysLogService;
        _kwpErService = kwpErService;
        _kostentraegerAnalyserService = kostentraegerAnalyserService;

        // Runs last because it reads the data directory through _settingsService, which must
        // already be assigned; it also creates any missing folders, so constructing the service
        // touches the file system.
        SetDirectories();
    }

    public void ImportFiles()
    {
        try
        {
            // Per-file errors are caught inside HandleFiles, so this catch only sees failures
            // outside the file loop, such as the inbox folder not being listable.
            HandleFiles();
        }
        catch (Exception ex)
        {
            _sysLogService.Error(IMPORT, "Unerwarteter Fehler beim Datei-Import!", ExHelper.GetExtendedMessage(String.Empty, ex));
        }
    }

    public void AssignRechnungWithoutLieferant()
    {
        // The Lieferanten list is loaded once and reused for every stored invoice that has no
        // supplier yet.
        List<LieferantInfos> glInfos = SelectLieferanten.GetLieferantenInfos();

        foreach (Beleg rechnung in _belegDbService.GetRechnungWithoutLieferant())
        {
            // Matching is plain string equality on UsStId, without the whitespace removal GetGh
            // applies; invoices without a match are left unchanged and unsaved.
            LieferantInfos? lieferantInfo = glInfos.FirstOrDefault(gi => gi.UsStId == rechnung.LieferantUsStId);
            if (lieferantInfo is not null)
            {
                rechnung.LieferantAdressKuerzel = lieferantInfo.AdrKuerzel;
                rechnung.LieferantKatalogName = lieferantInfo.KatalogName;
                rechnung.LieferantenNummer = lieferantInfo.KreditorenNummer;
                _sysLogService.Debug(IMPORT, $"Rechnung {rechnung.BelegNummer} dem Lieferanten {lieferantInfo.AdrKuerzel} zugeordnet.", String.Empty);
                // Each matched invoice is saved on its own, so a failure partway leaves earlier
                // assignments stored.
                _belegDbService.SaveBelegToDB(rechnung, false);
            }
        }
    }

    private void HandleFiles()
    {
        // Only top-level files are listed, so the Unbekannt folder, which lives inside the inbox,
        // is not rescanned and rejected files are not picked up again.
        List<string> files = Directory.GetFiles(_eingangDir, "*", SearchOption.TopDirectoryOnly).ToList();

        if (files.Count > 0)
        {
            List<string> fileNames = files.Select(fp => Path.GetFileName(fp)).ToList();
            string data = String.Join(';', fileNames);
            string info = $"{files.Count} Dateien im Belegeingang.";
            _sysLogService.Info(IMPORT, info, data);
        }


        // Each file has its own try block, so one failing file does not stop the rest; a file
        // whose exception reaches the catch stays in the inbox and is tried again on the next
        // call.
        foreach (string filePath in files)
        {
            try
            {
                // The temp folder is "EM" plus the current day under the system temp path; a
                // same-named file copied earlier that day is overwritten by the copy.
                var tempPath = Path.Combine(Path.GetTempPath(), "EM", $"{DateTime.Now:yyyy-MM-dd}");
                string tempFilePath = Path.Combine(tempPath, Path.GetFileName(filePath));
                FileEx.Copy(filePath, tempFilePath, true);

                if (!FileEx.Exists(tempFilePath))
                {
                    _sysLogService.Error(IMPORT, "Datei " + filePath + " konnte nicht in das temporäre Verzeichnis kopiert werden!", "");
                    continue;
                }

                // The hash covers the whole file content, so a renamed copy of an already imported
                // file is still recognised; in that case both the temp copy and the inbox file are
                // deleted.
                using (SHA256 sha256 = SHA256.Create())
                {
                    byte[] fileData = File.ReadAllBytes(tempFilePath);
                    byte[] hash = sha256.ComputeHash(fileData);

                    if (_belegDbService.IsBelegWithFileHashInDb(hash))
                    {
                        _sysLogService.Debug(IMPORT, "Die Datei '" + filePath + "'ist bereits in der DB vorhanden und wird ignoriert.", "");
                        FileEx.Delete(tempFilePath);
                        FileEx.Delete(filePath);
                        continue;
                    }
                }

                // The extension check is case-insensitive through ToLower; any other extension, or
                // none, goes to the UGL path.
                string? ext = Path.GetExtension(tempFilePath);
                if (!String.IsNullOrEmpty(ext) && ext.ToLower() == ".pdf")
                {
                    HandlePdfFile(filePath, tempFilePath);
                }
                else if (!String.IsNullOrEmpty(ext) && ext.ToLower() == ".xml")
                {
                    HandleXRechnung(filePath, tempFilePath);
                }
                else
                {
                    // The PDF and XRechnung handlers move or delete their files themselves; only
                    // the UGL path reports failure back, and then the temp copy goes to Unbekannt
                    // and the inbox file is deleted.
                    if (!HandleUglFile(filePath, tempFilePath))
                    {
                        _sysLogService.Info(IMPORT, $"Die Datei {Path.GetFileName(filePath)} wird nicht importiert und verschoben nach {_fehlerDir}.", String.Empty);
                        string targetFilePath = Path.Combine(_fehlerDir, Path.GetFileName(filePath));
                        FileEx.Move(tempFilePath, targetFilePath, true);
                        FileEx.Delete(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                _sysLogService.Error(IMPORT, "Fehler bei Datei-Import: " + filePath + "!", ExHelper.GetExtendedMessage(String.Empty, ex));
            }
        }
    }

    /// <summary>
    /// Verarbeitet eine XRechnung
    /// Ermittelt GH -> Ermittelt BelegDaten aus XRechnung-Datei
    /// -> KWP-Projektdaten prüfen und Datei ins Archiv verschieben
    /// -> PDF erzeugen als Beleg-Visualisierung und Beleg in DB speichern
    /// </summary>
    /// <param name="filePath">Dateipfad in Eingang Verzeichnis</param>
    /// <param name="tempFilePath">Temp DATei-Pfad</param>
    private void HandleXRechnung(string filePath, string tempFilePath)
    {
        try
        {
            string fileNameWithoutPath = Path.GetFileName(filePath);

            // The temp copy is parsed; afterwards the stream is rewound and copied into ms so the
            // raw XML is still available to embed in the generated PDF.
            using (FileStream fs = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read))
            {
                using (MemoryStream ms = new System.IO.MemoryStream())
                {
                    var invoice = s2industries.ZUGFeRD.InvoiceDescriptor.Load(fs);
                    fs.Seek(0, SeekOrigin.Begin);
                    fs.CopyTo(ms);

                    _sysLogService.Debug(IMPORT, "Datei " + fileNameWithoutPath + " enthält Daten, automatischer Import.", String.Empty);

                    // GetGh returns null when no Grosshaendler is found, and FromZugferd.Get is
                    // called with that null as well.
                    var gh = GetGh(invoice, fileNameWithoutPath);
                    var beleg = FromZugferd.Get(invoice, gh);
                    string belegNr = beleg.BelegNummer;

                    if (gh is not null)
                    {
                        // Duplicates can only be detected when a Grosshaendler is known, by its
                        // AdrKuerzel plus the invoice number; a duplicate is archived without
                        // saving anything.
                        if (_belegDbService.GetRechnungFromLieferant(gh.AdrKuerzel, belegNr) is not null)
                        {
                            MoveFileToArchivDir(filePath);
                            _sysLogService.Debug(IMPORT,
                                $"Die XRechnung-Datei {fileNameWithoutPath} von {gh.AdrKuerzel}, R-Nr:{belegNr} ist bereits in der DB vorhanden und wird nicht erneut importiert!",
                                "");
                            return;
                        }
                    }

                    // Strips the marker and everything after it but keeps the extension: for
                    // "R123_GH_ABC.xml" IndexOf gives 4, so the result is "R123" + ".xml" =
                    // "R123.xml".
                    string fileNameOrg = fileNameWithoutPath;

                    if (fileNameWithoutPath.Contains(GH_PREFIX))
                    {
                        string fileNameExt = Path.GetExtension(fileNameWithoutPath);
                        int pos = fileNameWithoutPath.IndexOf(GH_PREFIX);
                        fileNameOrg = fileNameWithoutPath.Substring(0, pos) + fileNameExt;
                    }

                    beleg.DateiNameOriginal = fileNameOrg;

                    string fileNameNeu = fileNameWithoutPath;

                    // Adds marker and AdrKuerzel with a ".pdf" extension when the name has no
                    // marker yet: "R123.xml" with AdrKuerzel "ABC" becomes "R123_GH_ABC.pdf".
                    if (!fileNameWithoutPath.Contains(GH_PREFIX) && gh is not null)
                    {
                        fileNameNeu = Path.GetFileNameWithoutExtension(fileNameWithoutPath) + GH_PREFIX + gh.AdrKuerzel + ".pdf";
                    }

                    beleg.EingangStatus = 1;
                    // The Beleg is saved before the optional steps below, so a failure in any of
                    // them still leaves it stored with EingangStatus 1.
                    _belegDbService.SaveBelegToDB(beleg, true);

                    try
                    {
                        // Reads the inbox file rather than the temp copy; if reading or the
                        // cost-carrier analysis fails, the error is logged and the import
                        // continues.
                        var fileBytes = File.ReadAllBytes(filePath);
                        beleg.SetDatei(fileBytes, "XRechnung", fileNameOrg, fileNameNeu, false);
                        _kostentraegerAnalyserService.AnalyzeZugferd(beleg);
                    }
                    catch (Exception ex)
                    {
                        _sysLogService.Info(IMPORT, "Fehler beim erweiterten Ermitteln der Kostenträger", ExHelper.GetExtendedMessage(String.Empty, ex));
                    }

                    // KWP Daten sind vorhanden
                    try
                    {
                        // The KWP check runs only when a project number or an order number is
                        // present; its errors are logged and do not stop the import.
                        if (!String.IsNullOrEmpty(beleg.ProjektNummer) || !string.IsNullOrEmpty(beleg.BestellNummer))
                        {
                            _kwpErService.CheckProjektBestellNr(beleg);
                        }
                    }
                    catch (Exception ex)
                    {
                        _sysLogService.Error(IMPORT, "Unerwarteter Fehler bei der KWP-Projektüberprüfung.", ExHelper.GetExtendedMessage(String.Empty, ex));
                    }

                    try
                    {
                        // The PDF embeds the raw XML from ms under the name "xrechnung.xml"; the
                        // PDF entry is stored with ".pdf" appended to the names, so "R123.xml"
                        // becomes "R123.xml.pdf".
                        var stream = PdfFromBeleg.CreatePdfFromBeleg(beleg, ms, "xrechnung.xml");
                        if (stream.Length > 0)
                        {
                            using (var ms1 = new MemoryStream())
                            {
                                stream.CopyTo(ms1);
                                beleg.SetDatei(ms1.ToArray(), "XRechnung_PDF", beleg.DateiNameOriginal + ".pdf", beleg.DateiNameNeu + ".pdf", true);
                                _belegDbService.SaveBelegToDB(beleg, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _sysLogService.Info(IMPORT, "Fehler beim Erzeugen der Belegdatenvisualisierung (PDF) für XRechnung", ExHelper.GetExtendedMessage(String.Empty, ex));
                        // Beleg ohne PDF Daten speichern
                        _belegDbService.SaveBelegToDB(beleg, true);
                    }

                    try
                    {
                        // A failed archive move is only logged, so the inbox file stays in place
                        // and goes through the whole loop again on the next run.
                        MoveFileToArchivDir(filePath);
                    }
                    catch (Exception ex)
                    {
                        _sysLogService.Info(IMPORT, "Fehler beim Verschieben XRechnung-Datei ins Archiv Verzeichnis", ExHelper.GetExtendedMessage(String.Empty, ex));
                    }
                }
            }
        }
        catch (Exception)
        {
            // Reached for failures outside the inner try blocks, for example when the file cannot
            // be loaded as an invoice; the temp copy moves to Unbekannt and the inbox file is
            // deleted.
            _sysLogService.Info(IMPORT, $"Die Datei {Path.GetFileName(filePath)} wird nicht importiert und verschoben nach {_fehlerDir}.", String.Empty);
            string targetFilePath = Path.Combine(_fehlerDir, Path.GetFileName(filePath));
            FileEx.Move(tempFilePath, targetFilePath, true);
            FileEx.Delete(filePath);
        }
    }

    /// <summary>
    /// Verarbeitet eine UGL Datei:
    /// ermittelt den Lieferanten,
    /// wenn UGL gültig, dann ermittle Belegdaten,
    /// kopiere die aufbereitete UGL-Datei ins UGL-Verzeichnis,
    /// speichere den Beleg und verschiebe die Datei ins Archiv
    /// </summary>
    /// <param name="filePath">Dateipfad in Eingang Verzeichnis</param>
    /// <param name="tempFilePath">Temp DATei-Pfad</param>
    /// <returns>false, wenn die Datei nicht importiert wurde</returns>
    private bool HandleUglFile(string filePath, string tempFilePath)
    {
        // The temp copy keeps the inbox file name, so this name can still carry the "_GH_" marker.
        string fileName = Path.GetFileName(tempFilePath);

        // The Grosshaendler from the file name may be null; it only decides the input encoding
        // here and is looked up from the UGL header further down if still null.
        Grosshaendler? gh = GetGhFromFilename(fileName);

        // lines is only used after a true result, which TryLoadFileLines returns only after
        // assigning it.
        if (!TryLoadFileLines(tempFilePath, gh, fileName, out string[]? lines)) return false;

        UglDaten? uglDaten = TryGetUglDatenFromLines(fileName, lines!);
        if (uglDaten is null) return false;

        if (!CheckIsUglRechnung(uglDaten)) return false;

        // The header lookup runs only when the file name gave no Grosshaendler, so a marker always
        // takes precedence over the customer and creditor numbers.
        if (gh is null && !TryGetGhFromUglData(uglDaten, out gh, fileName)) return false;

        Beleg? beleg;
        try
        {
            beleg = GetBelegFromUglDaten(tempFilePath, uglDaten, gh!, fileName);
            if (beleg is null) return false;
        }
        catch (Exception)
        {
            // Any exception while building the Beleg counts as a rejected file, so the caller
            // moves it to Unbekannt.
            return false;
        }

        try
        {
            // A duplicate is detected by AdrKuerzel, BelegArt and VorgangsNummer; returning false
            // sends it to Unbekannt, whereas the ZUGFeRD and XRechnung paths archive their
            // duplicates.
            if (_belegDbService.GetBelegFromLieferant(gh!.AdrKuerzel, beleg.BelegArt, beleg.VorgangsNummer) is not null)
            {
                _sysLogService.Debug(IMPORT,
                    $"Der UGL Beleg aus Datei {fileName} mit Vorgangsnummer {beleg.VorgangsNummer}, Belegart:{beleg.BelegArt} von {gh!.AdrKuerzel} ist bereits in der Datenbank vorhanden und wird nicht erneut importiert.", "");
                return false;
            }
        }
        catch (Exception ex)
        {
            _sysLogService.Error(IMPORT, "Fehler bei UGL-Datei Überprüfung in Datenbank.", ExHelper.GetExtendedMessage(String.Empty, ex));
            return false;
        }

        try
        {
            // Writes the converted UGL file into the UGL folder and sets DateiNameNeu on the
            // Beleg, which the cleanup below depends on.
            CopyAndRenameUgl(beleg, lines!, uglDaten);
        }
        catch (Exception ex)
        {
            _sysLogService.Error(IMPORT, "Fehler bei UGL-Datei-Veredlung.", ExHelper.GetExtendedMessage(String.Empty, ex));
            return false;
        }

        try
        {
            _kostentraegerAnalyserService.AnalyzeUgl(beleg);
            _belegDbService.SaveBelegToDB(beleg, true);
        }
        catch (Exception)
        {
            // Removes the UGL file just written, so a failed save leaves no output behind; the
            // rethrow reaches HandleFiles, which logs it and leaves the inbox file for the next
            // run.
            FileEx.Delete(Path.Combine(_uglDir, beleg.DateiNameNeu));
            throw;
        }

        // The inbox file is archived only after the Beleg is saved.
        MoveFileToArchivDir(filePath);
        //Aufräumen
        FileEx.Delete(tempFilePath);
        return true;
    }

    private Beleg? GetBelegFromUglDaten(string tempFilePath, UglDaten uglDaten, Grosshaendler gh, string fileName)
    {
        // These fields are set on uglDaten before conversion, and CopyAndRenameUgl later reads
        // GHAdrKuerzel from them to build the new file name.
        uglDaten.GHKatalogName = gh.KatalogName;
        uglDaten.GHAdrKuerzel = gh.AdrKuerzel;
        uglDaten.VomGH = true;
        Beleg? beleg = FromUGL.Get(uglDaten, gh);
        if (beleg == null)
        {
            _sysLogService.Error(IMPORT, "Beleg-Daten konnten nicht aus den UGL-Daten der Datei '" + fileName + "' erzeugt werden.", "");
            return null;
        }

        string fileNameOrg = fileName;

        if (fileName.Contains(GH_PREFIX))
        {
            string fileNameExt = Path.GetExtension(fileName);
            int pos = fileName.IndexOf(GH_PREFIX);
            fileNameOrg = fileName.Substring(0, pos) + fileNameExt;
        }

        beleg.DateiNameOriginal = fileNameOrg;
        beleg.LieferantAdressKuerzel = gh.AdrKuerzel;

        var fileBytes = File.ReadAllBytes(tempFilePath);

        // The new file name is left empty here; CopyAndRenameUgl sets DateiNameNeu once the target
        // file exists.
        beleg.SetDatei(fileBytes, "UGL", fileNameOrg, "", false);

        return beleg;
    }

    /// <summary>
    /// Kopiert UGL-Datei ins UGL-Verzeichnis mit neuem Dateinamen, 
    /// aktualisiert auch den Beleg-Datei-Eintrag, damit der Filename richtig ist.
    /// </summary>
    /// <param name="beleg">Beleg-Objekt für Datei-Liste</param>
    /// <param name="lines">Datei-Inhalt als Zeilen</param>
    /// <param name="uglData">UGL-Daten, aus denen Dateiname und Inhalt erzeugt werden</param>
    private void CopyAndRenameUgl(Beleg beleg, string[] lines, UglDaten uglData)
    {
        string ghAdrKuerzel = uglData.GHAdrKuerzel;
        string prjNr = uglData.ProjektNummer;
        string anfrageArt = uglData.Anfrageart;
        string belegDatum = String.Empty;
        string kundenAuftragsTxt = String.Empty;
        bool isFileNameWithPrj = true;

        // Project numbers shorter than 3 characters are dropped and longer ones are cut to 20
        // characters.
        if (prjNr.Length < 3)
        {
            prjNr = String.Empty;
        }

        prjNr = prjNr.Substring(0, Math.Min(prjNr.Length, 20));

        // Only the first header entry supplies the date and the customer order text; if there is
        // none, both stay empty.
        if (uglData.Kopfdaten is not null && uglData.Kopfdaten.Count > 0)
        {
            var kopf = uglData.Kopfdaten.FirstOrDefault();
            belegDatum = kopf?.VorgangsDatum;
            kundenAuftragsTxt = kopf?.Kundenauftragstext;
        }

        string newFileName = String.Empty;

        if (!String.IsNullOrEmpty(prjNr))
        {
            newFileName = prjNr + "_";
        }

        // Example: project "P4711", Anfrageart "LS", AdrKuerzel "ABC", order text "Halle" and
        // Vorgangsnummer "12345" give "P4711_LS_ABC_Halle_12345_" before the date.
        newFileName = newFileName + anfrageArt + "_" + ghAdrKuerzel + "_";

        // isFileNameWithPrj is always true, so the order text and its underscore are always
        // appended, giving "__" when the text is empty.
        if (isFileNameWithPrj)
        {
            newFileName = newFileName + kundenAuftragsTxt + "_";
        }

        if (!String.IsNullOrEmpty(uglData.VorgangsNummer))
        {
            newFileName = newFileName + uglData.VorgangsNummer + "_";
        }

        if (!String.IsNullOrEmpty(belegDatum))
        {
            newFileName += belegDatum;
        }

        // The dot is among the replaced characters, so cleaning happens before the ".ugl"
        // extension is added.
        newFileName = RemoveNotAllowedCharsForFilename(newFileName);

        newFileName += ".ugl";

        string dir = this._uglDir;
        string targetFilePath = Path.Combine(dir, newFileName);

        int i = 0;
        // On a name clash, "_" plus 6 hex characters of a new GUID is appended to the base name,
        // not to the previous candidate; the 17th pass throws.
        while (FileEx.Exists(targetFilePath))
        {
            string filename = Path.GetFileNameWithoutExtension(newFileName);
            string ext = Path.GetExtension(newFileName);
            string guidPart = Guid.NewGuid().ToString("N").Substring(0, 6);
            targetFilePath = Path.Combine(dir, filename + "_" + guidPart + ext);
            if (i++ > 15)
            {
                throw new UglServiceException($"Neuer Dateiname für {beleg.DateiNameOriginal} von {beleg.LieferantAdressKuerzel} konnte nicht erzeugt werden!", null);
            }
        }

        // UGL data newer than version 4.0 is set back to 4.0 before FixErrors and export, and the
        // file is written in OutputEncoding.
        if (uglData.UglVersion > new Version(4, 0))
            Tools.SetUglVersion(new Version(4, 0), uglData);

        UglExport.FixErrors(uglData);
        string[] linesX = UglExport.Export(uglData);

        FileEx.WriteAllLines(targetFilePath, linesX, OutputEncoding);

        // Stores the final name, including any GUID suffix, so HandleUglFile can delete exactly
        // this file if saving fails.
        beleg.DateiNameNeu = Path.GetFileName(targetFilePath);

        string msg = "UGL-Datei " + beleg.DateiNameOriginal + " kopiert nach " + targetFilePath;
        _sysLogService.Debug(IMPORT, msg, "");
    }

    private string RemoveNotAllowedCharsForFilename(string fileName)
    {
        // Every listed character becomes an underscore, one for one, e.g. "A/B.C" becomes "A_B_C".
        char[] notAllowed = new char[] {',', '.', '/', '\\', '*', '+', '?', '%', '&', '#', '|', '<', '>', '^', '°', ':', '"'};
        string fn = fileName;
        foreach (char nC in notAllowed)
        {
            fn = fn.Replace(nC, '_');
        }

        return fn;
    }

    private bool TryGetGhFromUglData(UglDaten uglDaten, out Grosshaendler? gh, string fileName)
    {
        gh = null;

        // Only the first header entry is read; an empty Kopfdaten list throws here, and the
        // exception reaches HandleFiles.
        string kreditorNr = uglDaten.Kopfdaten[0].LieferantenNr;
        string kundenNr = uglDaten.Kopfdaten[0].KundenNr;

        // The customer number is tried before the creditor number, and the first match wins.
        if (!String.IsNullOrEmpty(kundenNr))
        {
            Grosshaendler? ghKdNr = _ghService.GetGhByKundenNr(kundenNr);
            if (ghKdNr is not null)
            {
                gh = ghKdNr;
                return true;
            }
        }

        if (!String.IsNullOrEmpty(kreditorNr))
        {
            Grosshaendler? ghKrNr = _ghService.GetGhByKreditorNr(kreditorNr);
            if (ghKrNr is not null)
            {
                gh = ghKrNr;
                return true;
            }
        }

        _sysLogService.Info(IMPORT, "Für die UGL-Datei " + fileName + " konnte kein Lieferant ermittelt werden, kein Import!", "");
        return false;
    }

    /// <summary>
    /// Prüft, ob die UGL-Datei Rechnungs-Daten enthält. Bei Anfrageart LS oder LF wird die Anfrageart in die Kopfdaten übernommen.
    /// </summary>
    /// <returns> Bei <b>false</b> handelt es sich um eine UGL-Rechnung, die nicht importiert wird.</returns>
    private bool CheckIsUglRechnung(UglDaten uglDaten)
    {
        // Files without Rechnungsdaten always pass; files with Rechnungsdaten pass only for
        // Anfrageart LS or LF.
        if (uglDaten.Rechnungsdaten is not null)
        {
            if (uglDaten.Anfrageart == "LS" || uglDaten.Anfrageart == "LF")
            {
                uglDaten.Kopfdaten[0].AnfrageArt = uglDaten.Anfrageart;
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
    /// Lädt eine UGL-Datei in einen UGL-Ojekt-Baum
    /// </summary>
    /// <param name="fileName">Datei-Name (nur zu Anzeigezwecken)</param>
    /// <param name="lines">Datei-Inhalt zeilen-weise</param>
    /// <returns>UGL-Objekt-Baum</returns>
    private UglDaten? TryGetUglDatenFromLines(string fileName, string[] lines)
    {
        UglDaten uglDaten;
        try
        {
            uglDaten = _uglProcessService.GetUglDataFromFile(fileName, lines);
        }
        catch (Exception ex)
        {
            // Logged only at Debug, because this is the normal outcome for inbox files of unknown
            // type, which then end up in Unbekannt.
            _sysLogService.Debug(IMPORT, "Die Datei " + fileName + " ist keine gültige UGL-Datei.", ExHelper.GetExtendedMessage(String.Empty, ex));
            return null;
        }

        return uglDaten;
    }

    private bool TryLoadFileLines(string tempFilePath, Grosshaendler gh, string fileName, out string[]? lines)
    {
        lines = null;
        try
        {
            Encoding encodingIn;
            // A known Grosshaendler supplies its VomGHEncoding; otherwise the encoding comes from
            // the ToGhEncoding setting through InputEncoding.
            if (gh is not null)
                encodingIn = FromGhEncoding(gh);
            else
                encodingIn = this.InputEncoding;

            lines = FileEx.ReadAllLines(tempFilePath, encodingIn);

            // Control and other non-printable characters are replaced before the lines are parsed
            // as UGL.
            lines = ReplaceBadCharacters(lines);
        }
        catch (Exception ex)
        {
            string msg = "Die Datei " + fileName + " konnte nicht geladen werden.";
            _sysLogService.Debug(IMPORT, msg, ExHelper.GetExtendedMessage(String.Empty, ex));
            return false;
        }

        return true;
    }

    private void HandlePdfFile(string filePath, string tempFilePath)
    {
        Stream stream;
        try
        {
            // A PDF without extractable XML, or an exception from the extraction, is treated as a
            // plain document and goes to Erfassung.
            stream = PDFtoXML.GetXmlStream(tempFilePath);
            if (stream is null)
                throw new Exception("Keine Stream-Daten!");
        }
        catch (Exception )
        {
            MoveFileToErfassung(tempFilePath, filePath);
            return;
        }

        try
        {
            // Gets the temp path, so inside ImportZugferd the parameter named filePath refers to
            // the temp copy.
            ImportZugferd(tempFilePath, stream);
        }
        catch (Exception ex)
        {
            string fileName = Path.GetFileName(filePath);
            _sysLogService.Error(IMPORT, "Unerwarteter Fehler beim ZUGFeRD-Import der Datei " + fileName, ExHelper.GetExtendedMessage(String.Empty, ex));
            MoveFileToErfassung(tempFilePath, filePath);
            return;
        }

        try
        {
            // The inbox file is archived only after a successful import; a failure here is logged
            // and the file stays in the inbox.
            MoveFileToArchivDir(filePath);
        }
        catch (Exception ex)
        {
            _sysLogService.Error(IMPORT, "Fehler beim Verschieben ZUGFeRD-Datei ins Archiv Verzeichnis", ExHelper.GetExtendedMessage(String.Empty, ex));
        }
    }

    private void MoveFileToErfassung(string tempFilePath, string filePath)
    {
        string fileName = Path.GetFileName(tempFilePath);
        var targetFilePath = Path.Combine(this._erfassungDir, fileName);

        // A same-named file already in Erfassung is compared by SHA-256; identical content deletes
        // the inbox file and the temp copy instead of moving them.
        if (File.Exists(targetFilePath))
        {
            var data = File.ReadAllBytes(targetFilePath);
            var dataT = File.ReadAllBytes(tempFilePath);

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(data);
                byte[] hashT = sha256.ComputeHash(dataT);

                if (hash.SequenceEqual(hashT))
                {
                    FileEx.Delete(filePath); // Eingangsdatei löschen, da sie bereits im Erfassung-Verzeichnis vorhanden ist.
                    // Temp-Datei löschen, da Datei inhaltlich identisch
                    FileEx.Delete(tempFilePath);
                    _sysLogService.Error(IMPORT, "PDF-Datei " + fileName + " ist bereits in der Belegerfassung vorhanden und wird gelöscht.", "");
                    return;
                }
            }

            // Datei mit gleichem Namen bereits vorhanden, Dateinamen erweitern
            string ext = Path.GetExtension(fileName);
            string name = Path.GetFileNameWithoutExtension(fileName);
            // Different content under the same name gets the current time appended in the form
            // yyyy-MM-dd_hh-mm-ss, with hh on a 12-hour clock.
            targetFilePath = Path.Combine(this._erfassungDir, $"{name}_{DateTime.Now:yyyy-MM-dd_hh-mm-ss}{ext}");
        }

        try
        {
            MoveFileJob();
            
            _sysLogService.Info(IMPORT, "PDF-Datei " + fileName + " enthält keine gültigen ZUGFeRD Daten, verschoben zur Belegerfassung.", "");
        }
        catch (Exception ex)
        {
            _sysLogService.Error(IMPORT, "Fehler beim Verschieben/Löschen der Datei " + fileName, ExHelper.GetExtendedMessage(String.Empty, ex));
        }

        // The local function uses targetFilePath after any renaming above; the inbox file is
        // deleted only after the move succeeds.
        void MoveFileJob()
        {
            FileEx.Move(tempFilePath, targetFilePath, true);
            FileEx.Delete(filePath);
        }
    }

    private void MoveFileToArchivDir(string filePath)
    {
        string fileName = Path.GetFileName(filePath);
        // Files are archived into a subfolder named after the current day as yyyyMMdd.
        string targetFilePath = Path.Combine(_archivDir, $"{DateTime.Now:yyyyMMdd}", fileName);
        FileEx.Move(filePath, targetFilePath, true);
    }

    private void ImportZugferd(string filePath, Stream stream)
    {
        Beleg beleg;
        string fileName = Path.GetFileName(filePath);

        var invoice = s2industries.ZUGFeRD.InvoiceDescriptor.Load(stream);

        var gh = GetGh(invoice, fileName);

        beleg = FromZugferd.Get(invoice, gh);

        if (beleg is null)
        {
            throw new Exception("Die Beleg-Daten konnten nicht aus der Zugferd-Datei ausgelesen werden!");
        }

        // A blank invoice number or a BelegDatum before the cutoff in this check counts as a
        // failed read and throws, so HandlePdfFile moves the file to Erfassung.
        if (String.IsNullOrEmpty(beleg.BelegNummer.Trim()) || beleg.BelegDatum < new DateTime(2020,1,1))
        {
            throw new Exception("Beleg-Nummer oder Beleg-Datum nicht korrekt aus Zugferd-Datei ausgelesen!");
        }

        var herkunft = _settingsService.GetValue(EmKeys.ZahlungskonditionenHerkunft, "");

        // When the setting equals ZahlungskonditionLieferant, terms always come from the supplier
        // master; otherwise only when the invoice has no due date, and only that case is logged.
        if ((herkunft.Equals(EmKeys.ZahlungskonditionLieferant) || !beleg.FaelligkeitsDatum.HasValue))
        {
            if (!herkunft.Equals(EmKeys.ZahlungskonditionLieferant) && !beleg.FaelligkeitsDatum.HasValue)
            {
                string txt =
                    $"Für den Beleg {beleg.BelegNummer} von {beleg.LieferantName1} konnte das Nettozahlungsziel nicht aus den Zugferd-Daten ermittelt werden!\r\nAlternativ wird die Ermittlung der Zahlungsziele aus dem KWP-Lieferantenstamm versucht.";
                _sysLogService.Debug(IMPORT, txt, "");
            }

            Zahlungskonditionen.ZkAusLieferantenstamm(beleg);
        }

        string belegNr = beleg.BelegNummer;

        _sysLogService.Debug(IMPORT, "Datei " + fileName + " enthält Daten, automatischer Import.", String.Empty);

        string fileNameOrg = fileName;

        if (fileName.Contains(GH_PREFIX))
        {
            string fileNameExt = Path.GetExtension(fileName);
            int pos = fileName.IndexOf(GH_PREFIX);
            fileNameOrg = fileName.Substring(0, pos) + fileNameExt;
        }

        beleg.DateiNameOriginal = fileNameOrg;

        string fileNameNeu = fileName;

        if (!fileName.Contains(GH_PREFIX) && gh is not null)
        {
            fileNameNeu = Path.GetFileNameWithoutExtension(fileName) + GH_PREFIX + gh.AdrKuerzel + ".pdf";
        }

        // Reads the temp copy, since filePath in this method is the temp path passed in by
        // HandlePdfFile.
        var fileBytes = File.ReadAllBytes(filePath);
        beleg.SetDatei(fileBytes, "ZUGFeRD", fileNameOrg, fileNameNeu, false);


        // The duplicate check runs after the file is attached but before anything is saved, so a
        // duplicate writes nothing to the database.
        if (gh is not null)
        {
            if (_belegDbService.GetRechnungFromLieferant(gh.AdrKuerzel, belegNr) is not null)
            {
                MoveFileToArchivDir(filePath);
                _sysLogService.Debug(IMPORT, $"Die ZUGFeRD-Datei {fileName} von {gh.AdrKuerzel}, R-Nr:{belegNr} ist bereits in der DB vorhanden und wird nicht erneut importiert!", "");
                return;
            }
        }

        beleg.EingangStatus = 1;

        // Kostenträger ermitteln
        try
        {
            _kostentraegerAnalyserService.AnalyzeZugferd(beleg);
        }
        catch (Exception ex)
        {
            _sysLogService.Error(IMPORT, "Fehler beim erweiterten Ermitteln der Kostenträger", ExHelper.GetExtendedMessage(String.Empty, ex));
        }

        // Unlike the XRechnung path, the Beleg is saved once, after the cost-carrier analysis, and
        // the KWP check follows the save.
        _belegDbService.SaveBelegToDB(beleg, true);

        try
        {
            if (!String.IsNullOrEmpty(beleg.ProjektNummer) || !string.IsNullOrEmpty(beleg.BestellNummer))
            {
                _kwpErService.CheckProjektBestellNr(beleg);
            }
        }
        catch (Exception ex)
        {
            _sysLogService.Error(IMPORT, "Unerwarteter Fehler bei der KWP-Projektüberprüfung.", ExHelper.GetExtendedMessage(String.Empty, ex));
        }
    }

    private Grosshaendler GetGh(s2industries.ZUGFeRD.InvoiceDescriptor invoice, string fileName)
    {
        Grosshaendler gh;
        try
        {
            // A "_GH_" marker in the file name takes precedence over the tax ID in the invoice.
            gh = GetGhFromFilename(fileName);
            if (gh is not null)
            {
                return gh;
            }

            // falls keine GH Name im Dateinamen: aus ZUGFeRD holen
            // Wenn Rechnungssteller in Zugferd eine USTID anbietet
            string usStId = GetUsStIdFromInvoice(invoice);

            if (String.IsNullOrEmpty(usStId))
                return null;

            // Whitespace is removed from the stored UsStId before comparing, matching the
            // whitespace-free ID from GetUsStIdFromInvoice.
            var ghInfos = SelectLieferanten.GetLieferantenInfos().Where(gi =>
                !String.IsNullOrEmpty(gi.UsStId) &&
                Regex.Replace(gi.UsStId, @"\s+", "") == usStId).ToList();

            // No match gives null, one match is used directly, and several matches are narrowed
            // down by the buyer ID.
            gh = ghInfos.Count switch
            {
                0 => null,
                1 => LieferantInfos.GetGhFromLieferantenInfo(ghInfos[0]),
                _ => HandleMultipleGhInfoMatches(ghInfos, invoice)
            };
        }
        catch (Exception ex)
        {
            _sysLogService.Error(IMPORT, "Fehler beim Ermitteln des Lieferanten für " + fileName + ".", ExHelper.GetExtendedMessage(String.Empty, ex));
            return null;
        }

        return gh;
    }

    private string GetUsStIdFromInvoice(s2industries.ZUGFeRD.InvoiceDescriptor invoice)
    {
        // A VA-scheme registration is preferred, and the FC scheme is used only if no VA number
        // exists; whitespace is stripped, so "XX 12 34" becomes "XX1234".
        s2industries.ZUGFeRD.TaxRegistration? txReg = invoice.SellerTaxRegistration.FirstOrDefault(t =>
            t.SchemeID == s2industries.ZUGFeRD.TaxRegistrationSchemeID.VA);

        if (txReg is not null && !String.IsNullOrEmpty(txReg.No))
        {
            return Regex.Replace(txReg.No, @"\s+", "");
        }

        txReg = invoice.SellerTaxRegistration.FirstOrDefault(t =>
            t.SchemeID == s2industries.ZUGFeRD.TaxRegistrationSchemeID.FC);

        if (txReg is null || String.IsNullOrEmpty(txReg.No))
            return string.Empty;
        return Regex.Replace(txReg.No, @"\s+", "");
    }

    private Grosshaendler? HandleMultipleGhInfoMatches(List<LieferantInfos> ghInfos, s2industries.ZUGFeRD.InvoiceDescriptor invoice)
    {
        // Compares the trimmed buyer ID with each candidate's trimmed EigeneKundenNummer; without
        // a buyer ID or a match, the first candidate is used.
        string? kundenNummer = invoice.Buyer?.ID?.ID?.Trim();
        if (String.IsNullOrEmpty(kundenNummer))
            return LieferantInfos.GetGhFromLieferantenInfo(ghInfos[0]);

        var ghInfo = ghInfos.FirstOrDefault(gi => !string.IsNullOrEmpty(gi.EigeneKundenNummer) && gi.EigeneKundenNummer.Trim() == kundenNummer);
        if (ghInfo is null)
            return LieferantInfos.GetGhFromLieferantenInfo(ghInfos[0]);

        return LieferantInfos.GetGhFromLieferantenInfo(ghInfo);
    }

    private Grosshaendler? GetGhFromFilename(string fileName)
    {
        Grosshaendler gh = null;
        string noExt = Path.GetFileNameWithoutExtension(fileName);
        if (noExt.Contains(GH_PREFIX))
        {
            // The last marker counts: "R123_GH_ABC" gives index 4 + 4 = 8 and AdrKuerzel "ABC",
            // while "A_GH_B_GH_C" gives "C".
            int sp = noExt.LastIndexOf(GH_PREFIX, StringComparison.InvariantCultureIgnoreCase) + GH_PREFIX.Length;
            string ghAdrKuerzel = noExt.Substring(sp);
            var ghInfo = SelectLieferanten.GetLieferantenInfos().FirstOrDefault(gi => gi.AdrKuerzel == ghAdrKuerzel);
            gh = LieferantInfos.GetGhFromLieferantenInfo(ghInfo);
        }

        return gh;
    }

    private Encoding FromGhEncoding(Grosshaendler gh)
    {
        // A null Grosshaendler falls back to code page 850; TryLoadFileLines only calls this with
        // a non-null value.
        if (gh == null)
            return EncodingHelper.GetEncoding("850");
        return EncodingHelper.GetEncoding(gh.VomGHEncoding);
    }

    private void SetDirectories()
    {
        // With an empty setting, Path.Combine yields relative folder names such as "Belegeingang",
        // which resolve against the current working directory.
        _mainDir = _settingsService.GetValue(EmKeys.DatenVerzeichnis, "");
        FileEx.EnsureDirectoryExists(_mainDir);

        _eingangDir = Path.Combine(_mainDir, "Belegeingang");
        FileEx.EnsureDirectoryExists(_eingangDir);

        _erfassungDir = Path.Combine(_mainDir, "Erfassung");
        FileEx.EnsureDirectoryExists(_erfassungDir);

        _uglDir = Path.Combine(_mainDir, "UGL");
        FileEx.EnsureDirectoryExists(_uglDir);

        // Unbekannt sits inside Belegeingang, so it depends on HandleFiles listing only top-level
        // files to stay out of the import.
        _fehlerDir = Path.Combine(_eingangDir, "Unbekannt");
        FileEx.EnsureDirectoryExists(_fehlerDir);

        _archivDir = Path.Combine(_mainDir, "Archiv");
        FileEx.EnsureDirectoryExists(_archivDir);
    }

    private string[] ReplaceBadCharacters(string[] lines)
    {
        List<string> linesX = new List<string>();
        foreach (string line in lines)
        {
            // \p{C} matches control, format, private-use, surrogate and unassigned characters, and
            // each run of them becomes one underscore: "A\t\tB" becomes "A_B".
            string ln = Regex.Replace(line, @"\p{C}+", "_");
            linesX.Add(ln);
        }

        return linesX.ToArray();
    }

    private Encoding InputEncoding
    {
        // Read from settings on every access; the input side uses the ToGhEncoding key.
        get { return EncodingHelper.GetEncoding(_settingsService.GetValue(TransferKeys.ToGhEncoding, "")); }
    }

    private Encoding OutputEncoding
    {
        // Used for the rewritten UGL file; the output side uses the FromGhEncoding key.
        get { return EncodingHelper.GetEncoding(_settingsService.GetValue(TransferKeys.FromGhEncoding, "")); }
    }
} 
