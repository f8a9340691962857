/*
 * Loads supplier invoices from the document store for a date range and turns them into a filtered,
 * sorted list for review, with the selected invoice's PDF, order details and accompanying
 * documents alongside it. GetBelege fills _fullRechnungsList, and SetFilteredRechnungsList derives
 * RechnungList from it in a fixed order: intake or assignment mode, text search, project-lead and
 * department scope, the fachlich and sachlich status filters, the credit-note filter, and finally
 * sorting and restoring the selection. Most commands write the changed invoices through
 * _belegDbService, then call GetBelege and SetFilteredRechnungsList, which re-find the selection
 * by ID. The flags _init, _navigatingTo and _loadSettings stop the generated change handlers from
 * filtering or saving while the constructor and NavigatedTo assign properties. Filter choices
 * survive restarts in local settings, stored by their display text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.PDF;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.Services;
using EinkaufsMonitor.Views.Dialog;
using SolmeRo.Common;
using SolmeRo.Common.ViewModels;
using SolmeRo.Common.Views;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Helper;
using SolmeRo.CommonBL.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Input = CommunityToolkit.Mvvm.Input;
using System.IO.Compression;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.HT;

namespace EinkaufsMonitor.ViewModels;


[ObservableObject]
public partial class RechnungsPruefungViewModel : ViewModelBase
{
    /// <summary>
    /// Injected services. _belegDbService is the persistence path: edits are saved with
    /// SaveBelegToDB(…, false) and then read back through GetBelege, so the list never keeps
    /// in-memory changes that were not written.
    /// </summary>
    private readonly IBelegDbService _belegDbService;
    private readonly IUserService _userService;
    private readonly ISettingsService _settingsService;
    private readonly ILocalSettingsService _localSettingsService;
    private readonly IKwpErService _kwpErService;
    private readonly IKwpDataService _kwpDataService;
    private readonly IBestellungErzeugenService _bestellungErzeugenService;
    private readonly IBelegVersandService _belegVersandService;
    /// <summary>
    /// Filled by GetUsers according to the current user's roles. For management and department
    /// heads, index 0 is the "Alle" sentinel. SetFilteredRechnungsList logs an error and stops if
    /// this list is null or empty.
    /// </summary>
    [ObservableProperty]
    private List<string> projektleiter;
    /// <summary>
    /// Abbreviation of the lead whose invoices are shown, or ALLE_PL for no lead restriction. Its
    /// change handler saves settings, rebuilds _vertretungen and refilters, in that order.
    /// </summary>
    [ObservableProperty]
    private string selectedProjektleiter;
    [ObservableProperty]
    private bool projektleiterEnabled;
    [ObservableProperty]
    private string projektNrFilter;
    [ObservableProperty]
    private string bestellNrFilter;
    [ObservableProperty]
    private string rechnungsNrFilter;
    [ObservableProperty]
    private string abteilungsNrFilter;
    /// <summary>
    /// The visible result of SetFilteredRechnungsList. It is always replaced by a new list instance
    /// and never changed in place, so bindings see each new filter result.
    /// </summary>
    [ObservableProperty]
    private List<BelegData> rechnungList = new();
    /// <summary>
    /// Focused invoice. NotifyCanExecuteChangedFor re-evaluates CanSetStatus whenever it changes,
    /// so SetStatusCommand is enabled only while an invoice is focused. Its change handler loads
    /// positions, PDF, order details and accompanying documents.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SetStatusCommand))]
    private BelegData selectedRechnung;
    /// <summary>
    /// Multi-selection that AssignSachbearbAsync, SetStatus, FinalizeBestellNummerAsync, the order
    /// commands and DateiVersendenAsync act on. SetStatus uses SelectedRechnung as the template it
    /// copies to the others.
    /// </summary>
    [ObservableProperty]
    private List<BelegData> selectedRechnungen = new();
    /// <summary>
    /// "about:blank" when there is nothing to show. Otherwise it is a file URI to a copy of the
    /// invoice PDF in the temp directory from GetTempPdfDir.
    /// </summary>
    [ObservableProperty]
    private Uri pdfWebViewSource;
    /// <summary>
    /// Null rather than an empty list when the focused invoice has no matching delivery documents;
    /// LoadBegleitDokumente sets it that way.
    /// </summary>
    [ObservableProperty]
    private List<BelegData> begleitDokumenteList;
    [ObservableProperty]
    private BelegData selectedBegleitDokument;
    [ObservableProperty]
    private Uri dokumentPdfWebViewSource;
    [ObservableProperty]
    private int selectedTabIndex;
    /// <summary>
    /// Options for the sachlich status filter. Only this list has NurInKlaerung, which the fachlich
    /// list lacks. The selection is persisted by Text and restored by comparing Text, so renaming
    /// an entry makes an old stored setting match nothing.
    /// </summary>
    [ObservableProperty]
    private List<StatusFilter> statusFilterList = new() { new StatusFilter() { StatusFilterType = StatusFilterTypes.Alle, Text = "Alle" }, new StatusFilter() {  StatusFilterType = StatusFilterTypes.NurUngeprueft, Text = "Nur ungeprüft" }, new StatusFilter() { StatusFilterType = StatusFilterTypes.NurInKlaerung, Text = "Nur in Klärung" },
        new StatusFilter() { StatusFilterType = StatusFilterTypes.UngeprueftOderNichtFreigegeben, Text = "Ungeprüft oder nicht freigegeben" }, new StatusFilter() { StatusFilterType = StatusFilterTypes.NichtFreigegeben, Text = "Nicht freigegeben" }, new StatusFilter() { StatusFilterType = StatusFilterTypes.NurFreigegebenMitAnmerkung, Text = "Nur Freigegeben mit Anmerkung" },
        new StatusFilter() { StatusFilterType = StatusFilterTypes.NurFreigegeben, Text = "Alle Freigegeben" }
    };
    /// <summary>
    /// Options for the fachlich status filter: the same entries as StatusFilterList except
    /// NurInKlaerung. Here too the Text is the persisted key.
    /// </summary>
    [ObservableProperty]
    private List<StatusFilter> statusFilterFachlichList = new() { new StatusFilter() { StatusFilterType = StatusFilterTypes.Alle, Text = "Alle" }, new StatusFilter() {  StatusFilterType = StatusFilterTypes.NurUngeprueft, Text = "Nur ungeprüft" },
        new StatusFilter() { StatusFilterType = StatusFilterTypes.UngeprueftOderNichtFreigegeben, Text = "Ungeprüft oder nicht freigegeben" }, new StatusFilter() { StatusFilterType = StatusFilterTypes.NichtFreigegeben, Text = "Nicht freigegeben" }, new StatusFilter() { StatusFilterType = StatusFilterTypes.NurFreigegebenMitAnmerkung, Text = "Nur Freigegeben mit Anmerkung" },
        new StatusFilter() { StatusFilterType = StatusFilterTypes.NurFreigegeben, Text = "Alle Freigegeben" }
    };
    /// <summary>
    /// Must be non-null by the time SetFilteredRechnungsList runs, because it reads
    /// StatusFilterType without a null check. GetLocalSettings restores it, and NavigatedTo falls
    /// back to the "Alle" entry.
    /// </summary>
    [ObservableProperty]
    private StatusFilter selectedStatusFilterFachlich;
    /// <summary>
    /// Same rule as the fachlich filter. GetLocalSettings uses the fachlich selection when no
    /// sachlich value was stored.
    /// </summary>
    [ObservableProperty]
    private StatusFilter selectedStatusFilterSachlich;
    /// <summary>
    /// Filter options that mix credit-note state, export flag and KWP ER booking state. Only one of
    /// them applies at a time, through the switch near the end of SetFilteredRechnungsList.
    /// </summary>
    [ObservableProperty]
    private List<GSFilter> gsFilterList = new()
    {
        new GSFilter() { GSFilterType = GSFilterTypes.Alle, Text = "Alle" },
        new GSFilter() { GSFilterType = GSFilterTypes.NurGutschriften, Text = "Nur Gutschriften" },
        new GSFilter() { GSFilterType = GSFilterTypes.RechnungGutschriftAnfordern, Text = "Rechnungen Gutschrift angefordert" },
        new GSFilter() { GSFilterType = GSFilterTypes.RechnungGutschriftErhalten, Text = "Rechnungen Gutschrift erhalten" },
        new GSFilter() { GSFilterType = GSFilterTypes.Exportiert, Text = "Rechnungen exportiert" },
        new GSFilter() { GSFilterType = GSFilterTypes.NichtExportiert, Text = "Rechnungen nicht exportiert" },
        new GSFilter() { GSFilterType = GSFilterTypes.KWP_ER_ungebucht, Text = "KWP ER ungebucht" },
        new GSFilter() { GSFilterType = GSFilterTypes.Keine_KWP_ER_Nummer, Text = "Keine KWP ER-Nummer" }
    };
    /// <summary>
    /// The constructor sets this to the first entry, "Alle", when no stored text matched an entry.
    /// </summary>
    [ObservableProperty]
    private GSFilter selectedGSFilter;
    /// <summary>
    /// Lower date bound. The database query in GetBelege is keyed on it, so a change reloads from
    /// the store. NavigatedTo starts it at the first of the month twelve months back.
    /// </summary>
    [ObservableProperty]
    private DateTimeOffset startDatum;
    /// <summary>
    /// Upper date bound, applied in memory to BelegDatum in GetBelege. DateTimeOffset.MaxValue
    /// means no upper limit. It has no change handler here, so RefreshData reloads explicitly after
    /// setting it.
    /// </summary>
    [ObservableProperty]
    private DateTimeOffset endeDatum;
    /// <summary>
    /// Replaced by a fresh instance on every detail display. ShowBelegDetails and ClearBelegDetails
    /// raise PropertyChanged for it again after filling its members.
    /// </summary>
    [ObservableProperty]
    private BelegInfos belegInfos;
    [ObservableProperty]
    private bool sortByLieferant;
    /// <summary>
    /// The true default only applies until GetLocalSettings overwrites it from the stored setting
    /// in the constructor.
    /// </summary>
    [ObservableProperty]
    private bool vertretungenAnzeigen = true;
    [ObservableProperty]
    private bool nurZugeordneteAnzeigen;
    /// <summary>
    /// NavigatedTo sets this to true on every visit. While true, only invoices with EingangStatus
    /// 0, a valid project and an assigned lead remain, and NurZugeordneteAnzeigen is ignored.
    /// </summary>
    [ObservableProperty]
    private bool rechnungsEingangAktiv = true;
    /// <summary>
    /// Shows either the Info or the ExterneAuftragsNummer of the focused invoice, depending on
    /// whether _settingKtr equals KTR_Option4. SearchKostentraeger2 makes the same choice.
    /// </summary>
    [ObservableProperty]
    private string kostentraeger2;
    /// <summary>
    /// Built once in InitSearchList. Each entry carries the search delegate and the minimum text
    /// length that IsValidSearchText checks.
    /// </summary>
    [ObservableProperty]
    private List<RechnungSearchListItem> searchList;
    [ObservableProperty]
    private RechnungSearchListItem selectedSearch;
    [ObservableProperty]
    private string searchInputHeader;
    [ObservableProperty]
    private string searchText;
    [ObservableProperty]
    private string searchInputPlaceholder;
    /// <summary>
    /// When false and a search is active, the fachlich, sachlich and credit-note filters are
    /// skipped, so a search finds invoices across all statuses.
    /// </summary>
    [ObservableProperty]
    private bool sucheMitFilter;

    /// <summary>
    /// True from construction until the finally block of NavigatedTo. While set,
    /// SetFilteredRechnungsList returns at once, so the many property assignments during setup do
    /// not filter an empty or half-initialised list.
    /// </summary>
    private bool _init;
    /// <summary>
    /// Set only while NavigatedTo runs. It stops SetFilteredRechnungsList from auto-selecting the
    /// only remaining invoice during navigation.
    /// </summary>
    private bool _navigatingTo;
    /// <summary>
    /// True while GetLocalSettings assigns properties. Their change handlers call
    /// SaveLocalSettings, which would otherwise write values back before all of them are loaded.
    /// </summary>
    private bool _loadSettings;
    /// <summary>
    /// Read from settings in NavigatedTo. Compared against KwpKeys.KTR_Option4 to decide which
    /// invoice field counts as Kostentraeger2.
    /// </summary>
    private string _settingKtr;
    /// <summary>
    /// Display text for order progress values 0 to 8. A value outside these keys throws
    /// KeyNotFoundException, which ShowBelegDetails catches, and it then shows the raw number
    /// instead.
    /// </summary>
    private readonly Dictionary<int, string> bestellFortschrittText = new()
    {
        { 0, "Bestellung angelegt" }, { 1, "Bestellung erfasst" }, { 2, "Bestellung gedruckt" }, { 3, "Teillieferung" }, { 4, "Lieferung erfolgt" }, { 5, "zuviel geliefert" }, { 6, "Rech.teilgeprüft" }, { 7, "Bestellung abgeschlossen" }, { 8, "unbek Status" }
    };
    /// <summary>
    /// Unfiltered invoices of the current date range, as BelegData wrappers built by GetBelege.
    /// SetFilteredRechnungsList never changes it, and the credit-note lookup for a single result
    /// searches it directly.
    /// </summary>
    private List<BelegData> _fullRechnungsList = new();
    /// <summary>
    /// Trimmed substitute abbreviations of the selected lead, rebuilt by GetVertretungen. It stays
    /// empty when "Alle" is selected or the lead has no substitutes.
    /// </summary>
    private List<string> _vertretungen = new();
    /// <summary>
    /// Lead restored from settings. It is applied only in GetUsers, and only when that abbreviation
    /// is in the list the current user may see.
    /// </summary>
    private string _savedSelectedProjektleiter;
    /// <summary>
    /// Local setting keys. MigrateOldSettings moves values stored under older key names to these.
    /// </summary>
    private const string nurZugeordneteAnzeigenSettingKey = "RechnungsPruefungViewModel_NurZugeordneteAnzeigen";
    private const string vertretungenAnzeigenSettingKey = "RechnungsPruefungViewModel_VertretungenAnzeigen";
    private const string statusFilerSettingKey = "RechnungsPruefungViewModel_StatusFilter";
    private const string statusFilerSachlichSettingKey = "RechnungsPruefungViewModel_StatusFilterSachlich";
    private const string statusGSFilterSettingKey = "RechnungsPruefungViewModel_StatusGSFilter";
    private const string sortierungNachLieferantSettingKey = "RechnungsPruefungViewModel_SortierungNachLieferant";
    private const string selectedProjektleiterSettingKey = "RechnungsPruefungViewModel_SelectedProjektleiter";
    private const string sucheMitFilterSettingKey = "RechnungsPruefungViewModel_SucheMitFilterSettingKey";

    /// <summary>
    /// Sentinel entry in Projektleiter meaning "no lead restriction". It is compared by exact
    /// string equality.
    /// </summary>
    private const string ALLE_PL = "Alle";

    /// <summary>
    /// Setup order matters: the search list must exist before GetLocalSettings runs, because any
    /// filtering path reads SelectedSearch. _init is set first so that no assignment here triggers
    /// filtering.
    /// </summary>
    public RechnungsPruefungViewModel(IBelegDbService belegDbService, IUserService userService, ISettingsService settingsService, ILocalSettingsService localSettingsService, IKwpErService kwpErService, IKwpDataService kwpDataService, IBestellungErzeugenService bestellungErzeugenService, IBelegVersandService belegVersandService)
    {
        _init = true;
        _belegDbService = belegDbService;
        _userService = userService;
        _settingsService = settingsService;
        _localSettingsService = localSettingsService;
        _kwpErService = kwpErService;
        _kwpDataService = kwpDataService;
        _bestellungErzeugenService = bestellungErzeugenService;
        _belegVersandService = belegVersandService;
        PdfWebViewSource = new Uri("about:blank");
        // Sets SelectedSearch to the first entry. IsValidSearchText dereferences it, so it must be
        // non-null before SearchText can change.
        InitSearchList();
        // Moves old settings keys, then restores filters and flags. _loadSettings keeps the change
        // handlers from saving, and _init keeps them from filtering.
        GetLocalSettings();

        // Clears PDFs cached by earlier sessions in the temp directory. Any exception is swallowed
        // so that construction continues, and files that remain are reused by name anyway.
        try
        {
            var tempPdfDir = GetTempPdfDir();
            if (Directory.Exists(tempPdfDir))
            {
                Directory.Delete(tempPdfDir, true);
            }
        }
        catch (Exception)
        { }

        // Covers both a missing stored value and a stored text that no longer matches any entry.
        // In both cases FirstOrDefault leaves the filter null.
        if (SelectedGSFilter == null)
        {
            SelectedGSFilter = GsFilterList[0];
        }
    }

    /// <summary>
    /// Asks for delivery note numbers, starting from the current VorgangsNummer, and saves them. A
    /// cancelled dialog returns null and changes nothing.
    /// </summary>
    public async Task AssignLieferscheinNummer()
    {
        try
        {
            if (SelectedRechnung == null)
                return;

            var lsNr = await ModalView.InputStringDialogAsync(AppCommon.MainRoot, "Bitte Lieferscheinnummer eingeben",
                "Mehrere Lieferscheine getrennt durch Semikolon eingeben.",
                SelectedRechnung.VorgangsNummer, "OK", "Cancel");

            if (lsNr == null)
                return;

            // Trims each semicolon-separated part, e.g. " LS1 ; LS2" becomes "LS1;LS2". Empty
            // parts are kept, so "A;;B" stays "A;;B".
            lsNr = string.Join(";", lsNr.Split(';').Select(s => s.Trim()));
            SelectedRechnung.VorgangsNummer = lsNr;

            // GetBelege creates new BelegData objects, so SelectedRechnung still points at the old
            // one. SetFilteredRechnungsList then re-finds the selection by ID among the new
            // objects.
            _belegDbService.SaveBelegToDB(SelectedRechnung, false);
            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Zuweisen der Lieferscheinnummer.");
        }
    }

    /// <summary>
    /// Edits the order text. Unlike the delivery note edit, it afterwards hands the invoice to
    /// _kwpErService.HandleBeleg, but only when its supplier abbreviation matches a known supplier
    /// entry.
    /// </summary>
    public async Task AssignAuftragstext()
    {
        try
        {
            if (SelectedRechnung == null)
                return;

            var text = await ModalView.InputStringDialogAsync(AppCommon.MainRoot, "Bitte Auftragstext eingeben", SelectedRechnung.KundenauftragsText);

            if (text == null)
                return;

            SelectedRechnung.KundenauftragsText = text;

            _belegDbService.SaveBelegToDB(SelectedRechnung, false);

            if (!String.IsNullOrEmpty(SelectedRechnung.LieferantAdressKuerzel))
            {
                // Supplier lookup by exact abbreviation. Without a match, the KWP ER step is
                // skipped silently and only the database save stands.
                var linfo = SelectLieferanten.GetLieferantenInfos().FirstOrDefault(l => l.AdrKuerzel == SelectedRechnung.LieferantAdressKuerzel);
                if (linfo != null)
                {
                    _kwpErService.HandleBeleg(SelectedRechnung, LieferantInfos.GetGhFromLieferantenInfo(linfo));
                }
            }

            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Zuweisen des Auftragstexts.");
        }
    }

    /// <summary>
    /// Reassigns the responsible lead of all selected invoices after a rights check. Invoices that
    /// IsModifyAllowed rejects are skipped with a message each, while the rest are still changed.
    /// </summary>
    public async Task AssignSachbearbAsync()
    {
        try
        {
            var user = _userService.CurrentUser;
            var depts = user.Departments;
            // SelectedRechnung is dereferenced without a null check, so this method relies on a
            // selection; the error is caught and logged. The rights check uses the department of
            // every selected invoice, because all selected invoices are changed.
            var abtnr = SelectedRechnung.GetKwpAbtNr();
            if (user.UserRoles.Contains("Geschäftsführung") |
               (user.UserRoles.Contains("Abteilungsleitung") && depts.Contains(abtnr) && SelectedRechnungen.All(r => depts.Contains(r.GetKwpAbtNr()))))
            {
                // Returns null when the dialog is cancelled, and then nothing is changed.
                var newPlUser = await SelectProjektleitung.SelectProjektleitungDialogAsync(AppCommon.MainRoot);

                if (newPlUser == null)
                    return;

                foreach (var rechnung in SelectedRechnungen)
                {
                    // IsModifyAllowed shows its own error dialog, so with several locked invoices
                    // the user sees one message per invoice.
                    if (!await IsModifyAllowed(rechnung))
                        continue;

                    // Each invoice is saved and passed to HandleBeleg on its own, so a failure
                    // partway through leaves the earlier invoices changed; the catch only logs it.
                    rechnung.SetKwpSachbearb(newPlUser.Abbreviation);
                    _belegDbService.SaveBelegToDB(rechnung, false);
                    var linfo = SelectLieferanten.GetLieferantenInfos().FirstOrDefault(l => l.AdrKuerzel == rechnung.LieferantAdressKuerzel);
                    if (linfo != null)
                    {
                        _kwpErService.HandleBeleg(rechnung, LieferantInfos.GetGhFromLieferantenInfo(linfo));
                    }
                }

                GetBelege();
                SetFilteredRechnungsList();
                return;
            }

            // Reached only when neither management nor the department-head condition holds.
            await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Keine Berechtigung", "Die Zuweisung einer neuen Projektleitung ist nicht möglich.");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Zuweisen der Projektleitung.");
        }
    }

    /// <summary>
    /// CanExport limits this to admins and management. When the export directory already holds
    /// files, the user chooses whether to delete them first.
    /// </summary>
    [Input.RelayCommand(CanExecute = nameof(CanExport))]
    public async Task Export()
    {
        try
        {
            var dir = _settingsService.GetValue(EmKeys.RechnungsVerzeichnis, "");
            // Asks only when the configured directory exists and is not empty. "Nicht Löschen"
            // keeps the files and continues with the export.
            if (!String.IsNullOrEmpty(dir) && Directory.Exists(dir) && Directory.GetFiles(dir).Any())
            {
                var result = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Achtung", "Im Verzeichnis für den Export existieren bereits Dateien. Sollen diese gelöscht werden?", "Löschen", "Nicht Löschen", "");
                if (result.HasValue && result.Value)
                {
                    // If a delete fails, the export is abort with an error dialog, and files
                    // deleted before the failure stay deleted.
                    try
                    {
                        foreach (var file in Directory.GetFiles(dir))
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        var msg = "Fehler beim Löschen der Dateien im Exportverzeichnis.";
                        Log.Error(ex, msg);
                        await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", msg);
                        return;
                    }
                }
            }

            // ExportDlg does the actual export. Its static Count and Error are read after it
            // returns true, so they describe only this run.
            if (!await ExportDlg.ShowExportDialogAsync(AppCommon.MainRoot))
                return;

            var msg2 = "Export beendet.";
            if (ExportDlg.Count > 0)
                msg2 += $"{Environment.NewLine}Anzahl exportierter Rechnungen: {ExportDlg.Count}";

            if (!String.IsNullOrEmpty(ExportDlg.Error))
                msg2 += Environment.NewLine + "Fehler:" + Environment.NewLine + ExportDlg.Error;

            await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Export", msg2);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Export der Rechnungen.");
        }
    }

    /// <summary>
    /// After a yes/no confirmation, marks the orders of all selected invoices as finalized through
    /// KwpBestellungHelper. A null or false answer returns without changes.
    /// </summary>
    public async Task FinalizeBestellNummerAsync()
    {
        try
        {
            var question = "Sollen die Bestellungen der ausgewählten Rechnungen auf Status 'abgeschlossen' gesetzt werden?";
            var status = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Bestellung abschliessen", question);

            if (status == null || !(bool)status) return;

            var helper = new KwpBestellungHelper(_kwpDataService, _settingsService);
            var selectedBelege = SelectedRechnungen;

            helper.SetBestellungfinalized(selectedBelege);

            GetBelege();
            SetFilteredRechnungsList();
            // Runs the detail loading again for the current selection, so the order progress and
            // value match shown in BelegInfos reflect the finalization, whether or not reassigning
            // the selection raised a change.
            OnSelectedRechnungChanged(SelectedRechnung);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Abschliessen der Bestellung.");
        }
    }

    /// <summary>
    /// Called on each visit to the page. It restores the lead list, date range and default filters
    /// while _init suppresses filtering, then filters exactly once in finally.
    /// </summary>
    public override void NavigatedTo()
    {
        _init = true;
        _navigatingTo = true;
        try
        {
            RechnungsEingangAktiv = true;
            GetUsers();
            // Applies only on the first visit, while StartDatum is still at its minimum. Example:
            // on the 17th of a month it becomes the 1st of the same month a year earlier at 00:00,
            // offset zero. EndeDatum.MaxValue means no upper bound.
            if (StartDatum <= DateTimeOffset.MinValue)
            {
                var s = DateTime.Now.AddMonths(-12);
                StartDatum = new DateTimeOffset(s.Year, s.Month, 1, 0, 0, 0, TimeSpan.Zero);
                EndeDatum = DateTimeOffset.MaxValue;
            }
            GetBelege();
            // Applies only when GetLocalSettings restored nothing. Both filters must be non-null
            // before SetFilteredRechnungsList reads their StatusFilterType.
            if (SelectedStatusFilterFachlich == null)
                SelectedStatusFilterFachlich = StatusFilterFachlichList.FirstOrDefault(sf => sf.StatusFilterType == StatusFilterTypes.Alle);
            if (SelectedStatusFilterSachlich == null)
                SelectedStatusFilterSachlich = StatusFilterList.FirstOrDefault(sf => sf.StatusFilterType == StatusFilterTypes.Alle);
            // The finally block still runs after this return, so the single filtering pass happens
            // on success and after a logged exception alike.
            return;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Navigieren zu RechnungsPrüfungViewModel");
        }
        finally
        {
            // _init is cleared before filtering, or SetFilteredRechnungsList would return at once.
            // _settingKtr is read before filtering because the Kostentraeger2 search depends on
            // it.
            _init = false;
            _settingKtr = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungKTR, "");
            SetFilteredRechnungsList();
            _navigatingTo = false;
        }
    }

    public void ResetPDF()
    {
        PdfWebViewSource = new Uri("about:blank");
    }

    /// <summary>
    /// Checks every selected invoice first and stops at the first one the user may not change or
    /// that has no valid project, so nothing is changed in that case. Then one dialog edits
    /// SelectedRechnung, and the changed status groups are copied to the others.
    /// </summary>
    [Input.RelayCommand(CanExecute = nameof(CanSetStatus))]
    public async Task SetStatus()
    {

        //test if all selected Rechnungen have allowed KST
        try
        {
            var user = _userService.CurrentUser;
            var depts = user.Departments;
            foreach (var rechnung in SelectedRechnungen)
            {
                var rechnungAbtNr = rechnung.GetKwpAbtNr();
                var rechnungSachbearb = rechnung.GetKwpSachbearb();
                // Access is granted when any of these holds: management; a department head for
                // invoices of their departments or assigned to them; a project lead for invoices
                // assigned to them or to an entry in _vertretungen, the substitute list of the
                // selected lead.
                var userAccessForRechnung = user.UserRoles.Contains("Geschäftsführung");
                userAccessForRechnung |= user.UserRoles.Contains("Abteilungsleitung") && depts.Contains(rechnungAbtNr);
                userAccessForRechnung |= user.UserRoles.Contains("Abteilungsleitung") && rechnungSachbearb == user.Abbreviation;
                userAccessForRechnung |= user.UserRoles.Contains("Projektleitung") && rechnungSachbearb == user.Abbreviation;
                userAccessForRechnung |= user.UserRoles.Contains("Projektleitung") && _vertretungen.Contains(rechnungSachbearb);

                var rechnungIsValid = rechnung.KwpProjektValid;

                if (!(userAccessForRechnung && rechnungIsValid))
                {
                    var msg = "Status  für '" + rechnung.BelegNummer + "' kann nicht gesetzt werden!" + Environment.NewLine;
                    if (!userAccessForRechnung)
                        msg += "Keine Berechtigung zum Setzen des Prüfungsstatus." + Environment.NewLine;
                    if (!rechnungIsValid)
                        msg += "Der Rechnung ist kein gültiges Projekt zugeordnet.";
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", msg);
                    return;
                }
            }

            // Only a hint: the dialog shows the first invoice's status, and the later propagation
            // copies only the groups that were changed.
            if (SelectedRechnungen.Count > 1)
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Hinweis", "Es sind mehrere Rechnungen selektiert. Im folgenden Dialog werden die derzeitigen Status der ersten Rechnung angezeigt. Ein geänderter Status wird dann für alle selektierten Rechnungen übernommen.");

            // The Info1_5 fields are active only when the Feld1 setting equals KTR_Option7. The
            // flag is passed to the dialog through a static property before it opens.
            var info1_5_active = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungFeld1, "") == KwpKeys.KTR_Option7;
            SetRechnungStatus.Info1_5_Active = info1_5_active;
            // The dialog changes SelectedRechnung in place. Its static flags then report which of
            // the fachlich, sachlich and Info1_5 groups changed, and false means cancel.
            var result = await SetRechnungStatus.SetRechnungStatusDialogAsync(AppCommon.MainRoot, SelectedRechnung, _userService.CurrentUser);
            if (result)
            {
                if (SetRechnungStatus.FachlichStatusChanged || SetRechnungStatus.SachlichStatusChanged)
                {
                    // Log text built from the first and third tuple items of each status that was
                    // changed.
                    var txt1 = SetRechnungStatus.FachlichStatusChanged ? $"Fachlicher Prüfungsstatus geändert zu {SelectedRechnung.StatusFachlich.Item1} von {SelectedRechnung.StatusFachlich.Item3}." : "";
                    if (!String.IsNullOrEmpty(txt1)) txt1 += Environment.NewLine;
                    txt1 += SetRechnungStatus.SachlichStatusChanged ? $"Sachlicher Prüfungsstatus geändert zu {SelectedRechnung.StatusSachlich.Item1} von {SelectedRechnung.StatusSachlich.Item3}." : "";
                    Log.Information($"Prüfung Rechnung {SelectedRechnung.BelegNummer}:{Environment.NewLine}{txt1}");
                }

                // After a sachlich change, the clarification data is kept only when the new status
                // is InKlaerung, and it is cleared for any other status.
                if (SetRechnungStatus.SachlichStatusChanged)
                {
                    if (SelectedRechnung.GetSachlichStatus(out var SelectedKlaerung, out var selectedAltKlaerung) == PruefungStatus.InKlaerung)
                        SelectedRechnung.SetKlaerung(SelectedKlaerung, selectedAltKlaerung);
                    else
                        SelectedRechnung.ClearKlaerung();
                }
                // The template invoice is always saved and its status pushed to KWP ER when the
                // dialog is confirmed, even if no flag reports a change.
                _belegDbService.SaveBelegToDB(SelectedRechnung, false);
                _kwpErService.SetErRechnungStatus(SelectedRechnung);

                // Copies to each other selected invoice only the groups that changed. Info1_5 is
                // copied only when it changed and is active. The invoice is saved and pushed to
                // KWP ER when any change flag is set.
                if (SelectedRechnungen.Count > 1)
                {
                    foreach (var rechnung in SelectedRechnungen)
                    {
                        if (rechnung != SelectedRechnung)
                        {
                            if (SetRechnungStatus.FachlichStatusChanged)
                            {
                                SelectedRechnung.CopyFachlichPruefungsStatusTo(rechnung);
                            }
                            if (SetRechnungStatus.SachlichStatusChanged)
                            {
                                SelectedRechnung.CopySachlichPruefungsStatusTo(rechnung);
                            }
                            if (SetRechnungStatus.Info1_5_Changed & info1_5_active)
                            {
                                SelectedRechnung.CopyInfo1_5_To(rechnung);
                            }
                            if (SetRechnungStatus.FachlichStatusChanged || SetRechnungStatus.SachlichStatusChanged || SetRechnungStatus.Info1_5_Changed)
                            {
                                _belegDbService.SaveBelegToDB(rechnung, false);
                                _kwpErService.SetErRechnungStatus(rechnung);
                            }
                            if (SetRechnungStatus.FachlichStatusChanged || SetRechnungStatus.SachlichStatusChanged)
                            {
                                var txt2 = SetRechnungStatus.FachlichStatusChanged ? $"Fachlicher Prüfungsstatus geändert zu {rechnung.StatusFachlich.Item1} von {rechnung.StatusFachlich.Item3}." : "";
                                if (!String.IsNullOrEmpty(txt2)) txt2 += Environment.NewLine;
                                txt2 += SetRechnungStatus.SachlichStatusChanged ? $"Sachlicher Prüfungsstatus geändert zu {rechnung.StatusSachlich.Item1} von {rechnung.StatusSachlich.Item3}." : "";
                                Log.Information($"Prüfung Rechnung {rechnung.BelegNummer}:{Environment.NewLine}{txt2}");
                            }
                        }
                    }
                }
            }
            else
            {
                return;
            }
            // GetBelege replaces every object, so the focus is restored by ID.
            // SetFilteredRechnungsList may already have restored it by ID, and this assignment
            // restores it again.
            var lastSelected = SelectedRechnung;
            GetBelege();
            SetFilteredRechnungsList();
            SelectedRechnung = RechnungList.FirstOrDefault(r => r.ID == lastSelected.ID);
        }

        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Setzen des Rechnungsstatus.");
        }
    }

    /// <summary>
    /// Shows the review history with a "Sachlich" block and a "Fachlich" block. An empty block is
    /// left out, and a blank line separates the two only when both exist, e.g. "Sachlich, s1, s2,
    /// (blank), Fachlich, f1".
    /// </summary>
    public async Task ShowHistorie()
    {
        try
        {
            var historyList = new List<String>();

            var sachlichHistorie = SelectedRechnung.GetPruefungsStatusHistory("Sachlich");
            if (sachlichHistorie.Count > 0)
            {
                historyList.Add("Sachlich");
                historyList.AddRange(sachlichHistorie);
            }
            var fachlichHistorie = SelectedRechnung.GetPruefungsStatusHistory("Fachlich");
            if (fachlichHistorie.Count > 0)
            {
                if (historyList.Count > 0)
                    historyList.Add(String.Empty);
                historyList.Add("Fachlich");
                historyList.AddRange(fachlichHistorie);
            }
            var msg = string.Join(Environment.NewLine, historyList);
            await ModalView.MessageScrollDialogAsync(AppCommon.MainRoot, "Prüfungs-Historie", msg, "Schließen");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Anzeigen der Prüfungs-Historie.");
        }
    }

    /// <summary>
    /// Returns false after showing an error when the invoice is already booked in KWP ER (booking
    /// status non-zero), or when both its sachlich and fachlich status are released, with or
    /// without remark. If only one of them is released, changes are still allowed.
    /// </summary>
    private async Task<bool> IsModifyAllowed(BelegData rechnung)
    {
        if (_kwpErService.GetERBBuchungsStatus(rechnung) != 0)
        {
            await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Die Rechnung " + rechnung.BelegNummer + " kann nicht geändert werden, da sie bereits gebucht ist.");
            return false;
        }

        var sachlichFreigegeben = rechnung.StatusSachlich.Item1 == PruefungStatus.Freigegeben || rechnung.StatusSachlich.Item1 == PruefungStatus.FreigegebenMitAnmerkung;
        var fachlichFreigegeben = rechnung.StatusFachlich.Item1 == PruefungStatus.Freigegeben || rechnung.StatusFachlich.Item1 == PruefungStatus.FreigegebenMitAnmerkung;
        if (sachlichFreigegeben && fachlichFreigegeben)
        {
            await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Die Rechnung " + rechnung.BelegNummer + " kann nicht geändert werden, da sie bereits freigegeben ist.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Export is allowed for admins and management; with no current user it is denied.
    /// </summary>
    private bool CanExport()
    {
        if (_userService.CurrentUser is null)
            return false;

        return _userService.CurrentUser.IsAdmin || _userService.CurrentUser.UserRoles.Contains("Geschäftsführung");
    }

    /// <summary>
    /// Moves values from the old key names to the new ones. The old value is copied only when the
    /// new key is still empty, and the old key is deleted either way. A second run finds no old
    /// values and does nothing.
    /// </summary>
    private void MigrateOldSettings()
    {
        var keyValueList = new List<(string oldKey, string newKey)> {
            ("InvoiceControlViewModel_NurZugeordneteAnzeigen", nurZugeordneteAnzeigenSettingKey),
            ("InvoiceControlViewModel_VertretungenAnzeigen", vertretungenAnzeigenSettingKey),
            ("InvoiceControlViewModel_StatusFilter", statusFilerSettingKey),
            ("InvoiceControlViewModel_StatusFilterSachlich", statusFilerSachlichSettingKey),
            ("InvoiceControlViewModel_StatusGSFilter", statusGSFilterSettingKey),
            ("InvoiceControlViewModel_SortierungNachLieferant", sortierungNachLieferantSettingKey),
            ("InvoiceControlViewModel_SelectedProjektleiter", selectedProjektleiterSettingKey),
            ("InvoiceControlViewModel_SucheMitFilterSettingKey", sucheMitFilterSettingKey)

        };

        foreach (var kvItem in keyValueList)
        {
            // An empty string counts as "not stored", so an empty old value is neither moved nor
            // deleted.
            var value = _localSettingsService.GetValue(kvItem.oldKey, "");

            if (!string.IsNullOrEmpty(value))
            {
                if (string.IsNullOrEmpty(_localSettingsService.GetValue(kvItem.newKey, "")))
                    _localSettingsService.SetValue(kvItem.newKey, value);
                _localSettingsService.DeleteValue(kvItem.oldKey);
            }
        }
    }

    /// <summary>
    /// Restores flags and filter selections from local settings. Filters are matched by display
    /// text, and an unmatched text leaves the filter null for NavigatedTo or the constructor to
    /// fill.
    /// </summary>
    private void GetLocalSettings()
    {
        MigrateOldSettings();
        _loadSettings = true;
        try
        {
            NurZugeordneteAnzeigen = _localSettingsService.GetBoolValue(nurZugeordneteAnzeigenSettingKey);
            VertretungenAnzeigen = _localSettingsService.GetBoolValue(vertretungenAnzeigenSettingKey);
            SortByLieferant = _localSettingsService.GetBoolValue(sortierungNachLieferantSettingKey);
            SucheMitFilter = _localSettingsService.GetBoolValue(sucheMitFilterSettingKey);

            var selectedStatusFilterTyp = _localSettingsService.GetValue(statusFilerSettingKey, "");
            if (!string.IsNullOrEmpty(selectedStatusFilterTyp))
            {
                SelectedStatusFilterFachlich = StatusFilterFachlichList.FirstOrDefault(sf => sf.Text.Equals(selectedStatusFilterTyp));
            }
            var selectedStatusFilterTypSachlich = _localSettingsService.GetValue(statusFilerSachlichSettingKey, "");
            if (!string.IsNullOrEmpty(selectedStatusFilterTypSachlich))
            {
                SelectedStatusFilterSachlich = StatusFilterList.FirstOrDefault(sf => sf.Text.Equals(selectedStatusFilterTypSachlich));
            }
            else
            {
                // With no stored sachlich value, the fachlich selection object is reused. Only its
                // StatusFilterType is read during filtering.
                SelectedStatusFilterSachlich = SelectedStatusFilterFachlich;
            }

            var selectedGSFilterTyp = _localSettingsService.GetValue(statusGSFilterSettingKey, "");
            if (!string.IsNullOrEmpty(selectedGSFilterTyp))
            {
                SelectedGSFilter = GsFilterList.FirstOrDefault(sf => sf.Text.Equals(selectedGSFilterTyp));
            }
            // Only remembered here, because the allowed lead list is not built yet. GetUsers
            // applies it once the list exists.
            var plUser = _localSettingsService.GetValue(selectedProjektleiterSettingKey, "");
            if (!string.IsNullOrEmpty(plUser))
            {
                _savedSelectedProjektleiter = plUser;
            }
        }
        finally
        {
            _loadSettings = false;
        }
    }

    /// <summary>
    /// Writes all settings together from any change handler. A null filter or an empty lead leaves
    /// the stored value unchanged instead of clearing it.
    /// </summary>
    private void SaveLocalSettings()
    {
        if (_loadSettings)
            return;
        _localSettingsService.SetBoolValue(nurZugeordneteAnzeigenSettingKey, NurZugeordneteAnzeigen);
        _localSettingsService.SetBoolValue(vertretungenAnzeigenSettingKey, VertretungenAnzeigen);
        _localSettingsService.SetBoolValue(sortierungNachLieferantSettingKey, SortByLieferant);
        _localSettingsService.SetBoolValue(sucheMitFilterSettingKey, SucheMitFilter);
        if (SelectedStatusFilterFachlich != null)
        {
            var statusFilerTyp = SelectedStatusFilterFachlich.Text;
            _localSettingsService.SetValue(statusFilerSettingKey, statusFilerTyp);
        }
        if (SelectedStatusFilterSachlich != null)
        {
            var statusFilerTypSachlich = SelectedStatusFilterSachlich.Text;
            _localSettingsService.SetValue(statusFilerSachlichSettingKey, statusFilerTypSachlich);
        }
        if (SelectedGSFilter != null)
        {
            var statusGSFilerTyp = SelectedGSFilter.Text;
            _localSettingsService.SetValue(statusGSFilterSettingKey, statusGSFilerTyp);
        }
        if (!String.IsNullOrEmpty(SelectedProjektleiter))
        {
            _localSettingsService.SetValue(selectedProjektleiterSettingKey, SelectedProjektleiter);
            _savedSelectedProjektleiter = SelectedProjektleiter;
        }
    }

    /// <summary>
    /// Lets the user choose a new date range. Setting StartDatum already reloads and refilters
    /// through its handler when the value changes. The explicit calls cover a change to EndeDatum
    /// alone, which has no handler.
    /// </summary>
    [Input.RelayCommand]
    private async Task RefreshData()
    {
        try
        {
            var value = await RefreshDialog.RefreshDialogAsync(AppCommon.MainRoot, StartDatum, EndeDatum);

            if (!value)
                return;

            StartDatum = RefreshDialog.VonDatum;
            EndeDatum = RefreshDialog.BisDatum;

            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Aktualisieren der Rechnungsliste.");
        }
    }

    /// <summary>
    /// Creates orders for the selected invoices when the service's validation passes. The false
    /// argument is the only difference from BestellungMitLieferungErzeugen, which passes true.
    /// </summary>
    [Input.RelayCommand]
    private async Task BestellungErzeugen()
    {

        try
        {
            // When validation fails the command returns without reloading, so the list stays as it
            // was.
            if (!await _bestellungErzeugenService.CheckAlleBelegeValid(SelectedRechnungen))
                return;

            await _bestellungErzeugenService.ErzeugeBestellungen(SelectedRechnungen, false);

            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Erzeugen der Bestellung.");
        }
    }

    [Input.RelayCommand]
    private async Task BestellungMitLieferungErzeugen()
    {
        try
        {
            if (!await _bestellungErzeugenService.CheckAlleBelegeValid(SelectedRechnungen))
                return;

            await _bestellungErzeugenService.ErzeugeBestellungen(SelectedRechnungen, true);

            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Erzeugen der Bestellung mit Lieferung.");
        }
    }

    /// <summary>
    /// Acts only on the focused invoice, not on the multi-selection.
    /// </summary>
    [Input.RelayCommand]
    private async Task ErzeugeLieferung()
    {
        try
        {
            if (SelectedRechnung == null)
                return;

            await _bestellungErzeugenService.ErzeugeLieferung(SelectedRechnung);

            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Erzeugen der Lieferung.");
        }
    }

    /// <summary>
    /// Builds the lead list the current user may choose from. Management and admins get every lead,
    /// department head and management user, with "Alle" first. A department head gets the project
    /// leads who share one of their departments, plus themselves, with "Alle" first, e.g. ["Alle",
    /// own, PL1, PL2]. A project lead gets only themselves.
    /// </summary>
    private void GetUsers()
    {
        List<string> plUsers = new List<string>();
        var user = _userService.CurrentUser;
        // With no current user or no roles the list is not touched, and SelectedProjektleiter
        // keeps its previous value.
        if (user?.UserRoles == null)
            return;

        if (user.UserRoles.Contains("Geschäftsführung") || user.IsAdmin)
        {
            plUsers = _userService.GetAllUser().Where(u => (u.UserRoles != null && (u.UserRoles.Contains("Projektleitung") || u.UserRoles.Contains("Abteilungsleitung") || u.UserRoles.Contains("Geschäftsführung")))).Select(u => u.Abbreviation).ToList();
            plUsers.Insert(0, ALLE_PL);
        }
        else if (user.UserRoles.Contains("Abteilungsleitung"))
        {
            // A project lead is included when any of the department head's departments appears in
            // that lead's Departments.
            plUsers = _userService.GetAllUser().Where(u => u.UserRoles != null && u.UserRoles.Contains("Projektleitung") && user.Departments.Any(item => u.Departments.Contains(item))).Select(u => u.Abbreviation).ToList();
            plUsers.Insert(0, user.Abbreviation);
            plUsers.Insert(0, ALLE_PL);
        }
        else if (user.UserRoles.Contains("Projektleitung"))
        {
            SelectedProjektleiter = user.Abbreviation;
            plUsers.Add(user.Abbreviation);
        }
        Projektleiter = plUsers;
        // The stored lead is restored only when it is in the allowed list, so a lead saved under a
        // broader role is dropped after a role change, and the first entry is chosen instead.
        if (!string.IsNullOrEmpty(_savedSelectedProjektleiter) && plUsers.Contains(_savedSelectedProjektleiter))
        {
            SelectedProjektleiter = _savedSelectedProjektleiter;
        }
        else
        {
            SelectedProjektleiter = Projektleiter[0];
        }
    }

    /// <summary>
    /// Derives RechnungList from _fullRechnungsList. Each step narrows the result of the step
    /// before: mode, search, lead scope, fachlich, sachlich, credit-note filter. Then the credit
    /// notes of a single hit are added, the list is sorted, and the selection is restored by ID.
    /// </summary>
    private void SetFilteredRechnungsList()
    {
        try
        {
            if (_init)
                return;

            if (String.IsNullOrEmpty(SelectedProjektleiter))
            {
                Log.Error("Unerwarteter Fehler, kein Projektleiter ausgewählt!");
                return;
            }

            if (Projektleiter == null || Projektleiter.Count <= 0)
            {
                Log.Error("Unerwarteter Fehler, keine Projektleiterliste!");
                return;
            }

            // The ID is remembered before the list is replaced, so the same invoice can be
            // selected again in the new list even though it is a new object.
            var lastSelectedRechnungId = Guid.Empty;
            if (SelectedRechnung != null)
            {
                lastSelectedRechnungId = SelectedRechnung.ID;
            }

            // Cleared first so that bindings let go of the old list before the new instance is
            // assigned.
            RechnungList = null;

            var filteredList = _fullRechnungsList;

            if (RechnungsEingangAktiv)
            {
                // The intake view shows only invoices with EingangStatus 0, a valid project and an
                // assigned lead. The assignment-only view, used only when intake is off, just
                // needs an assigned lead.
                filteredList = filteredList.Where(r => r.EingangStatus == 0 && r.KwpProjektValid && !String.IsNullOrEmpty(r.GetKwpSachbearb())).ToList();
            }
            else if (NurZugeordneteAnzeigen)
            {
                filteredList = filteredList.Where(b => !String.IsNullOrEmpty(b.GetKwpSachbearb())).ToList();
            }

            // Suche
            bool isSearchActive = false;
            // The search applies only to text that is not blank and meets the minimum length, e.g.
            // with Lieferant (minimum 2) "a" does not search and "ab" does. isSearchActive later
            // decides whether the status filters are skipped.
            if (IsValidSearchText(SearchText) && !string.IsNullOrWhiteSpace(SearchText))
            {
                isSearchActive = true;
                filteredList = SelectedSearch.Func(filteredList);
            }

            if (!SelectedProjektleiter.Equals(ALLE_PL))
            {
                // Keeps the selected lead's invoices and also unassigned ones, so unassigned
                // invoices stay visible to every lead.
                var allowedPtList = filteredList.Where(b => b.GetKwpSachbearb() == SelectedProjektleiter || String.IsNullOrEmpty(b.GetKwpSachbearb())).ToList();
                // Abwesenheitsvertreter mit einblenden
                if (VertretungenAnzeigen)
                {
                    foreach (var vertretung in _vertretungen)
                    {
                        allowedPtList.AddRange(filteredList.Where(b => b.GetKwpSachbearb() == vertretung).ToList());
                    }
                }
                filteredList = allowedPtList;
            }
            else
            {
                // With "Alle", management sees everything. A department head without management
                // sees their own invoices, their substitutes' invoices and then their departments'
                // invoices, where an invoice already included (same BelegNummer and supplier
                // abbreviation) is not added twice. Other users with "Alle" are not narrowed here.
                if (!_userService.CurrentUser.UserRoles.Contains("Geschäftsführung") && _userService.CurrentUser.UserRoles.Contains("Abteilungsleitung"))
                {
                    var belegeForUser = filteredList.Where(b => b.GetKwpSachbearb() == _userService.CurrentUser.Abbreviation).ToList();

                    // Abwesenheitsvertreter mit einblenden
                    if (VertretungenAnzeigen)
                    {
                        foreach (var vertretung in _vertretungen)
                        {
                            belegeForUser.AddRange(filteredList.Where(b => b.GetKwpSachbearb() == vertretung).ToList());
                        }
                    }

                    var deptList = filteredList
                        .Where(b => _userService.CurrentUser.Departments.Contains(b.KwpAbtNr) && !belegeForUser.Any(r => r.BelegNummer == b.BelegNummer && r.LieferantAdressKuerzel == b.LieferantAdressKuerzel))
                        .ToList();
                    belegeForUser.AddRange(deptList);
                    filteredList = belegeForUser;
                }
            }

            // Wenn es einen Filter gibt
            if (SelectedStatusFilterFachlich.StatusFilterType != StatusFilterTypes.Alle)
            {
                // Mit Suche und ohne SucheMitFilter => nicht mit Filter einschränken
                if (!isSearchActive || SucheMitFilter)
                {
                    // GetFachlichStatus returns the status and outputs two values that are not
                    // needed here. The "Alle" case is not in the switch because the outer check
                    // excludes it.
                    switch (SelectedStatusFilterFachlich.StatusFilterType)
                    {
                        case StatusFilterTypes.NurUngeprueft:
                            filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft).ToList();
                            break;
                        case StatusFilterTypes.UngeprueftOderNichtFreigegeben:
                            filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft || b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtFreigegeben).ToList();
                            break;
                        case StatusFilterTypes.NichtFreigegeben:
                            filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtFreigegeben).ToList();
                            break;
                        case StatusFilterTypes.NurFreigegebenMitAnmerkung:
                            filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung).ToList();
                            break;
                        case StatusFilterTypes.NurFreigegeben:
                            filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.Freigegeben || b.GetFachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung).ToList();
                            break;
                    }
                }
            }

            // Wenn es einen Filter SachlichGeprüft gibt
            if (SelectedStatusFilterSachlich.StatusFilterType != StatusFilterTypes.Alle)
            {
                // Mit Suche und ohne SucheMitFilter => nicht mit Filter einschränken
                if (!isSearchActive || SucheMitFilter)
                {
                    // Same mapping as the fachlich switch, with NurInKlaerung added, which only
                    // the sachlich list offers.
                    switch (SelectedStatusFilterSachlich.StatusFilterType)
                    {
                        case StatusFilterTypes.NurUngeprueft:
                            filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft).ToList();
                            break;
                        case StatusFilterTypes.NurInKlaerung:
                            filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.InKlaerung).ToList();
                            break;
                        case StatusFilterTypes.UngeprueftOderNichtFreigegeben:
                            filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft || b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtFreigegeben).ToList();
                            break;
                        case StatusFilterTypes.NichtFreigegeben:
                            filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtFreigegeben).ToList();
                            break;
                        case StatusFilterTypes.NurFreigegebenMitAnmerkung:
                            filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung).ToList();
                            break;
                        case StatusFilterTypes.NurFreigegeben:
                            filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.Freigegeben || b.GetSachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung).ToList();
                            break;
                    }
                }
            }

            // Wenn es einen GutSchriftFilter gibt
            if (SelectedGSFilter.GSFilterType != GSFilterTypes.Alle)
            {
                // Mit Suche und ohne SucheMitFilter => nicht mit Filter einschränken
                if (!isSearchActive || SucheMitFilter)
                {
                    // Applied on top of both status filters. The KWP ER cases ask _kwpErService or
                    // the invoice's ER number instead of the invoice status.
                    switch (SelectedGSFilter.GSFilterType)
                    {
                        case GSFilterTypes.NurGutschriften:
                            filteredList = filteredList.Where(b => b.IsGutschrift).ToList();
                            break;
                        case GSFilterTypes.RechnungGutschriftAnfordern:
                            filteredList = filteredList.Where(b => b.GetGutschriftStatus() == GutschriftStatus.GutschriftAnfordern).ToList();
                            break;
                        case GSFilterTypes.RechnungGutschriftErhalten:
                            filteredList = filteredList.Where(b => b.GetGutschriftStatus() == GutschriftStatus.GutschriftErhalten).ToList();
                            break;
                        case GSFilterTypes.Exportiert:
                            filteredList = filteredList.Where(b => b.GetExportFlag() == true).ToList();
                            break;
                        case GSFilterTypes.NichtExportiert:
                            filteredList = filteredList.Where(b => b.GetExportFlag() == false).ToList();
                            break;
                        case GSFilterTypes.KWP_ER_ungebucht:
                            Stopwatch s = new Stopwatch();
                            s.Start();
                            // Delegated to _kwpErService. The elapsed time is logged at debug
                            // level.
                            filteredList = _kwpErService.GetFilteredListErUngebucht(filteredList);
                            s.Stop();
                            Log.Debug($"KWP_ER_ungebucht Filterung dauerte {s.ElapsedMilliseconds} ms");
                            break;
                        case GSFilterTypes.Keine_KWP_ER_Nummer:
                            filteredList = filteredList.Where(b => string.IsNullOrEmpty(b.KwpErNr)).ToList();
                            break;
                    }
                }
            }

            // When exactly one non-credit invoice is left, the credit notes whose ReferenzBeleg
            // equals its BelegNummer are added from the full list, bypassing every filter, e.g. a
            // search that finds only R-100 also shows the credit notes referencing R-100.
            if (filteredList.Count == 1 && !filteredList.First().IsGutschrift) {
                var gutschriften = _fullRechnungsList.Where(b => b.ReferenzBeleg == filteredList.First().BelegNummer).ToList();
                filteredList.AddRange(gutschriften);
            }

            if (SortByLieferant)
            {
                // Sorts by the first cash-discount date, else the due date, else
                // DateTime.MaxValue, so undated invoices come last. With SortByLieferant, the
                // supplier abbreviation is sorted first and these dates only order invoices within
                // each supplier.
                filteredList = filteredList.OrderBy(b => b.LieferantAdressKuerzel).ThenBy(b => b.SkontoDatum1 ?? b.FaelligkeitsDatum ?? DateTime.MaxValue).ToList();
            }
            else
            {
                filteredList = filteredList.OrderBy(b => b.SkontoDatum1 ?? b.FaelligkeitsDatum ?? DateTime.MaxValue).ToList();
            }

            RechnungList = filteredList;
            // When the previous invoice survived the filter it is selected again. Otherwise the
            // selection and the detail panel are cleared.
            if (lastSelectedRechnungId != Guid.Empty)
            {
                var sRechnung = RechnungList.FirstOrDefault(r => r.ID.Equals(lastSelectedRechnungId));
                if (sRechnung != null)
                {
                    SelectedRechnung = sRechnung;
                }
                else
                {
                    SelectedRechnung = null;
                    ClearBelegDetails();
                }
            }
            else
            {
                SelectedRechnung = null;
                ClearBelegDetails();
            }
            // A single remaining invoice is selected on its own, except during NavigatedTo. This
            // replaces a null or matching selection with the same single entry.
            if (RechnungList.Count == 1 && !_navigatingTo)
            {
                SelectedRechnung = RechnungList.FirstOrDefault();
            }

        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Setzen der gefilterten Rechnungsliste!");
        }
    }

    /// <summary>
    /// The order matters: _vertretungen must be rebuilt for the new lead before
    /// SetFilteredRechnungsList reads it.
    /// </summary>
    partial void OnSelectedProjektleiterChanged(string value)
    {
        SaveLocalSettings();
        GetVertretungen();
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// These four filter properties only trigger a refilter, and SetFilteredRechnungsList itself
    /// reads SearchText and SelectedSearch.
    /// </summary>
    partial void OnProjektNrFilterChanged(string value)
    {
        SetFilteredRechnungsList();
    }
    partial void OnBestellNrFilterChanged(string value)
    {
        SetFilteredRechnungsList();
    }
    partial void OnRechnungsNrFilterChanged(string value)
    {
        SetFilteredRechnungsList();
    }
    partial void OnAbteilungsNrFilterChanged(string value)
    {
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// A null selection clears details, the PDF and the document list. Otherwise positions are
    /// loaded first, and then the PDF, order details and accompanying documents.
    /// </summary>
    partial void OnSelectedRechnungChanged(BelegData value)
    {
        try
        {
            if (value == null)
            {
                ClearBelegDetails();
                TryShowPdf(null);
                BegleitDokumenteList = null;
                return;
            }

            LoadBelegPositionen(value);
            TryShowPdf(value);
            ShowBelegDetails(value);
            LoadBegleitDokumente(value);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler bei OnSelectedRechnungChanged.");
        }
    }

    /// <summary>
    /// Only shows the chosen delivery document in the second viewer; null shows a blank page.
    /// </summary>
    partial void OnSelectedBegleitDokumentChanged(BelegData value)
    {
        TryShowDokumentPdf(value);
    }

    /// <summary>
    /// Read by SetStatusCommand, and re-evaluated because of the NotifyCanExecuteChangedFor on
    /// SelectedRechnung.
    /// </summary>
    private bool CanSetStatus()
    {
        return SelectedRechnung != null;
    }

    /// <summary>
    /// Each filter handler saves the settings and then refilters, while _loadSettings and _init
    /// suppress both during setup.
    /// </summary>
    partial void OnSelectedStatusFilterFachlichChanged(StatusFilter value)
    {
        SaveLocalSettings();
        SetFilteredRechnungsList();
    }
    partial void OnSelectedStatusFilterSachlichChanged(StatusFilter value)
    {
        SaveLocalSettings();
        SetFilteredRechnungsList();
    }
    partial void OnSelectedGSFilterChanged(GSFilter value)
    {
        SaveLocalSettings();
        SetFilteredRechnungsList();
    }
    /// <summary>
    /// StartDatum is part of the database query, so a change must reload before filtering. An
    /// EndeDatum change alone would not reach this handler.
    /// </summary>
    partial void OnStartDatumChanged(DateTimeOffset value)
    {
        GetBelege();
        SetFilteredRechnungsList();
    }
    partial void OnSortByLieferantChanged(bool value)
    {
        SaveLocalSettings();
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// The substitutes are rebuilt again here, although GetVertretungen itself does not depend on
    /// this flag, and SetFilteredRechnungsList then decides whether to use them.
    /// </summary>
    partial void OnVertretungenAnzeigenChanged(bool value)
    {
        SaveLocalSettings();
        GetVertretungen();
        SetFilteredRechnungsList();
    }

    partial void OnNurZugeordneteAnzeigenChanged(bool value)
    {
        SaveLocalSettings();
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// Blank text counts as valid, so clearing the box removes the search. Otherwise the text must
    /// reach the minimum length of the selected search, e.g. 4 for AuftragsText.
    /// </summary>
    private bool IsValidSearchText(string value)
    {
        return (string.IsNullOrWhiteSpace(value) || value.Length >= SelectedSearch.MinSearchLength);
    }

    /// <summary>
    /// Changing the search type empties SearchText, whose handler then refilters with no search. If
    /// the text was already empty, no change is raised and nothing needs to be refiltered.
    /// </summary>
    partial void OnSelectedSearchChanged(RechnungSearchListItem value)
    {
        SearchInputHeader = "Suche " + value.Name;
        SearchText = string.Empty;
        SearchInputPlaceholder = $"mindestens {value.MinSearchLength} Zeichen";
    }

    partial void OnSearchTextChanged(string value)
    {
        // Text that is too short leaves the list as it is, so the last valid result stays on
        // screen while the user types.
        if (!IsValidSearchText(value))
            return;

        SetFilteredRechnungsList();
    }

    partial void OnSucheMitFilterChanged(bool value)
    {
        SaveLocalSettings();
        SetFilteredRechnungsList();
    }
    /// <summary>
    /// Defines the search types with their minimum lengths. Each Func is an instance method that
    /// reads the current SearchText when SetFilteredRechnungsList calls it.
    /// </summary>
    private void InitSearchList()
    {
        SearchList = new()
        {
            new RechnungSearchListItem() { Name = "Rechnungsnummer", Typ = RechnungSearchType.Rechnungsnummer, Func = SearchRechnungsNummer, MinSearchLength = 3 },
            new RechnungSearchListItem() { Name = "Projektnummer", Typ = RechnungSearchType.Projektnummer, Func = SearchProjektNummer, MinSearchLength = 3 },
            new RechnungSearchListItem() { Name = "Bestellnummer", Typ = RechnungSearchType.Bestellnummer, Func = SearchBestellNummer, MinSearchLength = 3 },
            new RechnungSearchListItem() { Name = "Lieferant", Typ = RechnungSearchType.Lieferant, Func = SearchLieferant, MinSearchLength = 2 },
            new RechnungSearchListItem() { Name = "Abteilungsnummer", Typ = RechnungSearchType.Abteilungsnummer, Func = SearchAbteilungsnummer, MinSearchLength = 1 },
            new RechnungSearchListItem() { Name = "AuftragsText", Typ = RechnungSearchType.AuftragsText, Func = SearchAuftragsText, MinSearchLength = 4 },
            new RechnungSearchListItem() { Name = "Kostenträger2", Typ = RechnungSearchType.Kostentraeger2, Func = SearchKostentraeger2, MinSearchLength = 1 },
            new RechnungSearchListItem() { Name = "KWP ER-Nummer", Typ = RechnungSearchType.KwpErNummer, Func = SearchKwpErNummer, MinSearchLength = 3 },
            new RechnungSearchListItem() { Name = "Lieferscheinnummer", Typ = RechnungSearchType.Lieferscheinnummer, Func = SearchLieferscheinnummer, MinSearchLength = 3 }
        };

        SelectedSearch = SearchList.FirstOrDefault();
    }

    /// <summary>
    /// Case-insensitive substring match on the supplier abbreviation or the first name line;
    /// &amp;&amp; binds tighter than ||, so either field is enough.
    /// </summary>
    private List<BelegData> SearchLieferant(List<BelegData> belege)
    {
        return belege.Where(b => !String.IsNullOrEmpty(b.LieferantAdressKuerzel) && b.LieferantAdressKuerzel.ToLower().Contains(SearchText.ToLower()) || !String.IsNullOrEmpty(b.LieferantName1) && b.LieferantName1.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    /// <summary>
    /// The remaining searches share one pattern: skip invoices whose field is null or empty, then
    /// do a lower-case substring match against SearchText.
    /// </summary>
    private List<BelegData> SearchLieferscheinnummer(List<BelegData> belege)
    {
        return belege.Where(b => !String.IsNullOrEmpty(b.VorgangsNummer) && b.VorgangsNummer.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    private List<BelegData> SearchKwpErNummer(List<BelegData> belege)
    {
        return belege.Where(b => !String.IsNullOrEmpty(b.KwpErNr) && b.KwpErNr.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    /// <summary>
    /// Uses the same KTR_Option4 choice as ShowBelegDetails, so the search hits the field that is
    /// shown as Kostentraeger2.
    /// </summary>
    private List<BelegData> SearchKostentraeger2(List<BelegData> belege)
    {
        if (_settingKtr == KwpKeys.KTR_Option4)
        {
            return belege.Where(b => !String.IsNullOrEmpty(b.Info) && b.Info.ToLower().Contains(SearchText.ToLower())).ToList();
        }
        return belege.Where(b => !String.IsNullOrEmpty(b.ExterneAuftragsNummer) && b.ExterneAuftragsNummer.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    private List<BelegData> SearchAuftragsText(List<BelegData> belege)
    {
        return belege.Where(b => !String.IsNullOrEmpty(b.KundenauftragsText) && b.KundenauftragsText.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    private List<BelegData> SearchAbteilungsnummer(List<BelegData> belege)
    {
        return belege.Where(b => !String.IsNullOrEmpty(b.KwpAbtNr) && b.KwpAbtNr.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    private List<BelegData> SearchBestellNummer(List<BelegData> belege)
    {
        return belege.Where(b => !String.IsNullOrEmpty(b.BestellNummer) && b.BestellNummer.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    private List<BelegData> SearchProjektNummer(List<BelegData> belege)
    {
        return belege.Where(b => !String.IsNullOrEmpty(b.ProjektNummer) && b.ProjektNummer.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    private List<BelegData> SearchRechnungsNummer(List<BelegData> belege)
    {
        return belege.Where(b => !String.IsNullOrEmpty(b.BelegNummer) && b.BelegNummer.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    /// <summary>
    /// Rebuilds the substitute list of the selected lead from that user's Substitutes, split on
    /// ';', trimmed and without blank parts, e.g. " AB; ;CD " gives ["AB", "CD"]. The user is found
    /// by abbreviation, ignoring case.
    /// </summary>
    private void GetVertretungen()
    {
        _vertretungen = new List<string>(); ;
        if (String.IsNullOrEmpty(SelectedProjektleiter) || SelectedProjektleiter == ALLE_PL)
        {
            return;
        }
        var selectedPLUser = _userService.GetAllUser().Where(u => !String.IsNullOrEmpty(u.Abbreviation)).ToList().FirstOrDefault(u => u.Abbreviation.ToLower() == SelectedProjektleiter.ToLower());
        if (selectedPLUser == null || selectedPLUser.Substitutes == null)
        {
            return;
        }

        foreach (var vertretung in selectedPLUser.Substitutes.Split(';'))
        {
            if (!String.IsNullOrEmpty(vertretung.Trim()))
                _vertretungen.Add(vertretung.Trim());
        }
    }

    /// <summary>
    /// Queries invoices from StartDatum onward and drops those dated after EndeDatum.Date. On an
    /// exception the previous list is kept and the error is only logged.
    /// </summary>
    private void GetBelege()
    {
        try
        {
            var datFilteredFullList = _belegDbService.GetRechnungAbStartDatum(StartDatum.DateTime).Where(b => b.BelegDatum <= EndeDatum.Date).ToList();
            // Every invoice is wrapped in a new BelegData, so references to objects from an
            // earlier load no longer belong to the list.
            _fullRechnungsList = datFilteredFullList.Select(b => new BelegData(b)).ToList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Abrufen der Rechnungen.");
        }
    }

    /// <summary>
    /// Loads the positions into the given object in place. A null invoice is ignored.
    /// </summary>
    private void LoadBelegPositionen(Beleg beleg)
    {
        if (beleg == null)
            return;

        _belegDbService.LoadPositionen(beleg);
    }

    /// <summary>
    /// Fills Kostentraeger2 and BelegInfos for the focused invoice. Order value and progress are
    /// filled only when it has a BestellNummer and KwpBestellungHelper finds that order.
    /// </summary>
    private void ShowBelegDetails(BelegData beleg)
    {
        if (_settingKtr == KwpKeys.KTR_Option4)
        {
            Kostentraeger2 = beleg.Info;
        }
        else
        {
            Kostentraeger2 = beleg.ExterneAuftragsNummer;
        }

        BelegInfos = new BelegInfos();

        try
        {
            if (beleg == null)
                return;

            if (!String.IsNullOrEmpty(beleg.BestellNummer))
            {
                if (new KwpBestellungHelper(_kwpDataService, _settingsService).GetBestellungForBeleg(beleg, out Bestellung bestellung))
                {
                    var bestellwert = bestellung.SummeBestellWert;
                    var fortschritt = bestellung.BestellFortschritt;
                    BelegInfos.SummeBestellWert = bestellwert.ToString();
                    if (fortschritt.HasValue)
                    {
                        try
                        {
                            // Example: progress 4 shows "Lieferung erfolgt", while an unknown
                            // value such as 9 falls through the catch and shows "9".
                            BelegInfos.BestellFortschritt = bestellFortschrittText[(int)fortschritt];
                        }
                        catch (Exception) { BelegInfos.BestellFortschritt = fortschritt.ToString(); }
                    }
                    // check if operations are complete => Bestellfortschritt == 4 (Fortschritt 3: Teillieferung)
                    if (fortschritt is 4
                        && bestellwert == beleg.NettoGesamtBetrag)
                    {
                        BelegInfos.BestellwertMatch = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler ShowBelegDetails");
        }

        OnPropertyChanged("BelegInfos");
    }

    private void ClearBelegDetails()
    {
        BelegInfos = new BelegInfos();
        Kostentraeger2 = String.Empty;
        OnPropertyChanged("BelegInfos");
    }

    /// <summary>
    /// Shows the invoice's attached file when its type is "zugferd" or contains "pdf", ignoring
    /// case. Other types, a missing file or any error show a blank page.
    /// </summary>
    private void TryShowPdf(Beleg beleg)
    {
        if (beleg == null)
        {
            PdfWebViewSource = new Uri($"about:blank"); ;
            return;
        }
        try
        {
            _belegDbService.LoadDatei(beleg);

            if (beleg.Datei is null || beleg.Datei.DateiTyp == null || beleg.Datei.DateiTyp.ToLower() != "zugferd" && !beleg.Datei.DateiTyp.ToLower().Contains("pdf"))
            {
                PdfWebViewSource = new Uri($"about:blank");
                Log.Information("Keine PDF Daten zur Anzeige vorhanden!");
                return;
            }

            var pdfData = beleg.Datei.DateiDaten;

            // Temporäre Datei erstellen und dann anzeigen
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // The file name is the first 12 hex characters of the SHA-256 of the content plus
                // ".pdf". The same content always maps to the same file, which is written only
                // once and reused afterwards.
                string checksumTemp = BitConverter.ToString(sha.ComputeHash(pdfData)).Replace("-", "").ToLower().Substring(0, 12) + ".pdf";

                var tempDir = GetTempPdfDir();
                if (!Directory.Exists(tempDir))
                {
                    FileEx.EnsureDirectoryExists(tempDir);
                }


                var pdfFileName = Path.Combine(tempDir, checksumTemp);
                if (!File.Exists(pdfFileName))
                {
                    File.WriteAllBytes(pdfFileName, pdfData);
                }
                PdfWebViewSource = new Uri(pdfFileName);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Anzeigen der PDF-Datei für Rechnung " + beleg.BelegNummer);
            PdfWebViewSource = new Uri($"about:blank");
        }
    }

    /// <summary>
    /// Collects delivery notes and delivery advices that share a process number with the invoice.
    /// Each process number is cut at the first '/' and stripped of whitespace, e.g. "LS 123/2"
    /// becomes "LS123". The invoice itself and other document kinds are skipped, and the ID keeps a
    /// document from being listed twice.
    /// </summary>
    private void LoadBegleitDokumente(BelegData rechnung)
    {
        try
        {
            var ID_ugl = BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF);
            var ID_ugd = BelegArtHandler.FromBelegArt(BelegArt.Lieferavis_LS);
            List<BelegData> begleitDokumente = new List<BelegData>();
            foreach (var vn in rechnung.GetVorgangsNummern())
            {
                if (string.IsNullOrWhiteSpace(vn))
                    continue;
                var vgtNummer = new string(vn.Split('/')[0].Where(c => !char.IsWhiteSpace(c)).ToArray());
                if (string.IsNullOrEmpty(vgtNummer))
                    continue;
                var bgd = _belegDbService.GetBelegeForVorgangsNummer(vgtNummer);
                foreach (var beleg in bgd)
                {
                    if (beleg.ID == rechnung.ID)
                        continue;
                    if (beleg.BelegArt != ID_ugl && beleg.BelegArt != ID_ugd)
                        continue;
                    if (!begleitDokumente.Any(d => d.ID == beleg.ID))
                        begleitDokumente.Add(new BelegData(beleg));
                }
            }
            // File categories are fetched in one call for all collected documents. A document with
            // no entry gets null.
            var kategorienById = _belegDbService.GetDateiKategorienForBelegIds(begleitDokumente.Select(d => d.ID));
            foreach (var dokument in begleitDokumente)
            {
                dokument.DateiKategorien = kategorienById.TryGetValue(dokument.ID, out var kat) ? kat : null;
            }
            // Documents with the same BelegNummer collapse into one, preferring one with
            // HasAnschauung. Documents without a number get a key from their ID, so each of them
            // stays separate.
            var distinct = begleitDokumente
                .GroupBy(d => string.IsNullOrEmpty(d.BelegNummer) ? $"__id_{d.ID}" : d.BelegNummer)
                .Select(g => g.OrderBy(d => d.HasAnschauung ? 0 : 1).First())
                .ToList();

            // Resets the document selection and the second viewer, so no document from the
            // previous invoice stays visible.
            BegleitDokumenteList = (distinct.Count > 0) ? distinct : null;
            SelectedBegleitDokument = null;
            DokumentPdfWebViewSource = new Uri("about:blank");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Laden der Begleitdokumente.");
            BegleitDokumenteList = null;
        }
    }

    /// <summary>
    /// Like TryShowPdf, but it also accepts the "ugl" type. That data is rendered into a PDF
    /// through PdfFromBeleg after loading positions and filling any missing supplier address fields
    /// from the supplier entry. The cache name comes from the hash of the source data, so a
    /// converted file is reused.
    /// </summary>
    private void TryShowDokumentPdf(Beleg beleg)
    {
        if (beleg == null)
        {
            DokumentPdfWebViewSource = new Uri("about:blank");
            return;
        }
        try
        {
            _belegDbService.LoadDatei(beleg);

            if (beleg.Datei is null || beleg.Datei.DateiTyp == null)
            {
                DokumentPdfWebViewSource = new Uri("about:blank");
                return;
            }
            var dateiTypLower = beleg.Datei.DateiTyp.ToLower();
            var isUgl = dateiTypLower == "ugl";
            var isPdfDatei = isUgl || dateiTypLower == "zugferd" || dateiTypLower.Contains("pdf");
            if (!isPdfDatei)
            {
                DokumentPdfWebViewSource = new Uri("about:blank");
                return;
            }

            var pdfData = beleg.Datei.DateiDaten;

            // Temporäre Datei erstellen und dann anzeigen
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                string checksumTemp = BitConverter.ToString(sha.ComputeHash(pdfData)).Replace("-", "").ToLower().Substring(0, 12) + ".pdf";

                var tempDir = GetTempPdfDir();
                if (!Directory.Exists(tempDir))
                {
                    FileEx.EnsureDirectoryExists(tempDir);
                }

                var pdfFileName = Path.Combine(tempDir, checksumTemp);
                if (!File.Exists(pdfFileName))
                {
                    if (isUgl)
                    {
                        _belegDbService.LoadPositionen(beleg);
                        // Filling runs only when an abbreviation exists and at least one address
                        // field is blank, and only blank fields are replaced, so stored values
                        // take precedence over the supplier entry.
                        if (!string.IsNullOrEmpty(beleg.LieferantAdressKuerzel)
                            && (string.IsNullOrWhiteSpace(beleg.LieferantName1)
                                || string.IsNullOrWhiteSpace(beleg.LieferantAdresseStrasse)
                                || string.IsNullOrWhiteSpace(beleg.LieferantAdressePLZ)
                                || string.IsNullOrWhiteSpace(beleg.LieferantAdresseOrt)))
                        {
                            var linfo = SelectLieferanten.GetLieferantenInfos()
                                .FirstOrDefault(l => l.AdrKuerzel == beleg.LieferantAdressKuerzel);
                            if (linfo != null)
                            {
                                if (string.IsNullOrWhiteSpace(beleg.LieferantName1))
                                    beleg.LieferantName1 = linfo.Name;
                                if (string.IsNullOrWhiteSpace(beleg.LieferantAdresseStrasse))
                                    beleg.LieferantAdresseStrasse = linfo.Strasse;
                                if (string.IsNullOrWhiteSpace(beleg.LieferantAdressePLZ))
                                    beleg.LieferantAdressePLZ = linfo.PLZ;
                                if (string.IsNullOrWhiteSpace(beleg.LieferantAdresseOrt))
                                    beleg.LieferantAdresseOrt = linfo.Ort;
                            }
                        }
                        using var sourceStream = new System.IO.MemoryStream(pdfData);
                        using var pdfStream = PdfFromBeleg.CreatePdfFromBeleg(beleg, sourceStream, "daten.ugl");
                        using var fileStream = new System.IO.FileStream(pdfFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                        pdfStream.CopyTo(fileStream);
                    }
                    else
                    {
                        File.WriteAllBytes(pdfFileName, pdfData);
                    }
                }
                DokumentPdfWebViewSource = new Uri(pdfFileName);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Anzeigen der PDF-Datei für Begleitdokument " + beleg.BelegNummer);
            DokumentPdfWebViewSource = new Uri($"about:blank");
        }
    }

    /// <summary>
    /// Shared by both viewers and by the constructor's cleanup, so deleting it also removes
    /// converted delivery documents.
    /// </summary>
    private static string GetTempPdfDir()
    {
        return Path.Combine(Path.GetTempPath(), "SolmeRo", "Einkausfsmonitor", "TempPDFViewRP");
    }

    /// <summary>
    /// Passes the multi-selection to the dispatch service. There is no try/catch here, so
    /// exceptions reach the caller.
    /// </summary>
    public async Task DateiVersendenAsync()
    {
        await _belegVersandService.VersendeAsync(SelectedRechnungen);
    }
}
