/*
 * Lets the user filter invoices by date range, project lead, approval state and export flag, shows
 * how many match, and exports them either as single PDF files or as one zipped HTT package of JSON
 * files, flagging each exported invoice in the database. Every filter control's handler calls
 * GetRechnungenToExport, which rebuilds the shared _rechnungen list. ButtonExport_OnClick runs
 * ExportRechnungen on a worker thread, which picks PDF or HTT from the format setting read in the
 * constructor. Progress text and closing the dialog are posted back through the dispatcher queue.
 * ExportDlg shows the dialog and copies its results into static properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using SolmeRo.Common;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Mandanten;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Helper;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Serilog;
using Windows.Graphics;
using EinkaufsMonitorBL.Services;

namespace EinkaufsMonitor.Views.Dialog;

public sealed partial class ExportDialog: ContentDialog
{
    /// <summary>
    /// First entry of the project-lead list; index 0 means GetRechnungenToExport applies no
    /// Sachbearbeiter filter.
    /// </summary>
    private const string ALLE_PL = "Alle";

    private readonly IBelegDbService _belegDbService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// True only while the constructor runs, so control changes made during setup return early in
    /// GetRechnungenToExport; the constructor runs the first query itself afterwards.
    /// </summary>
    private readonly bool _init;
    private readonly ILocalSettingsService _localSettingsService;
    /// <summary>
    /// Read once in the constructor; if it matches neither the PDF nor the HTT option,
    /// ExportRechnungen writes nothing and leaves Error empty.
    /// </summary>
    private readonly string _exportFormat;
    private readonly IMandantenService _mandantenService;
    /// <summary>
    /// Captured on the constructing UI thread so the worker thread can post UI updates back to it.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue;

    /// <summary>
    /// Current filtered invoice list, replaced by each GetRechnungenToExport call and iterated by
    /// the export methods on the worker thread.
    /// </summary>
    private List<Beleg> _rechnungen;
    /// <summary>
    /// Set when the export starts; while it is true, filter changes do not replace the list the
    /// worker is iterating.
    /// </summary>
    private bool _exportLaeuft;
    private bool nachLeistungsDatum = false;
    private const string nachLeistungsDatumSettingKey = "ExportDialog_NachLeistungsDatum";
    private const string plSettingKey = "ExportDialog_PL";

    /// <summary>
    /// Error collects messages separated by line breaks, Count holds exported (PDF) or flagged
    /// (HTT) invoices, and ExportDone tells ExportDlg whether to take them.
    /// </summary>
    public string Error { get; set; }
    public int Count { get; set; }
    public bool ExportDone { get; set; }

    public ExportDialog()
    {
        // GetForCurrentThread returns the queue of the calling thread, so the dialog must be
        // constructed on the UI thread.
        _dispatcherQueue = DispatcherQueue.GetForCurrentThread();

        _init = true;
        _belegDbService = AppCommon.Container.Resolve<IBelegDbService>();
        _settingsService = AppCommon.Container.Resolve<ISettingsService>();
        _mandantenService = AppCommon.Container.Resolve<IMandantenService>();
        _localSettingsService = AppCommon.Container.Resolve<ILocalSettingsService>();

        InitializeComponent();

        ContainerGrid.Width = 350;
        ContainerGrid.Height = 380;

        // The list is filled before the stored project-lead setting is applied inside GetPL_Liste.
        GetPL_Liste();

        EndeDatePicker.Date = DateTime.Now.Date;
        // Default range runs from the first of the current month to today, e.g. on the 17th it
        // covers days 1 to 17.
        StartDatePicker.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

        NachLeistungsDatumCheckBox.IsChecked = _localSettingsService.GetBoolValue(nachLeistungsDatumSettingKey);

        _exportFormat = _settingsService.GetValue(EmKeys.RechnungsExportOption, "");

        _init = false;

        // First query, run only now because _init is false again.
        GetRechnungenToExport();
    }

    private void GetPL_Liste()
    {
        var userService = AppCommon.Container.Resolve<IUserService>();
        var pl = new List<string>();
        // Only users whose roles contain "Projektleitung" are offered; their Abbreviation is later
        // compared with the invoice's Sachbearbeiter.
        pl = userService.GetAllUser().Where(u => u.UserRoles != null && u.UserRoles.Contains("Projektleitung")).Select(u => u.Abbreviation).ToList();
        pl.Insert(0, ALLE_PL);
        PLComboBox.ItemsSource = pl;
        PLComboBox.SelectedIndex = 0;

        // Restores the abbreviation saved by ButtonExport_OnClick at the last export.
        var pLSetting = _localSettingsService.GetValue(plSettingKey, "");
        if (!string.IsNullOrEmpty(pLSetting))
        {
            PLComboBox.SelectedItem = pLSetting;
        }
    }

    /// <summary>
    /// Posts the action to the UI queue and returns without waiting, so the worker continues while
    /// the UI update runs later.
    /// </summary>
    private void ToUiThread(Action action)
    {
        try
        {
            _dispatcherQueue.TryEnqueue(action.Invoke);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Übergeben an den UI-Thread.");
        }
    }

    private void SetFortschrittText(string text)
    {
        ToUiThread(() =>
        {
            FortschrittTextBlock.Text = text;
        });
    }

    /// <summary>
    /// Fetches invoices in the date range, narrows them with each filter in turn, then shows the
    /// count and enables Export only when at least one invoice remains.
    /// </summary>
    private void GetRechnungenToExport()
    {
        // During construction the controls are not all set yet, and during an export the list is
        // in use, so no query is run.
        if (_init || _exportLaeuft) return;

        // The range applies to the invoice date, or to the delivery date when the Leistungsdatum
        // option is on.
        if (!nachLeistungsDatum)
        {
            _rechnungen = _belegDbService.GetRechnungAbStartDatumBisEndeDatum(StartDatePicker.Date.Date, EndeDatePicker.Date.Date);
        }
        else
        {
            _rechnungen = _belegDbService.GetRechnungAbLieferStartDatumBisLieferEndeDatum(
                StartDatePicker.Date.Date,
                EndeDatePicker.Date.Date);
        }

        // Unless the ignore option is checked, invoices already flagged as exported are dropped,
        // so repeated exports skip them.
        if (IgnoreFlagCheckBox.IsChecked is null or false)
        {
            _rechnungen = _rechnungen.Where(r => r.GetExportFlag() == false).ToList();
        }
        
        // Both the sachlich and the fachlich check must be Freigegeben or FreigegebenMitAnmerkung.
        if (NurFreigegebenCheckBox.IsChecked == true)
        {
            _rechnungen = _rechnungen.Where(b =>
                    (b.GetSachlichStatus(out _, out _) == PruefungStatus.Freigegeben || b.GetSachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung)
                    &&
                    (b.GetFachlichStatus(out _, out _) == PruefungStatus.Freigegeben || b.GetFachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung))
                .ToList();
        }

        // This filter applies in every case: only invoices with EingangStatus 0 remain.
        _rechnungen = _rechnungen.Where(r => r.EingangStatus == 0).ToList();

        if (PLComboBox.SelectedIndex != 0)
        {
            _rechnungen = _rechnungen.Where(r => r.GetKwpSachbearb() == (string)PLComboBox.SelectedItem).ToList();
        }

        var anzahlRechnungen = _rechnungen.Count;
        AnzahlTextBlock.Text = $"Anzahl zu exportierender Rechnungen: {anzahlRechnungen}";
        ExportButton.IsEnabled = anzahlRechnungen > 0;
    }

    /// <summary>
    /// Runs on the worker thread; resets Count and Error, makes sure the configured output
    /// directory exists, then dispatches by format.
    /// </summary>
    private void ExportRechnungen()
    {
        Count = 0;
        Error = string.Empty;
        var dir = _settingsService.GetValue(EmKeys.RechnungsVerzeichnis, "");
        if (string.IsNullOrEmpty(dir))
        {
            Error = "Kein gültiges Ausgabeverzeichnis eingestellt, kein Export!";
            return;
        }

        // A failure to create the directory gives the same message as a missing setting, and
        // nothing is exported.
        try
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
        catch (Exception)
        {
            Error = "Kein gültiges Ausgabeverzeichnis eingestellt, kein Export!";
            return;
        }

        if (_exportFormat == EmDefinitions.RechnungsExportOptionPdf)
        {
            ExportPdf(dir);
        }

        if (_exportFormat == EmDefinitions.RechnungsExportOptionHtt)
        {
            ExportHtt(dir);
        }
    }

    /// <summary>
    /// Writes each invoice, with its file and positions loaded, as JSON under a GUID name into a
    /// time-stamped temp folder, zips all of them in memory into one .htt file, flags the invoices
    /// only if that file was saved, and finally deletes the temp files.
    /// </summary>
    private void ExportHtt(string dir)
    {
        var jsonFiles = new List<string>();
        var exportierteBelege = new List<Beleg>();
        var paketGespeichert = false;
        var tempPath = Path.GetTempPath();
        const string pathShort = "SolmeRo_EM_Export";
        var tempDir = Path.Combine(tempPath, pathShort, $"{DateTime.Now:yyyyMMddhhmmss}");
        FileEx.EnsureDirectoryExists(tempDir);

        // Stays empty without a current Mandant; then there is no subfolder, no name prefix and
        // the invoice's Mandant is left untouched.
        string mandantenId = string.Empty;
        if (_mandantenService.CurrentMandant != null)
        {
            mandantenId = _mandantenService.CurrentMandant.MandantenId;
        }
       
        var counter = 1;
        // A failing invoice is logged and added to Error, is neither zipped nor flagged, and the
        // loop continues with the next one.
        foreach (var beleg in _rechnungen)
        {
            try
            {
                // Post-increment makes the first message read "1 of N".
                SetFortschrittText($"Exportiere Beleg {counter++} von {_rechnungen.Count}");

                _belegDbService.LoadDatei(beleg);
                _belegDbService.LoadPositionen(beleg);
                var b = JsonConvert.SerializeObject(beleg, Formatting.Indented);
                var p = $"{Guid.NewGuid()}.json";
                var pp = Path.Combine(tempDir, p);
                File.WriteAllText(pp, b);

                jsonFiles.Add(pp);
                exportierteBelege.Add(beleg);
            }
            catch (Exception ex)
            {
                var errorText = "Fehler beim Export der Rechnung " + beleg.BelegNummer + " von " + beleg.LieferantAdressKuerzel;
                Log.Error(ex, errorText);
                Error += Environment.NewLine + errorText;
            }
        }

        // Zip file
        try
        {
            SetFortschrittText("HTT-Datei erstellen...");

            // leaveOpen true keeps dataStream usable after the archive is disposed; disposing the
            // archive completes it, so ToArray must come after the inner using block.
            using var dataStream = new MemoryStream();
            using (var archive = new ZipArchive(dataStream, ZipArchiveMode.Create, true))
            {
                foreach (var jsonFile in jsonFiles)
                {
                    // Entry names are the bare GUID file names, without folders.
                    var entry = archive.CreateEntry(Path.GetFileName(jsonFile));
                    using var fs = File.Open(jsonFile,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.ReadWrite);
                    using var sr = new StreamReader(fs, Encoding.UTF8);
                    var data = sr.ReadToEnd();
                    var b = Encoding.UTF8.GetBytes(data);
                    using var s = entry.Open();
                    s.Write(b, 0, b.Length);
                }
            }

            // With Mandant "M1" the package is saved as dir\M1\M1_EM_Export_<timestamp>.htt.
            var fileName = $"EM_Export_{DateTime.Now:yyyyMMdd_hhmmss}.htt";
            if (!string.IsNullOrEmpty(mandantenId))
            {
                dir = Path.Combine(dir, mandantenId);
                fileName = mandantenId + "_" + fileName;
            }

            FileEx.EnsureDirectoryExists(dir);
            var pp = Path.Combine(dir, fileName);
            File.WriteAllBytes(pp, dataStream.ToArray());
            // Set only after the file is written; it decides whether any invoice is flagged.
            paketGespeichert = true;
        }
        catch (Exception ex)
        {
            var errText = "Fehler beim Speichern der HTT-Datei.";
            Log.Error(ex, errText);
            Error += Environment.NewLine + errText;
        }

        // set exportflag to belege
        if (!paketGespeichert)
        {
            // Without a saved package no invoice is flagged, so all of them stay eligible for the
            // next export.
            exportierteBelege.Clear();
        }

        try
        {
            // This loop covers only invoices written to a saved package.
            // Count here counts flagged invoices. An exception stops the loop, so later invoices
            // stay unflagged.
            foreach (var beleg in exportierteBelege)
            {
                Count++;
                SetFortschrittText($"Status setzen Beleg {Count} von {exportierteBelege.Count}");

                if (!string.IsNullOrEmpty(mandantenId))
                {
                    // The Mandant is stored on the invoice together with the export flag.
                    beleg.Mandant = mandantenId;
                }

                beleg.SetExportFlag(true);
                _belegDbService.SaveBelegToDB(beleg, false);
            }
        }
        catch (Exception ex)
        {
            var errText = "Fehler beim Setzen des Export-Flags.";
            Log.Error(ex, errText);
            Error += Environment.NewLine + errText;
        }

        // delete temp files
        try
        {
            foreach (var file in jsonFiles)
            {
                File.Delete(file);
            }

            Directory.Delete(tempDir, true);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Löschen der temporären Dateien.");
        }

        SetFortschrittText("");
    }

    /// <summary>
    /// For each invoice, loads its file, builds a unique file name, writes the bytes, then flags
    /// and saves the invoice; Count counts only invoices where all of these steps succeed.
    /// </summary>
    private void ExportPdf(string dir)
    {
        FileEx.EnsureDirectoryExists(dir);

        var counter = 1;
        foreach (var beleg in _rechnungen)
        {
            SetFortschrittText($"Exportiere Beleg {counter++} von {_rechnungen.Count}");

            _belegDbService.LoadDatei(beleg);

            var fName = beleg.DateiNameOriginal;
            if (string.IsNullOrEmpty(fName))
            {
                // Without an original name, one is built from supplier, invoice number, project
                // and date, e.g. ABC_4711_P1_<yyyyMMdd>.pdf; otherwise the supplier code is put in
                // front of the original name.
                fName =
                    $"{beleg.LieferantAdressKuerzel}_{beleg.BelegNummer}_{beleg.ProjektNummer}_{beleg.BelegDatum:yyyyMMdd}.pdf";
            }
            else
            {
                fName = beleg.LieferantAdressKuerzel + "_" + fName;
            }

            fName = FileEx.RemoveInvalidCharsFromFileName(fName, '_');
            var pp = Path.Combine(dir, fName);
            var basePath = pp;

            // filename bereits verhanden?
            var counter2 = 1;
            // Adds a three-digit suffix before the extension: if Rechnung.pdf exists,
            // Rechnung_001.pdf is tried, then Rechnung_002.pdf; each try starts from basePath, so
            // suffixes don't pile up.
            while (File.Exists(pp))
            {
                pp = $"{Path.Combine(Path.GetDirectoryName(basePath), Path.GetFileNameWithoutExtension(basePath))}_{counter2++:D3}{Path.GetExtension(basePath)}";
            }

            // If saving fails after the file was written, the file stays on disk but the invoice
            // is neither counted nor flagged.
            try
            {
                File.WriteAllBytes(pp, beleg.Datei.DateiDaten);
                beleg.SetExportFlag(true);
                _belegDbService.SaveBelegToDB(beleg, false);
                Count++;
            }
            catch (Exception)
            {
                Error += "Fehler beim Speichern der Datei:" + pp + Environment.NewLine;
            }
        }
    }

    private void IgnoreFlagCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
        GetRechnungenToExport();
    }

    private void NurFreigegebenCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
        GetRechnungenToExport();
    }

    private void DatePicker_OnDateChanged(object sender, DatePickerValueChangedEventArgs e)
    {
        GetRechnungenToExport();
    }

    /// <summary>
    /// Switches which date the range applies to, relabels the pickers, stores the choice locally
    /// and reruns the query.
    /// </summary>
    private void LeistungsDatumCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
        nachLeistungsDatum = NachLeistungsDatumCheckBox.IsChecked != null && (bool)NachLeistungsDatumCheckBox.IsChecked;
        TextBlockStart.Text = nachLeistungsDatum
            ? "Start Leistungs-Datum"
            : "Start Rechnungs-Datum";
        TextBlockEnde.Text = nachLeistungsDatum
            ? "Ende Leistungs-Datum"
            : "Ende Rechnungs-Datum";

        _localSettingsService.SetBoolValue(nachLeistungsDatumSettingKey, nachLeistungsDatum);
        GetRechnungenToExport();
    }


    /// <summary>
    /// Saves the project-lead choice, disables Export and sets _exportLaeuft before the worker
    /// starts, so the list can't be rebuilt during the export. ContinueWith without options also
    /// runs when the task faults, so the dialog closes with ExportDone true in either case.
    /// </summary>
    private void ButtonExport_OnClick(object sender, RoutedEventArgs e)
    {
        _localSettingsService.SetValue(plSettingKey, PLComboBox.SelectedItem as string);

        ExportButton.IsEnabled = false;
        _exportLaeuft = true;

        Task.Run(() =>
        {
           ExportRechnungen();
        }).ContinueWith(x =>
        {
            ToUiThread(() =>
            {
                ExportDone = true;
                Hide();
            });
        });
    }

    private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
    {
        // With ExportDone false, ExportDlg leaves its static results unchanged.
        ExportDone = false;
        Hide();
    }

    private void PLComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        GetRechnungenToExport();
    }
}

/// <summary>
/// Holds the results of the last completed export for callers of ShowExportDialogAsync.
/// </summary>
public static class ExportDlg 
{
    public static string Error { get; set; }

    public static int Count { get; set; }

    /// <summary>
    /// Opens the dialog on the caller's XamlRoot and theme and waits for it to close; the ShowAsync
    /// result is not used, only ExportDone decides the return value and whether Count and Error are
    /// copied.
    /// </summary>
    public static async Task<bool> ShowExportDialogAsync(this FrameworkElement element)
    {
        var export = new ExportDialog
        {
            XamlRoot = element.XamlRoot,
            RequestedTheme = element.ActualTheme
        };

        var result = await export.ShowAsync();

        if (export.ExportDone)
        {
            Count = export.Count;
            Error = export.Error;
        }

        return export.ExportDone;
    }
}
