/*
 * Drives the screen that turns PDF files in the data directory's Erfassung folder into Beleg
 * records. Selecting a file shows it through a file Uri and can build a per-page selection.
 * ProcessPdf then refuses files whose hash is already stored and switches into edit mode.
 * Property-changed hooks keep the entered amounts, tax, Skonto values and due dates in step, and
 * they refresh the error flags and the CreatePDF command. CreatePDF checks the input, builds a
 * Beleg, writes the whole or partial PDF into a dated subfolder and saves it, and once no page is
 * left it can move the source file to the archive folder. The loaded path, the imported document
 * and the page checkboxes are the state these steps share.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.Setting.BelegErfassung;
using EinkaufsMonitor.Views.Dialog;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Helper;
using SolmeRo.Common.Views;
using Microsoft.UI.Xaml.Controls;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Serilog;
using EinkaufsMonitorBL.Data.HT;

#endregion

namespace EinkaufsMonitor.ViewModels;

[SuppressMessage("ReSharper", "PartialTypeWithSinglePart")]
public partial class BelegErfassungViewModel : ObservableObject
{
    #region Properties

    /// <summary>
    /// Supplies the data directory, the default tax percent and the archive and page-selection
    /// switches.
    /// </summary>
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Used for the duplicate hash check, the duplicate document-number check and saving the
    /// finished Beleg.
    /// </summary>
    private readonly IBelegDbService _belegDbService;
    private readonly IUserService _userService;
    /// <summary>
    /// Called after saving to check project and order numbers; its failures are only logged.
    /// </summary>
    private readonly IKwpErService _kwpErService;
    /// <summary>
    /// Tax percent read once in the constructor and used when the net amount is derived from the
    /// gross amount.
    /// </summary>
    private readonly decimal _mwst;

    [ObservableProperty]
    private Uri? pdfWebViewSource;

    [ObservableProperty]
    private string? fileName;

    /// <summary>
    /// Holds file names only; OnSelectedPdfFileChanged combines them with the Erfassung folder.
    /// </summary>
    [ObservableProperty]
    private List<string> pdfFiles;

    [ObservableProperty]
    private string? selectedPdfFile;

    /// <summary>
    /// OnAllCheckedChanged ignores null; true and false set every enabled page checkbox.
    /// </summary>
    [ObservableProperty]
    private bool? allChecked;

    [ObservableProperty]
    private bool allCheckEnabled;

    /// <summary>
    /// 0 means Rechnung, any other value Lieferschein: this switches the headers, makes the gross
    /// amount optional in CanCreatePDF and picks the Lieferschein kind in BelegFromInput.
    /// </summary>
    [ObservableProperty]
    private int selectedBelegArtNr;

    [ObservableProperty]
    private string? lieferantFilter;

    /// <summary>
    /// Setting it runs OnSelectedLieferantChanged, which fills the supplier text, refreshes the
    /// error flags and applies the supplier's payment terms.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
    private LieferantInfos? selectedLieferant;

    [ObservableProperty]
    private string? selectedLieferantText;

    /// <summary>
    /// True while a document is being captured; it gates ProcessPdf and turns the error flags on or
    /// off.
    /// </summary>
    [ObservableProperty]
    private bool pdfEditActive;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
    private string? belegNr;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
    private string? projektNr;

    [ObservableProperty]
    private string? bestellNr;

    [ObservableProperty]
    private string? vorgangsNr;

    /// <summary>
    /// Amounts and dates are kept as the entered text and are parsed only when calculated or saved.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
    private string? betragNetto;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
    private string? betragBrutto;

    [ObservableProperty]
    private string? kundenAuftragNr;

    [ObservableProperty]
    private string? kundenAuftragText;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
    private string? belegDatum;

    [ObservableProperty]
    private string? leistungsDatum;

    [ObservableProperty]
    private string? skontoDatum;

    /// <summary>
    /// Base for the Skonto calculation; every gross change copies BetragBrutto here.
    /// </summary>
    [ObservableProperty]
    private string? skontoBasis;

    [ObservableProperty]
    private string? betragSkonto;

    /// <summary>
    /// SkontoBasis minus BetragSkonto, formatted with two decimals.
    /// </summary>
    [ObservableProperty]
    private string? zahlBetragSkonto;

    [ObservableProperty]
    private string? prozentSkonto;

    [ObservableProperty]
    private string? nettoDatum;

    [ObservableProperty]
    private string? belegNummerHeaderText;

    [ObservableProperty]
    private string? vorgangsNummerHeaderText;

    /// <summary>
    /// Error flags mark empty required fields; ValidateErrors sets them and ClearErrors resets
    /// them.
    /// </summary>
    [ObservableProperty]
    private bool lieferantHasError;

    [ObservableProperty]
    private bool belegDatumHasError;

    [ObservableProperty]
    private bool belegNummerHasError;

    [ObservableProperty]
    private bool projektNummerHasError;

    [ObservableProperty]
    private bool bruttoBetragHasError;

    [ObservableProperty]
    private bool nettoFaelligkeitHasError;

    [ObservableProperty]
    private bool isAbbuchung;

    /// <summary>
    /// Filling the Skonto amount disables the percent field, and filling the percent disables the
    /// amount, until the filled field is emptied again.
    /// </summary>
    [ObservableProperty]
    private bool isSkontoBetragEnabled = true;

    [ObservableProperty]
    private bool isSkontoProzentEnabled = true;

    /// <summary>
    /// Null means the whole file is used without a page selection. Otherwise there is one checkbox
    /// per page, and a disabled box marks a page already stored in an earlier Beleg.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreatePDFCommand))]
    private List<CheckBox>? pageCBs;

    #endregion Properies

    #region privat Property

    /// <summary>
    /// Opened in import mode only when page checkboxes are built, so that pages can be copied into
    /// a new document.
    /// </summary>
    private PdfDocument? _pdfDocument;
    /// <summary>
    /// Full path of the loaded file, read by ProcessPdf, CreatePDF and MovePdfToBackupDirectory.
    /// </summary>
    private string _pdfFilePath = string.Empty;
    /// <summary>
    /// Guard that keeps the Skonto amount and percent hooks from recomputing each other in a loop.
    /// </summary>
    private bool _skontoChangeActive;
    /// <summary>
    /// Set while the gross hook writes BetragNetto, so the net hook does not write a gross amount
    /// back.
    /// </summary>
    private bool _changeingBrutto;
    /// <summary>
    /// Filled from the project or order dialogs and cleared by ClearInput.
    /// </summary>
    private string _sachbearbeiter = string.Empty;
    /// <summary>
    /// Set while HandleSkontoDatumUndProzent runs; a call made during that time returns at once.
    /// </summary>
    private bool _handleSkontoAktiv;

    #endregion privat Property

    #region Constructor

    public BelegErfassungViewModel(
        ISettingsService settingsService,
        IBelegDbService belegDbService,
        IUserService userService,
        IKwpErService kwpErService)
    {
        _settingsService = settingsService;
        _belegDbService = belegDbService;
        _userService = userService;
        _kwpErService = kwpErService;

        // Rechnung headers match the default SelectedBelegArtNr of 0.
        ResetPDF();
        ReloadFileList();
        SetHeadersForRechnung();

        // Convert.ToDecimal parses the setting with the current culture; text it cannot parse
        // throws out of the constructor.
        _mwst = Convert.ToDecimal(_settingsService.GetValue(BelegErfassungKeys.DefaultTaxPercent));
    }

    #endregion

    #region Navigation

    public void NavigatedTo()
    {
        // Supplier data is fetched on a worker thread and not awaited, so navigation does not wait
        // for it.
        _ = Task.Run(SelectLieferanten.GetLieferantenInfos);

        // The permission check is queued on the UI dispatcher because it shows a dialog; without
        // admin rights or the "Sachbearbeitung" role the page is closed after the message.
        _ = SolmeRo.Common.AppCommon.MainRoot.DispatcherQueue.TryEnqueue(
            async () =>
            {
                if (!_userService.CurrentUser.IsAdmin && !_userService.CurrentUser.UserRoles.Contains("Sachbearbeitung"))
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Keine Berechtigung", "Der aktuelle Benutzer hat nicht die Berechtigung für die Belegerfassung.");
                    AppCommon.Shell.SetNoPageActive();
                }
            });

        // Reading the list again on each visit shows the folder's current PDF files.
        ReloadFileList();
    }

    public void ResetPDF()
    {
        // about:blank empties the viewer; clearing PageCBs returns to whole-file mode and
        // re-evaluates CreatePDF.
        PdfWebViewSource = new Uri("about:blank");
        PageCBs = null;
    }

    #endregion

    #region Commands

    [RelayCommand]
    private async Task RemoveFile()
    {
        var question = "Soll die aktuelle Datei entfernt werden?";
        var yesNo = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Löschen", question, "Ja", "", "Nein");
        if (yesNo is not true) return;

        // The file is moved into the dated subfolder instead of deleted, which also drops it from
        // the top-level list.
        MovePdfToBackupDirectory();
        ReloadFileList();
    }

    [RelayCommand]
    private async Task ShowLieferantSelectDialog()
    {
        try
        {
            // A null result leaves the current supplier unchanged.
            var lieferant = await SelectLieferanten.SelectLieferantDialogAsync(AppCommon.MainRoot);
            if (lieferant != null)
            {
                SelectedLieferant = lieferant;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei der Auswahl des Lieferanten.");
        }
    }

    [RelayCommand]
    private async Task ShowProjektSelectDialog()
    {
        try
        {
            var projektNr = await SelectProjekt.SelectProjektDialogAsync(AppCommon.MainRoot);
            if (!string.IsNullOrEmpty(projektNr))
            {
                // The dialog class is read after it closes, and only a non-empty project number is
                // taken.
                _sachbearbeiter = SelectProjekt.Sachbearbeiter;
                ProjektNr = projektNr;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei der Auswahl der Projekt-Nummer.");
        }
    }

    [RelayCommand]
    private async Task ShowBestellNrSelectDialog()
    {
        try
        {
            if (await SelectBestellNummer.SelectBestellNummerDialogAsync(AppCommon.MainRoot))
            {
                // A true result takes project, order number and person together, so an earlier
                // ProjektNr is replaced.
                ProjektNr = SelectBestellNummer.ProjektNummer;
                BestellNr = SelectBestellNummer.BestellNummer;
                _sachbearbeiter = SelectBestellNummer.Sachbearbeiter;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei der Auswahl der Bestell-Nummer.");
        }
    }

    [RelayCommand(CanExecute = nameof(CanExecuteProcessPdf))]
    private async Task ProcessPdf()
    {
        try
        {
            // The whole file is read to compute its hash; if a Beleg with the same hash is already
            // stored, the file cannot be captured again.
            var pdfBytes = File.ReadAllBytes(_pdfFilePath);
            var datei = new Datei { DateiDaten = pdfBytes };
            var beleg = new Beleg { Datei = datei };

            beleg.SetFileHash();
            if (_belegDbService.IsBelegWithFileHashInDb(beleg.FileHash))
            {
                var message = "Der Beleg ist in der Datenbank bereits vorhanden und darf nicht erneut erfasst werden.\r\n" +
                              "Soll der Beleg in das Archivverzeichnis verschoben werden?\r\n";
                var yesNo = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Fehler", message, "Ja", "", "Nein");
                if (yesNo is true)
                {
                    MovePdfToBackupDirectory();
                }

                // In the duplicate case the screen goes back to the file list without entering
                // edit mode.
                PdfEditActive = false;
                FileName = string.Empty;
                ResetPDF();
                ReloadFileList();

                return;
            }
        }
        catch (Exception ex)
        {
            // A failed check is only logged, and edit mode is still entered below.
            Log.Error(ex, "Fehler bei Prüfung ob PDF schon in der DB ist.");
        }

        PdfEditActive = true;

        // PdfEditActive carries no command notification, so the command is told here that it is
        // now disabled.
        ProcessPdfCommand.NotifyCanExecuteChanged();
    }

    private void ValidateErrors()
    {
        // These flags test only for empty text; CheckBelegData parses the values later.
        LieferantHasError = string.IsNullOrEmpty(SelectedLieferantText);
        BelegDatumHasError = string.IsNullOrEmpty(BelegDatum);
        BelegNummerHasError = string.IsNullOrEmpty(BelegNr);
        ProjektNummerHasError = string.IsNullOrEmpty(ProjektNr);
        BruttoBetragHasError = string.IsNullOrEmpty(BetragBrutto);
        NettoFaelligkeitHasError = string.IsNullOrEmpty(NettoDatum);
    }

    private void ClearErrors()
    {
        LieferantHasError = false;
        BelegDatumHasError = false;
        BelegNummerHasError = false;
        ProjektNummerHasError = false;
        BruttoBetragHasError = false;
        NettoFaelligkeitHasError = false;
    }

    private bool CanExecuteProcessPdf()
    {
        // ProcessPdf is available only outside edit mode and with a file selected.
        return !PdfEditActive && !string.IsNullOrEmpty(SelectedPdfFile);
    }

    [RelayCommand]
    private async Task CancelProcessPdf()
    {
        var message = "Wollen Sie die Bearbeitung des Dokumentes wirklich beenden?";
        var cancel = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Bearbeiten beenden?", message, "Beenden", "", "Fortsetzen");
        if (cancel is not true) return;

        #region PDF-Datei archivieren

        // The archive question comes only when the MoveProcessedDoksToArchive setting is true.
        if (IsMoveFileToArchiveActive())
        {
            message = "Soll die originale PDF-Datei in den Archiv-Ordner verschoben werden?";
            var yesNo = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "PDF verschieben?", message, "Ja", "", "Nein");
            if (yesNo is true)
            {
                MovePdfToBackupDirectory();
            }
        }

        #endregion

        #region Anzeigefelder zurücksetzen

        PdfEditActive = false;
        // ClearErrors must follow ClearInput, because emptying the fields fires hooks that call
        // ValidateErrors and would set every error flag.
        ClearInput();
        ClearErrors();
        ResetPDF();
        ReloadFileList();

        #endregion
    }

    [RelayCommand]
    private void ReloadFileList()
    {
        PdfFiles = GetPDFFileList();
    }

    #endregion

    #region Pdf Anlegen

    private bool AnyCBsChecked()
    {
        // Without checkboxes the whole file is used, which counts as selected; an empty list
        // counts as nothing selected.
        if (PageCBs == null) return true;

        if (PageCBs is not { Count: > 0 }) return false;
        // Disabled pages are already stored and do not count, even when checked.
        return PageCBs.Any(cb => cb.IsChecked == true && cb.IsEnabled);
    }

    /// <summary>
    /// A disabled page means part of the file is already stored, so a partial PDF is built. Only
    /// when every page is enabled and checked is the whole source file copied.
    /// </summary>
    private bool allCbsChecked()
    {
        // Null means whole-file mode, so CreatePDF copies the source file unchanged.
        if (PageCBs == null) return true;

        foreach (var cb in PageCBs)
        {
            if (!cb.IsEnabled) return false;
            if (cb.IsChecked != true) return false;
        }

        return true;
    }

    private async Task<bool> LoadPDFAsync(string? filePath)
    {
        try
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            // A path that the Uri constructor rejects throws here and is reported by the catch
            // below.
            PdfWebViewSource = new Uri($"file://{filePath}");
            FileName = Path.GetFileName(filePath);

            // Only a successful load updates _pdfFilePath, so later moves and copies act on this
            // file.
            _pdfFilePath = filePath;
            Log.Information($"PDF-Datei {filePath} geladen.");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Öffnen der PDF-Datei");
            ResetPDF();
            await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Die PDF-Datei konnte nicht eingelesen werden!" + Environment.NewLine + "Fehler: " + ex.Message);
        }

        return false;
    }

    private void CheckBox_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Only the Checked event is subscribed, so the command is re-evaluated when a box is
        // ticked.
        CreatePDFCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The gross amount is required only for a Rechnung. Date formats and value ranges are checked
    /// later, in CheckBelegData.
    /// </summary>
    private bool CanCreatePDF()
    {
        if (!AnyCBsChecked())
        {
            return false;
        }

        if (string.IsNullOrEmpty(ProjektNr))
        {
            return false;
        }

        if (string.IsNullOrEmpty(BetragNetto))
        {
            return false;
        }

        if (SelectedBelegArtNr == 0 &&
            string.IsNullOrEmpty(BetragBrutto))
        {
            return false;
        }

        if (string.IsNullOrEmpty(BelegNr))
        {
            return false;
        }

        if (SelectedLieferant == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(BelegDatum))
        {
            return false;
        }

        return true;
    }

    [RelayCommand(CanExecute = nameof(CanCreatePDF))]
    private async Task CreatePDF()
    {
        try
        {
            // All failed checks are joined into one dialog, and nothing is written.
            if (!CheckBelegData(out var errors))
            {
                var eMsg = "Folgende Daten sind nicht korrekt:" + Environment.NewLine;
                eMsg += string.Join(Environment.NewLine, errors);
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", eMsg, "Schließen");

                return;
            }

            // BelegFromInput returns null when parsing throws; then nothing is written.
            var beleg = BelegFromInput();
            if (beleg == null)
            {
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Der Beleg konnte wegen Eingabefehler nicht erfasst werden.");
                return;
            }

            // The name is built from the Beleg date as yyyyMMdd, the project, order and document
            // numbers and the supplier short name. Slashes and backslashes become '_' so they
            // cannot add path levels; for example, document number "R/42" becomes "R_42".
            var newPdfFileName = $"{beleg.BelegDatum:yyyyMMdd}-{ProjektNr}-{BestellNr}-{BelegNr}-{beleg.LieferantAdressKuerzel}.pdf";
            newPdfFileName = newPdfFileName.Replace('\\', '_');
            newPdfFileName = newPdfFileName.Replace('/', '_');
            // Results go into a subfolder of Erfassung named by today's date and created if
            // missing; GetPDFFileList does not list it.
            var newDir = Path.Combine(GetErfassungDirectory(), DateTime.Now.ToString("yyyyMMdd"));
            FileEx.EnsureDirectoryExists(newDir);
            var newPdfFile = Path.Combine(newDir, newPdfFileName);
            byte[] pdfData = null;
            // The partial branch runs only when checkboxes exist, and in that case
            // OnAllCheckedChanged has opened _pdfDocument.
            if (!allCbsChecked())
            {
                var newDoc = new PdfDocument();
                // The new document takes the PDF version of the import-mode source and gets its
                // own producer, creator and creation date.
                newDoc.Version = _pdfDocument!.Version;
                newDoc.Info.Elements.SetString("/Producer", "SolmeRo");
                newDoc.Info.Creator = "EinkaufsMonitor";
                newDoc.Info.CreationDate = DateTime.Now.Date;

                // Checkbox i belongs to page i because the boxes were created in page order; with
                // boxes 2 and 3 checked and enabled in a 4-page file, the new PDF has two pages.
                for (var i = 0; i < PageCBs!.Count; i++)
                {
                    var cb = PageCBs[i];
                    if (cb.IsChecked == true && cb.IsEnabled)
                    {
                        newDoc.AddPage(_pdfDocument.Pages[i]);
                    }
                }

                // The saved document is read back into a byte array, which becomes the stored file
                // data and is also written to disk.
                var memoryStream = new MemoryStream();
                newDoc.Save(memoryStream, false);

                memoryStream.Position = 0;
                pdfData = new byte[memoryStream.Length];
                memoryStream.Read(pdfData, 0, (int)memoryStream.Length);
                File.WriteAllBytes(newPdfFile, pdfData);
            }
            else
            {
                // In the whole-file case the stored bytes and the copy both come unchanged from
                // the source file.
                pdfData = File.ReadAllBytes(_pdfFilePath);
                FileEx.Copy(_pdfFilePath, newPdfFile, true);
            }

            var origFileName = Path.GetFileName(_pdfFilePath);
            // The stored data keeps both the original and the new file name.
            beleg.SetDatei(pdfData, "PDF", origFileName, newPdfFileName);

            beleg.KeinePruefung = SelectedLieferant.KWP_eRechnungskontrolle;
            // EingangStatus is set to 1 for each Beleg saved here.
            beleg.EingangStatus = 1;
            _belegDbService.SaveBelegToDB(beleg, true);

            try
            {
                // The project and order check runs after the save, and its failure does not undo
                // the save.
                _kwpErService.CheckProjektBestellNr(beleg);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler bei KWP Projektüberprüfung");
            }

            // Pages just used are disabled so they count as stored. In a 3-page file, a Beleg from
            // pages 1 and 2 leaves only page 3 enabled and the file stays loaded; a second Beleg
            // from page 3 completes the file.
            if (PageCBs != null)
            {
                foreach (var cb in PageCBs)
                {
                    if (cb.IsChecked == true)
                    {
                        cb.IsEnabled = false;
                    }
                }
            }

            var infomsg = "Der Beleg wurde angelegt.";
            var moveFile = IsMoveFileToArchiveActive();
            // Completed means whole-file mode, or no enabled page left.
            var allPagesCompleted = PageCBs == null || !PageCBs.Any(cb => cb.IsEnabled);
            // The source is moved only when the file is completed and the archive setting is on;
            // the message then names the target folder.
            if (moveFile & allPagesCompleted)
            {
                var backupDir = MovePdfToBackupDirectory();
                infomsg += Environment.NewLine + "Die Quell-PDF-Datei wurde vollständig bearbeitet und in das Verzeichnis " + backupDir + " verschoben";
            }

            // With pages left the file stays loaded for the next Beleg; otherwise edit mode ends
            // and the list is reloaded.
            if (allPagesCompleted)
            {
                PdfEditActive = false;
                FileName = string.Empty;
                ResetPDF();
                ReloadFileList();
            }

            await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Beleg erzeugt", infomsg, "Schließen");
            // The inputs are cleared after each Beleg, even when pages remain.
            ClearInput();

            CreatePDFCommand.NotifyCanExecuteChanged();
        }
        catch (Exception ex)
        {
            // Any failure, including a failed save, is only logged, and no dialog is shown.
            Log.Error(ex, "Fehler beim erzeugen der PDF-Datei.");
        }
    }

    #endregion

    #region private Methods

    private void ClearInput()
    {
        // Several of these assignments run change hooks, some of which call ValidateErrors.
        SelectedLieferant = null;

        BelegDatum = string.Empty;
        LeistungsDatum = string.Empty;

        BetragBrutto = string.Empty;
        BetragNetto = string.Empty;

        ProjektNr = string.Empty;
        BestellNr = string.Empty;
        BelegNr = string.Empty;
        VorgangsNr = string.Empty;

        KundenAuftragNr = string.Empty;
        KundenAuftragText = string.Empty;

        SkontoDatum = string.Empty;
        SkontoBasis = string.Empty;
        ProzentSkonto = string.Empty;
        BetragSkonto = string.Empty;

        NettoDatum = string.Empty;

        ZahlBetragSkonto = string.Empty;

        _sachbearbeiter = string.Empty;
        IsAbbuchung = false;
    }

    private string MovePdfToBackupDirectory()
    {
        try
        {
            // The target is a subfolder named by today's date beside the source file, the same
            // dated folder CreatePDF writes into when the source lies in Erfassung.
            var backupDir = Path.Combine(Path.GetDirectoryName(_pdfFilePath)!, DateTime.Now.ToString("yyyyMMdd"));
            var backupFile = Path.Combine(backupDir, Path.GetFileName(_pdfFilePath));
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }

            FileEx.Move(_pdfFilePath, backupFile, true);
            Log.Information("Belegerfassung: Datei " + Path.GetFileName(_pdfFilePath) + " verschoben in das Verzeichnis " + backupDir);

            // Returns the folder so that CreatePDF can name it; on failure it logs and returns an
            // empty string.
            return backupDir;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Verschieben einer Datei in das Backup-Verzeichnis");
        }

        return string.Empty;
    }

    private bool IsMoveFileToArchiveActive()
    {
        // The setting is compared case-insensitively with "true"; any other value turns moving
        // off.
        return _settingsService.GetValue(BelegErfassungKeys.MoveProcessedDoksToArchive).ToLower().Equals("true");
    }

    private void CalculateZahlBetragSkonto()
    {
        try
        {
            // Example: a base of 119 and a Skonto of 2.38 give 116.62. A parse failure leaves
            // ZahlBetragSkonto unchanged.
            var skontoBetrag = Convert.ToDecimal(SkontoBasis) - Convert.ToDecimal(BetragSkonto);
            ZahlBetragSkonto = skontoBetrag.ToString("F2");
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void CalculateSkontoBetrag()
    {
        // Empty percent or base leaves everything unchanged; unparsable text throws to the caller,
        // whose hooks catch it.
        if (string.IsNullOrEmpty(ProzentSkonto)) return;
        if (string.IsNullOrEmpty(SkontoBasis)) return;

        var prozentSkonto = Convert.ToDecimal(ProzentSkonto);
        // Example: a base of 119 and 2 percent give 2.38. Setting BetragSkonto then runs
        // OnBetragSkontoChanged.
        var skontoBetrag = Convert.ToDecimal(SkontoBasis) * prozentSkonto / 100;

        BetragSkonto = skontoBetrag.ToString("F2");
    }

    private void HandleSkontoDatumUndProzent()
    {
        // It applies terms only with a supplier, a valid d.M.yyyy BelegDatum at most 730 days old,
        // and supplier terms present.
        if (SelectedLieferant == null) return;
        if (_handleSkontoAktiv) return;
        if (!CheckDateValid(BelegDatum, out var belegDatum)) return;
        if (DateTime.Now - belegDatum > TimeSpan.FromDays(730)) return;
        try
        {
            if (!SelectedLieferant.KwpKonditionenVorhanden) return;
            _handleSkontoAktiv = true;
            var skonto = SelectedLieferant.Skonto;
            var skontoTage = SelectedLieferant.SkontoTage;
            var netttoTage = SelectedLieferant.NettoTage;
            var abbuchung = SelectedLieferant.Abbuchung;

            // Example: NettoTage 30 sets NettoDatum to 30 days after BelegDatum, in dd.MM.yyyy
            // form; zero days leaves the field as it is.
            if (netttoTage > 0)
            {
                NettoDatum = $"{belegDatum.AddDays(netttoTage):dd.MM.yyyy}";
            }

            if (skonto > 0.0m && skontoTage > 0)
            {
                SkontoDatum = $"{belegDatum.AddDays(skontoTage):dd.MM.yyyy}";
                // An existing discount percent is kept. The supplier value is only a default,
                // formatted with the current culture.
                if (string.IsNullOrEmpty(ProzentSkonto))
                {
                    ProzentSkonto = skonto.ToString(CultureInfo.CurrentCulture);
                }
            }

            // The supplier's Abbuchung value replaces the current one each time this runs.
            IsAbbuchung = abbuchung;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei der Skonto-Auswertung.");
        }
        finally
        {
            // finally clears the guard on every exit, including errors.
            _handleSkontoAktiv = false;
        }
    }

    private void SetHeadersForLieferschein()
    {
        // Lieferschein headers; the Rechnung set returns when SelectedBelegArtNr goes back to 0.
        BelegNummerHeaderText = "Lieferschein-Nr.";
        VorgangsNummerHeaderText = "AB-Nr.";
    }

    private void SetHeadersForRechnung()
    {
        BelegNummerHeaderText = "Rechnungs-Nr.";
        VorgangsNummerHeaderText = "Lieferschein-Nr.";
    }

    private Beleg? BelegFromInput()
    {
        #region 

        try
        {
            var beleg = new Beleg();

            // These start as today, but TryParseExact sets its out value to DateTime.MinValue when
            // parsing fails, so an unparsable date is stored as MinValue.
            var belegDatum = DateTime.Now.Date;
            var lieferDatum = DateTime.Now.Date;

            beleg.LieferantAdressKuerzel = SelectedLieferant.AdrKuerzel;
            beleg.LieferantKatalogName = SelectedLieferant.KatalogName;
            beleg.LieferantenNummer = SelectedLieferant.KreditorenNummer;
            beleg.LieferantUsStId = SelectedLieferant.UsStId;
            beleg.KundenNummer = SelectedLieferant.EigeneKundenNummer;
            beleg.KeinePruefung = SelectedLieferant.KWP_eRechnungskontrolle;
            // BelegDatum accepts four- or two-digit years in German culture; LeistungsDatum and
            // the other dates accept only four-digit years.
            DateTime.TryParseExact(BelegDatum, new[] { "d.M.yyyy", "d.M.yy" }, new CultureInfo("de"), DateTimeStyles.AllowWhiteSpaces, out belegDatum);
            beleg.BelegDatum = belegDatum;

            DateTime.TryParseExact(LeistungsDatum, "d.M.yyyy", new CultureInfo("de"), DateTimeStyles.AllowWhiteSpaces, out lieferDatum);
            beleg.LieferDatum = lieferDatum;
            beleg.ProjektNummer = ProjektNr;
            beleg.BestellNummer = BestellNr;
            beleg.VorgangsNummer = VorgangsNr;
            beleg.BelegNummer = BelegNr;

            beleg.KundenauftragsNummer = KundenAuftragNr;
            beleg.KundenauftragsText = KundenAuftragText;

            // Convert.ToDecimal parses with the current culture and throws on empty text, which
            // ends in the catch with a null result. Example: gross 119 and net 100 store 19 as
            // MwStGesamtBetrag.
            beleg.NettoGesamtBetrag = Convert.ToDecimal(BetragNetto);
            beleg.BruttoGesamtBetrag = Convert.ToDecimal(BetragBrutto);
            beleg.MwStGesamtBetrag = beleg.BruttoGesamtBetrag - beleg.NettoGesamtBetrag;

            if (!string.IsNullOrEmpty(BetragSkonto))
            {
                beleg.SkontoBetrag1 = Convert.ToDecimal(BetragSkonto);
            }

            if (!string.IsNullOrEmpty(SkontoDatum))
            {
                DateTime.TryParseExact(SkontoDatum, "d.M.yyyy", new CultureInfo("de"), DateTimeStyles.AllowWhiteSpaces, out var skontoDatum);
                beleg.SkontoDatum1 = skontoDatum;
            }

            if (!string.IsNullOrEmpty(SkontoBasis))
            {
                beleg.SkontoBasis = Convert.ToDecimal(SkontoBasis);
            }

            if (!string.IsNullOrEmpty(ProzentSkonto))
            {
                beleg.SkontoProzent1 = Convert.ToDecimal(ProzentSkonto);
            }

            if (!string.IsNullOrEmpty(NettoDatum))
            {
                DateTime.TryParseExact(NettoDatum, "d.M.yyyy", new CultureInfo("de"), DateTimeStyles.AllowWhiteSpaces, out var nettdoDatum);
                beleg.FaelligkeitsDatum = nettdoDatum;
            }

            if (IsAbbuchung)
            {
                beleg.Abbuchung = true;
            }

            var belegArtRechnung = BelegArtHandler.FromBelegArt(BelegArt.Rechnung);
            var belegArtGutschrift = BelegArtHandler.FromBelegArt(BelegArt.Gutschrift);
            var belegArtLieferschein = BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF);

            // Example: a Rechnung with a gross amount of -50 is saved as Gutschrift, while a
            // Lieferschein keeps its kind whatever the sign.
            var belegArt = SelectedBelegArtNr == 0 ? belegArtRechnung : belegArtLieferschein;
            if (belegArt == belegArtRechnung && beleg.BruttoGesamtBetrag < 0)
            {
                belegArt = belegArtGutschrift;
            }

            beleg.BelegArt = belegArt;

            // The whole net amount goes into one manual position with quantity 1, linked by
            // beleg.ID as it stands before saving.
            beleg.Positionen = [];
            var position = new BelegPosition
            {
                BelegId = beleg.ID,
                NettoBetragGesamt = beleg.NettoGesamtBetrag,
                ArtikelName = "Manuelle Position",
                Menge = 1,
                PositionsArt = PositionsArt.Normal,
                ArtikelNummerLieferant = "0",
                Mengeneinheit = "psch",
                PreiseinheitMenge = 1
            };
            beleg.Positionen.Add(position);

            return beleg;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei der Übernahme der Eingabewerte in der Belegerfassung");
        }

        #endregion

        return null;
    }

    private bool CheckDateValid(string? date, out DateTime datum)
    {
        // datum starts as now, but a failed TryParse sets it to DateTime.MinValue.
        datum = DateTime.Now;
        try
        {
            if (string.IsNullOrEmpty(date)) return false;
            // The pattern takes day 1 to 31 and month 1 to 12, each with an optional leading zero,
            // plus a four-digit year; TryParse with de-DE then rejects impossible days such as the
            // 31st of February.
            var regex = @"^(0?[1-9]|[12][0-9]|3[01])\.(0?[1-9]|1[0-2])\.\d{4}$";
            if (!Regex.IsMatch(date, regex)) return false;
            if (!DateTime.TryParse(date, new CultureInfo("de-DE"), DateTimeStyles.AllowWhiteSpaces, out datum)) return false;

            return true;
        }
        catch (Exception)
        {
            // ignored
        }

        return false;
    }

    private bool CheckBelegData(out List<string> errors)
    {
        // SelectedLieferant must not be null here; CanCreatePDF ensures that before CreatePDF
        // runs.
        errors = [];

        var datum = BelegDatum;
        var lieferantenKuerzel = SelectedLieferant!.AdrKuerzel;
        var betragNetto = BetragNetto;
        var betragBrutto = BetragBrutto;
        var skontoDatum = SkontoDatum;
        var belegNr = BelegNr;

        // A stored Beleg with the same supplier short name and number is reported as an error.
        var existingRechnung = _belegDbService.GetRechnungFromLieferant(lieferantenKuerzel, belegNr);
        if (existingRechnung != null)
        {
            errors.Add($"Für den Lieferant '{lieferantenKuerzel}' gibt es bereits eine Rechnung-Nr:{belegNr}.");
        }

        if (!DateTime.TryParse(datum, new CultureInfo("de-DE"), DateTimeStyles.AllowWhiteSpaces, out var dateTime))
        {
            errors.Add("Belegdatum ungültiges Format.");
        }
        else
        {
            var akJahr = DateTime.Now.Year;
            // Example: with current year Y, years Y-10 to Y+2 pass.
            if (dateTime.Year < akJahr - 10 || dateTime.Year > akJahr + 2)
            {
                errors.Add($"Belegdatum ungültiger Wert.");
            }
        }

        // German culture with NumberStyles.Number accepts thousands separators, so "1.234,56"
        // reads as 1234.56; amounts beyond ±500000 are refused.
        if (!decimal.TryParse(betragNetto, NumberStyles.Number, new CultureInfo("de"), out var netto))
        {
            errors.Add($"Netto-Betrag ungültige Eingabe.");
        }
        else
        {
            if (netto is < -500000 or > 500000)
            {
                errors.Add($"Netto-Betrag ungültiger Wert: {netto:C}.");
            }
        }

        if (!decimal.TryParse(betragBrutto, NumberStyles.Number, new CultureInfo("de"), out var brutto))
        {
            errors.Add($"Brutto-Betrag ungültige Eingabe.");
        }
        else
        {
            if (brutto is < -500000 or > 500000)
            {
                errors.Add($"Brutto-Betrag ungültiger Wert: {brutto:C}.");
            }
        }

        // Optional dates are checked only when filled.
        if (!string.IsNullOrEmpty(skontoDatum) && (!DateTime.TryParse(skontoDatum, new CultureInfo("de"), DateTimeStyles.AllowWhiteSpaces, out _)))
        {
            errors.Add($"Skontodatum ungültiges Format.");
        }

        if (!string.IsNullOrWhiteSpace(BetragSkonto))
        {
            if (!decimal.TryParse(BetragSkonto, NumberStyles.Number, new CultureInfo("de"), out var skonto))
            {
                errors.Add($"Skonto-Betrag ungültige Eingabe.");
            }
            else
            {
                if (skonto is < -500000 or > 500000)
                {
                    errors.Add($"Skonto-Betrag ungültiger Wert: {skonto:C}.");
                }
            }
        }

        if (!string.IsNullOrEmpty(NettoDatum) && (!DateTime.TryParse(NettoDatum, new CultureInfo("de"), DateTimeStyles.AllowWhiteSpaces, out _)))
        {
            errors.Add("Nettodatum Format oder Wert ungültig.");
        }

        // True only when no message was collected.
        return errors.Count <= 0;
    }

    private List<string> GetPDFFileList()
    {
        try
        {
            var dir = GetErfassungDirectory();
            // Directory.GetFiles lists only the top folder, so the dated subfolders are skipped.
            var pdfFiles = Directory.GetFiles(dir, "*.pdf").ToList();

            // Ersetze # durch _ im Name der Datei
            foreach (var pdfFile in pdfFiles)
            {
                if (pdfFile.Contains('#'))
                {
                    var newPdfFile = pdfFile.Replace('#', '_');
                    FileEx.Move(pdfFile, newPdfFile, true);
                }
            }

            // The folder is read again after renaming, and only file names are returned.
            var fileList = Directory.GetFiles(dir, "*.pdf").Select(Path.GetFileName).ToList();

            return fileList;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei GetPDFFileList, Belegerfassung");
        }

        // On error the failure is logged and an empty list is returned.
        return [];
    }

    private string GetErfassungDirectory()
    {
        return Path.Combine(_settingsService.GetValue(EmKeys.DatenVerzeichnis), "Erfassung");
    }

    #endregion

    #region partial Methodes

    async partial void OnSelectedPdfFileChanged(string? value)
    {
        // An empty selection resets the viewer and disables select-all.
        if (string.IsNullOrEmpty(value))
        {
            ResetPDF();
            AllCheckEnabled = false;
            return;
        }

        var filePath = Path.Combine(GetErfassungDirectory(), value);
        if (!await LoadPDFAsync(filePath))
        {
            ResetPDF();
            AllCheckEnabled = false;
            return;
        }

        // A new file starts in whole-file mode and drops the imported document of the previous
        // file.
        PageCBs = null;
        _pdfDocument = null;
        AllCheckEnabled = true;
        AllChecked = _settingsService.GetValue(BelegErfassungKeys.SelectAllPagesInitially).ToLower().Equals("true");
        // The generated setter calls the hook only when the value changes, so this explicit call
        // makes the page setup run even when AllChecked already held the setting value.
        OnAllCheckedChanged(AllChecked);
        // ProcessPdf depends on SelectedPdfFile, which carries no command notification.
        ProcessPdfCommand.NotifyCanExecuteChanged();
    }

    partial void OnAllCheckedChanged(bool? value)
    {
        // Null does nothing; true without checkboxes means whole-file mode, so there is nothing to
        // build.
        if (value == null || (PageCBs == null && value.Value)) return;
        // Only false without checkboxes opens the file and builds one box per page, labelled
        // "Seite 1" onward; an open failure is logged and whole-file mode stays.
        if (value == false && PageCBs == null)
        {
            try
            {
                _pdfDocument = PdfReader.Open(_pdfFilePath, PdfDocumentOpenMode.Import);
                var pageCount = _pdfDocument!.PageCount;
                List<CheckBox> cbs = [];
                for (var i = 0; i < pageCount; i++)
                {
                    var cb = new CheckBox { Content = $"Seite {i + 1}" };
                    cb.Checked += CheckBox_Checked;
                    cbs.Add(cb);
                }

                // Setting PageCBs re-evaluates CreatePDF through its attribute.
                PageCBs = cbs;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler in PDF-Datei {_pdfFilePath}");

                return;
            }
        }

        // Only enabled pages follow the select-all value; stored pages stay disabled and keep
        // their state.
        foreach (var cb in PageCBs!)
        {
            if (cb.IsEnabled)
            {
                cb.IsChecked = value.Value;
            }
        }
    }

    partial void OnSelectedBelegArtNrChanged(int value)
    {
        if (value == 0)
        {
            SetHeadersForRechnung();
        }
        else
        {
            SetHeadersForLieferschein();
        }
    }

    partial void OnSelectedLieferantChanged(LieferantInfos? value)
    {
        // Null clears the text only, without an error refresh or payment terms.
        if (value == null)
        {
            SelectedLieferantText = string.Empty;
            return;
        }

        SelectedLieferantText = value.AdrKuerzel;

        ValidateErrors();

        // Each new supplier may set NettoDatum, SkontoDatum, ProzentSkonto and IsAbbuchung from
        // its terms.
        HandleSkontoDatumUndProzent();
    }

    partial void OnPdfEditActiveChanged(bool value)
    {
        // Entering edit mode shows missing fields at once; leaving it hides all flags.
        if (value)
        {
            ValidateErrors();
        }
        else
        {
            ClearErrors();
        }
    }

    partial void OnBelegNrChanged(string? value)
    {
        ValidateErrors();
    }

    partial void OnProjektNrChanged(string? value)
    {
        ValidateErrors();
    }

    partial void OnBetragNettoChanged(string? oldValue, string? newValue)
    {
        // Net-to-gross only fills an empty gross amount and never overwrites one.
        if (string.IsNullOrEmpty(newValue))
        {
            return;
        }

        if (!string.IsNullOrEmpty(BetragBrutto))
        {
            return;
        }

        if (!_changeingBrutto)
        {
            try
            {
                // Example: net 100 with a tax setting of 19 gives factor 1.19 and gross 119.00;
                // the tax comes from settings on each call, and parse errors are ignored.
                var netto = Convert.ToDecimal(newValue!);
                var mwst = Convert.ToDecimal(_settingsService.GetValue(BelegErfassungKeys.DefaultTaxPercent));
                var factor = (100.00m + mwst) / 100.00m;
                var brutto = netto * factor;
                BetragBrutto = brutto.ToString("F2");
            }
            catch (Exception)
            {
            }
        }
    }

    partial void OnBetragBruttoChanged(string? oldValue, string? newValue)
    {
        if (string.IsNullOrEmpty(newValue))
        {
            return;
        }

        // The guard is set before BetragNetto is written, so its hook does not compute a gross
        // amount back; that hook also returns because BetragBrutto is filled.
        _changeingBrutto = true;
        try
        {
            var brutto = Convert.ToDecimal(newValue);
            // Example: gross 119 with _mwst 19 gives 119 / 1.19 = 100.00.
            var factor = (100.00m + _mwst) / 100.00m;
            var netto = brutto / factor;
            BetragNetto = netto.ToString("F2");
        }
        catch (Exception)
        {
        }
        finally
        {
            _changeingBrutto = false;
        }

        // Each gross change resets the Skonto base, which recomputes the Skonto and payable
        // amounts through OnSkontoBasisChanged.
        SkontoBasis = BetragBrutto;

        ValidateErrors();
    }

    partial void OnBelegDatumChanged(string? value)
    {
        // Flags and payment terms use the new date; LeistungsDatum follows only a valid d.M.yyyy
        // date and otherwise keeps its value.
        CreatePDFCommand.NotifyCanExecuteChanged();
        ValidateErrors();
        HandleSkontoDatumUndProzent();
        if (!CheckDateValid(BelegDatum, out _))
        {
            return;
        }

        LeistungsDatum = value;
    }

    partial void OnSkontoBasisChanged(string? oldValue, string? newValue)
    {
        try
        {
            // An exception from CalculateSkontoBetrag, such as an unparsable percent, clears both
            // derived fields.
            CalculateSkontoBetrag();
            CalculateZahlBetragSkonto();
        }
        catch (Exception)
        {
            BetragSkonto = string.Empty;
            ZahlBetragSkonto = string.Empty;
        }
    }

    partial void OnBetragSkontoChanged(string? oldValue, string? newValue)
    {
        if (IsSkontoBetragEnabled)
        {
            // While the amount field is enabled, a filled amount disables the percent field and an
            // emptied one enables it again.
            IsSkontoProzentEnabled = string.IsNullOrEmpty(newValue);
        }

        // If the change came from the percent hook, the guard is already set and only the enable
        // step above runs.
        if (_skontoChangeActive) return;
        _skontoChangeActive = true;
        try
        {
            // The percent is derived only when ProzentSkonto is empty, e.g. 2.38 of 119 gives
            // 2.00; empty or unparsable text or a zero base throws and is ignored.
            var value = Convert.ToDecimal(newValue);
            var netto = Convert.ToDecimal(SkontoBasis);
            var prozent = value / netto * 100;
            if (string.IsNullOrEmpty(ProzentSkonto))
            {
                ProzentSkonto = prozent.ToString("F2");
            }

            CalculateZahlBetragSkonto();
        }
        catch (Exception)
        {
        }
        finally
        {
            _skontoChangeActive = false;
        }
    }

    partial void OnProzentSkontoChanged(string? oldValue, string? newValue)
    {
        if (IsSkontoProzentEnabled)
        {
            // Same lock as for the amount, in the other direction.
            IsSkontoBetragEnabled = string.IsNullOrEmpty(newValue);
        }

        if (_skontoChangeActive) return;
        _skontoChangeActive = true;
        try
        {
            // A new percent recomputes the Skonto and payable amounts, and the guard keeps the
            // amount hook from deriving the percent again.
            CalculateSkontoBetrag();
            CalculateZahlBetragSkonto();
        }
        catch (Exception)
        {
        }
        finally
        {
            _skontoChangeActive = false;
        }
    }

    partial void OnNettoDatumChanged(string? value)
    {
        // A change of NettoDatum only refreshes the error flags.
        ValidateErrors();
    }

    #endregion
}
