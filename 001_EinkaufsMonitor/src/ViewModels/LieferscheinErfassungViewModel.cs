/*
 * Drives the screen for capturing supplier delivery notes from PDFs placed in an LS-Erfassung
 * folder under the configured data directory. A selected file is shown in a web view. Starting
 * processing hashes the file and refuses it if the database already holds that hash. Optional
 * per-page check boxes, built with PdfSharp, let one PDF be split into several notes. Each create
 * step writes the chosen pages into a dated subfolder, stores a Beleg with the bytes in the
 * database, passes it to the archive and disables the used boxes. Change handlers keep error
 * flags, dates and command availability in step with the inputs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.Setting.BelegErfassung;
using EinkaufsMonitor.Views.Dialog;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Helper;
using SolmeRo.Common.Views;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using PdfSharp.Pdf.IO;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Path = System.IO.Path;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.HT;

namespace EinkaufsMonitor.ViewModels
{
    public partial class LieferscheinErfassungViewModel : ObservableObject
    {
        private readonly ISettingsService _settingsService;
        private readonly IBelegDbService _belegDbService;
        private readonly IUserService _userService;
        private readonly IKwpErService _kwpErService;
        /// <summary>
        /// Full path of the loaded PDF, set only by LoadPDFAsync; the duplicate check, page import,
        /// whole-file copy and backup move all read it.
        /// </summary>
        private string _pdfFilePath;
        private bool _skontoChangeActive = false;
        private bool _changeingBrutto = false;
        /// <summary>
        /// Source PDF, opened in import mode when the page boxes are first built; CreatePDF copies
        /// pages from it by box index, which works because one box is created per page in page
        /// order.
        /// </summary>
        private PdfSharp.Pdf.PdfDocument _pdfDocument;


        /// <summary>
        /// Address shown by the viewer; ResetPDF points it at about:blank to empty the view.
        /// </summary>
        [ObservableProperty]
        private Uri pdfWebViewSource;

        /// <summary>
        /// Entspricht nur dem File-Namen ohne Pfadangabe
        /// </summary>
        [ObservableProperty]
        private string fileName;

        /// <summary>
        /// Bare names of the PDFs at the top level of the capture folder, as returned by
        /// GetPDFFileList.
        /// </summary>
        [ObservableProperty]
        private List<string> pdfFiles;

        /* Dateiname ohne Pfad */
        [ObservableProperty]
        private string selectedPdfFile;

        /// <summary>
        /// Tri-state select-all value; null leaves the boxes untouched, true and false are applied
        /// to every enabled box by OnAllCheckedChanged.
        /// </summary>
        [ObservableProperty]
        private bool? allChecked;

        [ObservableProperty]
        private bool allCheckEnabled;

        [ObservableProperty]
        private int selectedBelegArtNr;

        [ObservableProperty]
        private string lieferantFilter;

        /// <summary>
        /// Supplier chosen in the dialog; while it is null CanCreatePDF returns false.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
        private LieferantInfos selectedLieferant;

        [ObservableProperty]
        private string selectedLieferantText;

        /// <summary>
        /// True while a document is being captured; CanExecuteProcessPdf blocks a second start
        /// while it is set.
        /// </summary>
        [ObservableProperty]
        private bool pdfEditActive;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
        private string belegNr;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
        private string projektNr;

        [ObservableProperty]
        private string bestellNr;

        [ObservableProperty]
        private string vorgangsNr;

        [ObservableProperty]
        private string kundenAuftragNr;

        [ObservableProperty]
        private string kundenAuftragText;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
        private string belegDatum;

        [ObservableProperty]
        private string lieferDatum;

        [ObservableProperty]
        private string belegNummerHeaderText;

        [ObservableProperty]
        private bool lieferantHasError;

        [ObservableProperty]
        private bool belegDatumHasError;

        [ObservableProperty]
        private bool belegNummerHasError;

        [ObservableProperty]
        private bool projektNummerHasError;

        /// <summary>
        /// One box per PDF page, or null when the whole file is taken as one document; a disabled
        /// box marks a page already stored in an earlier note.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
        private List<CheckBox> pageCBs;

        /// <summary>
        /// Clerk name taken from the project or order dialog and written into the Beleg; ClearInput
        /// empties it.
        /// </summary>
        private string _sachbearbeiter;

        private bool _handleSkontoAktiv;

        private readonly IKwpDataService _kwpDataService;

        /// <summary>
        /// Puts the viewer into its empty state, fills the file list and sets the note-number
        /// header text.
        /// </summary>
        public LieferscheinErfassungViewModel(ISettingsService settingsService, IBelegDbService belegDbService, IUserService userService, IKwpDataService kwpDataService)
        {
            _settingsService = settingsService;
            _belegDbService = belegDbService;
            _userService = userService;
            _kwpDataService = kwpDataService;

            ResetPDF();

            ReloadFileList();

            SetHeadersForLieferschein();
        }


        /// <summary>
        /// Loads the supplier list in the background and queues a permission check on the UI
        /// dispatcher: users who are neither admin nor hold the Lieferscheinerfassung role get a
        /// message and the shell leaves the page. ReloadFileList below does not wait for that
        /// check.
        /// </summary>
        public void NavigatedTo()
        {
            Task.Run(Views.Dialog.SelectLieferanten.GetLieferantenInfos);

            SolmeRo.Common.AppCommon.MainRoot.DispatcherQueue.TryEnqueue(async () =>
            {
                if (_userService.CurrentUser.IsAdmin == false && _userService.CurrentUser.UserRoles.Contains("Lieferscheinerfassung") == false)
                {
                    await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Keine Berechtigung", $"Der aktuelle Benutzer hat nicht die Berechtigung für die LS-Erfassung.");
                    AppCommon.Shell.SetNoPageActive();
                }
            });

            ReloadFileList();
        }

        /// <summary>
        /// Empties the viewer and drops the page boxes, which returns page selection to
        /// whole-document mode.
        /// </summary>
        public void ResetPDF()
        {
            PdfWebViewSource = new("about:blank");
            PageCBs = null;
        }

        /******************************************************************
         * Commands
         ******************************************************************/
        #region Commands ******************************************************************************************************************

        [RelayCommand]
        private async Task RemoveFile()
        {
            string text = "Soll die aktuelle Datei entfernt werden?";
            // A confirmed file is moved into the dated backup subfolder beside it rather than
            // deleted, then the list is rebuilt.
            bool? isOk = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Löschen", text, "Ja", "", "Nein");
            if (isOk.HasValue && isOk.Value == true)
            {
                MovePdfToBackupDirectory();
                ReloadFileList();
            }
        }

        [RelayCommand]
        private async Task ShowLieferantSelectDialog()
        {
            try
            {
                // Null means the dialog closed without a choice, so the current supplier stays.
                var lief = await Views.Dialog.SelectLieferanten.SelectLieferantDialogAsync(AppCommon.MainRoot);
                if (lief != null)
                {
                    SelectedLieferant = lief;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler bei der Auswahl des Lieferanten.");
            }
        }

        [RelayCommand]
        private async Task ShowProjektSelectDialog()
        {
            try
            {
                string projektNr = await Views.Dialog.SelectProjekt.SelectProjektDialogAsync(AppCommon.MainRoot);
                if (!string.IsNullOrEmpty(projektNr))
                {
                    // The clerk is read from a static property of the dialog after it closes;
                    // BestellNr is cleared so an order number picked for another project does not
                    // stay attached.
                    _sachbearbeiter = Views.Dialog.SelectProjekt.Sachbearbeiter;
                    ProjektNr = projektNr;
                    BestellNr = string.Empty;
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler bei der Auswahl der Projekt-Nummer.");
            }
        }

        [RelayCommand]
        private async Task ShowBestellNrSelectDialog()
        {
            try
            {
                // Only a true result takes the project, order number and clerk that the dialog
                // left in its static properties.
                var ok = await Views.Dialog.SelectBestellNummer.SelectBestellNummerDialogAsync(AppCommon.MainRoot);
                if (ok == true)
                {
                    ProjektNr = Views.Dialog.SelectBestellNummer.ProjektNummer;
                    BestellNr = Views.Dialog.SelectBestellNummer.BestellNummer;
                    _sachbearbeiter = Views.Dialog.SelectBestellNummer.Sachbearbeiter;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler bei der Auswahl der Bestell-Nummer.");
            }
        }

        /// <summary>
        /// checkBelegExistsInDbBeforeProcess
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteProcessPdf))]
        private async Task ProcessPdf()
        {
            try
            {
                /* Prüfung ob die PDF schon mal in der DB ist. */
                byte[] fileContent = File.ReadAllBytes(_pdfFilePath);
                // The bytes go into a temporary Beleg holding only the file data, just to compute
                // the hash that the database lookup compares.
                Datei datei = new Datei { DateiDaten = fileContent };
                Beleg beleg = new Beleg { Datei = datei };
                beleg.SetFileHash();

                // On a hit the user may move the file to the backup folder; either way editing
                // does not start and the viewer and list are reset.
                if (_belegDbService.IsBelegWithFileHashInDb(beleg.FileHash) == true)
                {
                    string text = "Der Beleg ist in der Datenbank bereits vorhanden und darf nicht erneut erfasst werden.\r\nSoll der Beleg in das Archivverzeichnis verschoben werden?\r\n";
                    bool? isOk = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Fehler", text, "Ja", "", "Nein");
                    if (isOk.HasValue == true && isOk.Value == true)
                    {
                        MovePdfToBackupDirectory();
                    }
                    PdfEditActive = false;

                    FileName = string.Empty;
                    ResetPDF();
                    ReloadFileList();
                    return;
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler bei Prüfung ob PDF schon in der DB ist.");
            }

            // If reading or the lookup throws, the error is only logged and editing starts as for
            // a new file. The command is refreshed by hand because PdfEditActive has no
            // NotifyCanExecuteChangedFor link to it.
            PdfEditActive = true;
            ProcessPdfCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Sets a flag for each empty required field; the supplier is judged by its display text,
        /// which OnSelectedLieferantChanged keeps in step.
        /// </summary>
        private void ValidateErrors()
        {
            LieferantHasError = string.IsNullOrEmpty(SelectedLieferantText);
            BelegDatumHasError = string.IsNullOrEmpty(BelegDatum);
            BelegNummerHasError = string.IsNullOrEmpty(BelegNr);
            ProjektNummerHasError = string.IsNullOrEmpty(ProjektNr);
        }

        private void ClearErrors()
        {
            LieferantHasError = false;
            BelegDatumHasError = false;
            BelegNummerHasError = false;
            ProjektNummerHasError = false;
        }

        /// <summary>
        /// Processing can start only with a file selected and no capture already running.
        /// </summary>
        private bool CanExecuteProcessPdf()
        {
            return PdfEditActive == false && string.IsNullOrEmpty(SelectedPdfFile) == false;
        }

        [RelayCommand]
        private async Task CancelProcessPdf()
        {
            string text = "Wollen Sie die Bearbeitung des Dokumentes wirklich beenden?";
            bool? isOk = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Bearbeiten beenden?", text, "Beenden", "", "Fortsetzen");
            if (isOk.HasValue == false || isOk.Value == false)
                return;

            // The archive question is asked only when the MoveProcessedDoksToArchive setting reads
            // true.
            if (IsMoveFileToArchiveActive() == true)
            {
                text = "Soll die originale PDF-Datei in den Archiv-Ordner verschoben werden?";
                isOk = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "PDF verschieben?", text, "Ja", "", "Nein");
                if (isOk.HasValue == true && isOk.Value == true)
                {
                    MovePdfToBackupDirectory();
                }
            }

            PdfEditActive = false;
            // ClearInput runs before ClearErrors because emptying the fields fires the change
            // handlers, whose ValidateErrors calls would flag them again.
            ClearInput();
            ClearErrors();
            ResetPDF();
            ReloadFileList();
        }

        [RelayCommand]
        private void ReloadFileList()
        {
            PdfFiles = GetPDFFileList();
        }

        /// <summary>
        /// Null boxes mean whole-document mode, which counts as a selection. Otherwise at least one
        /// box must be both checked and enabled, so pages already stored do not count; an empty
        /// list gives false.
        /// </summary>
        private bool AnyCBsChecked()
        {
            if (PageCBs == null)
                return true;

            if (PageCBs is not null && PageCBs.Count > 0)
            {
                return PageCBs.Any((CheckBox cb) => { return cb.IsChecked == true && cb.IsEnabled == true; });
            }
            return false;
        }

        /// <summary>
        /// Tells whether the source can be taken unchanged. Null boxes mean yes. Any disabled box
        /// means some pages were already stored, so the rest must be extracted even if every
        /// remaining box is checked. Otherwise every box must be checked. Example: three enabled,
        /// checked boxes give true; once one is disabled they give false.
        /// </summary>
        private bool allCbsChecked()
        {
            if (PageCBs == null)
                return true;
            if (PageCBs.Any((CheckBox cb) => { return cb.IsEnabled == false; }) == true)
                return false;

            foreach (CheckBox cb in PageCBs)
            {
                if (cb.IsChecked == true)
                    continue;

                return false;
            }

            return true;
        }

        #endregion Commands

        /// <summary>
        /// PdfWebViewSource
        /// </summary>
        /// <param name="filePath"></param>
        ///  Pdf Control kann keine Dateien laden, die nicht mit einem bekannten 
        ///  Dateinamen enden. https://github.com/microsoft/microsoft-ui-xaml/issues/9497
        ///  VM Code muss unter LoadPDFAsync die Pdf von file://*.pdf anstatt file://pdfid
        ///  laden.

        private async Task<bool> LoadPDFAsync(string filePath)
        {
            try
            {
                // An empty path counts as a failed load, which makes the caller reset the viewer.
                if (string.IsNullOrEmpty(filePath) == true)
                    return false;

                // Building the Uri can throw for a malformed path; the catch below then resets the
                // viewer and shows the message.
                PdfWebViewSource = new Uri($"file://{filePath}");

                FileName = Path.GetFileName(filePath);

                _pdfFilePath = filePath;
                Log.Information($"PDF-Datei {filePath} geladen.");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Öffnen der PDF-Datei");
                ResetPDF();

                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Die PDF-Datei konnte nicht eingelesen werden!" + Environment.NewLine + $"Fehler: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Wired to both Checked and Unchecked of every page box, since box state is not an
        /// observable property and the create command would otherwise not re-evaluate.
        /// </summary>
        private void CheckBox_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            CreatePDFCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Gate for CreatePDF: a page selection or whole-document mode plus project number, note
        /// number, supplier and note date must be present; format and range checks follow in
        /// CheckBelegData.
        /// </summary>
        private bool CanCreatePDF()
        {
            if (AnyCBsChecked() == false)
                return false;
            if (string.IsNullOrEmpty(ProjektNr))
                return false;
            if (string.IsNullOrEmpty(BelegNr))
                return false;
            if (SelectedLieferant == null)
                return false;
            if (string.IsNullOrEmpty(BelegDatum))
                return false;

            return true;
        }

        [RelayCommand(CanExecute = nameof(CanCreatePDF))]
        private async Task CreatePDF()
        {
            try
            {
                // Every failed check is listed in one message, and nothing is written.
                if (CheckBelegData(out List<string> errors) == false)
                {
                    string errText = $"Folgende Daten sind nicht korrekt:{Environment.NewLine}";
                    errText += string.Join(Environment.NewLine, errors);
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", errText, "Schließen");
                    return;
                }

                /* versuche Lieferscheine mit der Belegnummer vom Lieferanten zu finden.  */
                Beleg exitingFromDB = _belegDbService.GetLieferscheinForLieferant(SelectedLieferant.AdrKuerzel, BelegNr);
                // If this supplier already has a delivery note with this number, its file and
                // positions are loaded into that instance.
                if (exitingFromDB is not null)
                {
                    _belegDbService.LoadDatei(exitingFromDB);
                    _belegDbService.LoadPositionen(exitingFromDB);
                }

                /* Erzeuge Neuen Lieferschein aus den Eingabewerten */
                Beleg beleg = BelegFromInput();
                if (beleg == null)
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", $"Der Beleg konnte wegen Eingabefehler nicht erfasst werden.");
                    return;
                }

                /* Datei-Name Bauen 
                 * -----------------------------------------------------------------------------------*/
                string fileName = $"{beleg.BelegDatum:yyyyMMdd}-{ProjektNr}-{BestellNr}-{BelegNr}-{beleg.LieferantAdressKuerzel}.pdf";
                // Slashes are replaced because the pieces come from user input and would otherwise
                // form subfolders. Example: ProjektNr P100, empty BestellNr, BelegNr A/7 and
                // Kürzel XY give a name ending in -P100--A_7-XY.pdf.
                fileName = fileName.Replace('\\', '_');
                fileName = fileName.Replace('/', '_');

                // Output goes into a subfolder named after today's date inside the capture folder;
                // GetPDFFileList reads only the top level, so created files do not show up in the
                // list.
                string erfassungPath = Path.Combine(GetErfassungFolder(), DateTime.Now.ToString("yyyyMMdd"));
                FileEx.EnsureDirectoryExists(erfassungPath);

                string pdfPath = Path.Combine(erfassungPath, fileName);



                /* Eingelesene PDF-, bzw. in dem .NET Control angezeigte Seiten in Dokument übernehmen -----------------*/
                byte[] fileToSave = null;
                // With pages excluded or already used, only checked and enabled pages are copied
                // into a new document. _pdfDocument is set here because allCbsChecked returns
                // false only with non-null boxes, and the boxes are filled only after the file is
                // opened.
                if (allCbsChecked() == false)
                {
                    PdfSharp.Pdf.PdfDocument outputDocument = new PdfSharp.Pdf.PdfDocument();
                    outputDocument.Version = _pdfDocument.Version;
                    outputDocument.Info.Elements.SetString("/Producer", "SolmeRo");
                    outputDocument.Info.Creator = "EinkaufsMonitor";
                    outputDocument.Info.CreationDate = DateTime.Now.Date;

                    for (int i = 0; i < PageCBs.Count; i++)
                    {
                        CheckBox cb = PageCBs[i];
                        if (cb.IsChecked == true && cb.IsEnabled == true)
                        {
                            outputDocument.AddPage(_pdfDocument.Pages[i]);
                        }
                    }
                    // The saved document is read back into a byte array so the same bytes are
                    // written to disk and stored in the Beleg.
                    MemoryStream outputStream = new MemoryStream();
                    outputDocument.Save(outputStream, false);
                    outputStream.Position = 0;

                    fileToSave = new byte[outputStream.Length];
                    outputStream.Read(fileToSave, 0, (int)outputStream.Length);

                    /* gebündelte PDF speichern. */
                    File.WriteAllBytes(pdfPath, fileToSave);
                }
                else
                {
                    // Whole-document case: the source bytes are stored and the file is copied
                    // unchanged under the new name.
                    fileToSave = File.ReadAllBytes(_pdfFilePath);
                    FileEx.Copy(_pdfFilePath, pdfPath, true);
                }

                /* Datei Eigenschaften in den Beleg übernehmen. */
                string origName = Path.GetFileName(_pdfFilePath);
                // Both the original and the generated file name are kept with the file data.
                beleg.SetDatei(fileToSave, "PDF", origName, fileName, false);

                beleg.KeinePruefung = SelectedLieferant.KWP_eRechnungskontrolle;

                _belegDbService.SaveBelegToDB(beleg, true);

                // Both the database save and the archive hand-off run inside the try, so a failure
                // in either logs the error and skips the confirmation.
                KwpArchivDb.MoveToKwpArchivDb(_kwpDataService, _settingsService, beleg, null);

                /* CheckBoxen als bearbeitet markieren. */
                if (PageCBs != null)
                {
                    // Every checked box is disabled so its pages count as used; AnyCBsChecked and
                    // the page extraction then skip them.
                    foreach (CheckBox cb in PageCBs)
                    {
                        if (cb.IsChecked == true)
                        {
                            cb.IsEnabled = false;
                        }
                    }
                }

                string text = $"Der Beleg wurde angelegt.";

                bool moveFile = IsMoveFileToArchiveActive();
                // All pages are done when no enabled box remains, or when there are no boxes
                // because the whole file was taken.
                bool allPagesCreated = PageCBs == null ? true : !PageCBs.Any((CheckBox cb) => { return cb.IsEnabled == true; });
                if (moveFile == true && allPagesCreated == true)
                {
                    // The source moves only when the archive setting is on and nothing is left to
                    // capture, so a partly split PDF stays in place.
                    string bkPath = MovePdfToBackupDirectory();
                    text += Environment.NewLine + $"Die Quell-PDF-Datei wurde vollständig bearbeitet und in das Verzeichnis {bkPath} verschoben";
                }


                /* PDF Viewer zurücksetzen 
                 * ------------------------------------------------*/
                if (allPagesCreated == true)
                {
                    // With pages left, the viewer and edit mode stay so the remaining pages can be
                    // captured as another note.
                    PdfEditActive = false;
                    FileName = string.Empty;
                    PageCBs = null;
                    ResetPDF();

                    ReloadFileList();
                }

                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Beleg erzeugt", text, "Schließen");
                // The inputs are emptied for the next note; their change handlers re-run
                // ValidateErrors and so flag the emptied fields.
                ClearInput();
                CreatePDFCommand.NotifyCanExecuteChanged();                
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler beim erzeugen der PDF-Datei.");
            }
        }

        /// <summary>
        /// Setting SelectedLieferant to null makes its handler empty the display text without
        /// validating.
        /// </summary>
        private void ClearInput()
        {
            SelectedLieferant = null;
            BelegDatum = string.Empty;
            ProjektNr = string.Empty;
            BestellNr = string.Empty;
            BelegNr = string.Empty;
            VorgangsNr = string.Empty;
            KundenAuftragNr = string.Empty;
            KundenAuftragText = string.Empty;
            _sachbearbeiter = string.Empty;
        }

        /// <summary>
        /// Moves the loaded file into a subfolder named after today's date beside it and returns
        /// that folder; on any failure it only logs and returns an empty string.
        /// </summary>
        private string MovePdfToBackupDirectory()
        {
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(_pdfFilePath), DateTime.Now.ToString("yyyyMMdd"));
                string bkFilePath = Path.Combine(path, Path.GetFileName(_pdfFilePath));
                if (Directory.Exists(path) == false)
                    Directory.CreateDirectory(path);

                FileEx.Move(_pdfFilePath, bkFilePath, true);                

                Log.Information($"Belegerfassung: Datei {Path.GetFileName(_pdfFilePath)} verschoben in das Verzeichnis {path}");
                return path;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler beim Verschieben einer Datei in das Backup-Verzeichnis");
            }
            return string.Empty;
        }

        /// <summary>
        /// Only the text true, in any letter case, turns the setting on.
        /// </summary>
        private bool IsMoveFileToArchiveActive()
        {
            return _settingsService.GetValue(BelegErfassungKeys.MoveProcessedDoksToArchive, "").ToLower().Equals("true");
        }

        private void SetHeadersForLieferschein()
        {
            BelegNummerHeaderText ="Lieferschein-Nr.";
        }


        /// <summary>
        /// BelegFromInput
        /// </summary>
        /// <returns></returns>
        private Beleg BelegFromInput()
        {
            // Maps the inputs and the selected supplier onto a new Beleg of type delivery note.
            // Any exception is logged and gives null, which CreatePDF reports as an input error.
            try
            {
                Beleg beleg = new Beleg();

                DateTime belegDatum = DateTime.Now.Date;
                DateTime liefDatum = DateTime.Now.Date;

                beleg.LieferantAdressKuerzel = SelectedLieferant.AdrKuerzel;
                beleg.LieferantKatalogName = SelectedLieferant.KatalogName;
                beleg.LieferantenNummer = SelectedLieferant.KreditorenNummer;
                beleg.LieferantUsStId = SelectedLieferant.UsStId;
                beleg.KundenNummer = SelectedLieferant.EigeneKundenNummer;
                beleg.KeinePruefung = SelectedLieferant.KWP_eRechnungskontrolle;
                // TryParse leaves DateTime.MinValue on failure, overwriting the default of
                // today set above.
                DateTime.TryParse(BelegDatum, new CultureInfo("de-DE"), DateTimeStyles.AllowWhiteSpaces, out belegDatum);
                beleg.BelegDatum = belegDatum;
                // LieferDatum must match d.M.yyyy exactly. OnBelegDatumChanged copies only dates
                // that passed CheckDateValid, whose pattern fits this format, so a copied date
                // parses here.
                DateTime.TryParseExact(LieferDatum,"d.M.yyyy", new CultureInfo("de"), DateTimeStyles.AllowWhiteSpaces, out liefDatum);
                beleg.LieferDatum = liefDatum;
                beleg.ProjektNummer = ProjektNr;
                beleg.BestellNummer = BestellNr;
                // Both the process number and the note number take BelegNr.
                beleg.VorgangsNummer = BelegNr;
                beleg.BelegNummer = BelegNr;
                beleg.KundenauftragsNummer = KundenAuftragNr;
                beleg.KundenauftragsText = KundenAuftragText;
                beleg.Sachbearbeiter = _sachbearbeiter;
                string belegArtKz = BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF);
                beleg.BelegArt = belegArtKz;

                return beleg;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler bei der Übernahme der Eingabewerte in der Belegerfassung");
            }
            return null;
        }

        /// <summary>
        /// CheckDateValid
        /// </summary>
        /// <param name="date"></param>
        /// <param name="datum"></param>
        /// <returns></returns>
        private bool CheckDateValid(string date, out DateTime datum)
        {
            // True only for text in day.month.four-digit-year form that is also a real date. The
            // regex allows single-digit day and month and day 31 in every month, so the culture
            // parse must reject impossible dates. Example: day 31 in month 2 passes the regex but
            // fails TryParse.
            datum = DateTime.Now;
            try
            {
                /* Datum kann nicht leer sein */
                if (string.IsNullOrEmpty(date) == true)
                    return false;

                // RegEx zur Überprüfung des deutschen Datumsformats "dd.mm.yyyy"
                string pattern = @"^(0?[1-9]|[12][0-9]|3[01])\.(0?[1-9]|1[0-2])\.\d{4}$";

                // Pattern erfüllt?
                if (Regex.IsMatch(date, pattern) == false)
                    return false;

                /* Datum parsen */
                if (DateTime.TryParse(date, new CultureInfo("de-DE"), DateTimeStyles.AllowWhiteSpaces, out datum) == false)
                    return false;

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Collects readable error texts. The only rule is that the note date parses under German
        /// culture, with a year from ten years before to two years after the current year; with
        /// current year Y, years Y-11 and Y+3 are rejected.
        /// </summary>
        private bool CheckBelegData(out List<string> errors)
        {
            errors = new List<string>();

            string kuerzel = SelectedLieferant.AdrKuerzel;
            string belegNr = BelegNr;

            // BelegDatum
            if (DateTime.TryParse(BelegDatum, new CultureInfo("de-DE"), DateTimeStyles.AllowWhiteSpaces, out DateTime datum) == false)
            {
                errors.Add("Belegdatum ungültiges Format.");
            }
            else
            {
                int currentYear = DateTime.Now.Year;
                if (datum.Year < currentYear - 10 || datum.Year > currentYear + 2)
                {
                    errors.Add("Belegdatum ungültiger Wert.");
                }
            }

            if (errors.Count > 0)
                return false;

            return true;
        }

        /******************************************************************
         * Properties und Methoden zur Lieferanten-Liste
         ******************************************************************/
        #region Properties&Methoden_LieferantenListe ******************************************************************************************************************


        /// <summary>
        /// GetPDFFileList
        /// </summary>
        /// <returns></returns>
        private List<string> GetPDFFileList()
        {
            try
            {
                string erfPath = GetErfassungFolder();

                /* tausche # im Dateinamen */
                foreach (string filePath in Directory.GetFiles(erfPath, "*.pdf").ToList())
                {
                    if (filePath.Contains('#') == true)
                    {
                        string newPath = filePath.Replace('#', '_');

                        FileEx.Move(filePath, newPath, true);
                    }
                }

                /* Alle Datei-Namen im Pfad holen */
                List<string> fileNames = Directory.GetFiles(erfPath, "*.pdf").Select((string p) => { return Path.GetFileName(p); }).ToList();

                return fileNames;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler bei GetPDFFileList, Belegerfassung");
            }
            return new List<string>();
        }

        /// <summary>
        /// GetErfassungFolder
        /// </summary>
        /// <returns></returns>
        private string GetErfassungFolder()
        {
            // The capture folder is the configured data directory plus LS-Erfassung; if creating
            // it fails, the error is only logged and the path is still returned.
            string path = Path.Combine(_settingsService.GetValue(EmKeys.DatenVerzeichnis, ""), "LS-Erfassung");

            try
            {
                FileEx.EnsureDirectoryExists(path);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Das LS-Erfassung Verz. konnte nicht angelegt werden.");
            }

            return path;
        }

        #endregion Properties&Methoden_LieferantenListe


        /// <summary>
        /// An empty selection or a failed load clears the viewer and disables select-all. Otherwise
        /// the boxes are dropped and the initial select-all value comes from the
        /// SelectAllPagesInitially setting. OnAllCheckedChanged is called directly because the
        /// generated setter skips the handler when the value is unchanged.
        /// </summary>
        async partial void OnSelectedPdfFileChanged(string value)
        {
            if (string.IsNullOrEmpty(value) == true)
            {
                ResetPDF();
                AllCheckEnabled = false;
                return;
            }

            string path = Path.Combine(GetErfassungFolder(), value);
            PageCBs = null;

            if (await LoadPDFAsync(path) == false)
            {
                ResetPDF();
                AllCheckEnabled = false;
                return;
            }

            AllCheckEnabled = true;
            AllChecked = _settingsService.GetValue(BelegErfassungKeys.SelectAllPagesInitially, "").ToLower().Equals("true");
            OnAllCheckedChanged(AllChecked);

            ProcessPdfCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Null, or true without boxes, leaves whole-document mode alone. The first false opens the
        /// PDF and builds one unchecked box per page, so unticking select-all is the way into page
        /// selection. A four-page file gives Seite 1 to Seite 4. Then every enabled box takes the
        /// value and used pages keep theirs; if opening fails, the error is logged and no boxes
        /// exist.
        /// </summary>
        partial void OnAllCheckedChanged(bool? value)
        {
            if (value.HasValue == false || (PageCBs == null && value.Value == true))
            {
                return;
            }

            if (value.Value == false && PageCBs == null)
            {
                /* Erzeuge CheckBoxen. -------------------------------------------------------*/
                try
                {
                    _pdfDocument = PdfSharp.Pdf.IO.PdfReader.Open(_pdfFilePath, PdfDocumentOpenMode.Import);
                    int count = _pdfDocument.PageCount;

                    var cbList = new List<CheckBox>();
                    for (int i = 0; i < count; i++)
                    {
                        var cb = new CheckBox { Content = $"Seite {i + 1}" };
                        cb.Checked += CheckBox_Checked;
                        cb.Unchecked += CheckBox_Checked;
                        cbList.Add(cb);
                    }
                    PageCBs = cbList;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Fehler in PDF-Datei {_pdfFilePath}");
                    return;
                }
            }

            foreach (CheckBox cb in PageCBs)
            {
                if (cb.IsEnabled == true)
                {
                    cb.IsChecked = value.Value;
                }
            }
        }

        /// <summary>
        /// A cleared supplier empties the display text and returns without validating; otherwise
        /// the address short name is shown and the flags are refreshed.
        /// </summary>
        partial void OnSelectedLieferantChanged(LieferantInfos value)
        {
            if (value == null)
            {
                SelectedLieferantText = string.Empty;
                return;
            }

            SelectedLieferantText = value.AdrKuerzel;
            ValidateErrors();
        }

        /// <summary>
        /// Entering edit mode shows the flags for fields that are still empty; leaving edit mode
        /// clears them.
        /// </summary>
        partial void OnPdfEditActiveChanged(bool value)
        {
            if (value == true)
                ValidateErrors();
            else
                ClearErrors();
        }

        partial void OnBelegNrChanged(string value)
        {
            ValidateErrors();
        }

        partial void OnProjektNrChanged(string value)
        {
            ValidateErrors();
        }

        /// <summary>
        /// Only a date that passes CheckDateValid is copied into LieferDatum, so a half-typed note
        /// date does not overwrite the delivery date.
        /// </summary>
        partial void OnBelegDatumChanged(string value)
        {
            CreatePDFCommand.NotifyCanExecuteChanged();
            ValidateErrors();

            if (CheckDateValid(BelegDatum, out DateTime datum) == false)
            {
                return;
            }

            /* LiefDatum = BelegDatum, wenn BelegDatum gültig. */
            LieferDatum = value;
        }

    }
}
