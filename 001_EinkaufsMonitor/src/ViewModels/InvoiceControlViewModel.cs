/*
 * Loads invoices from the Beleg database for a date range, filters them in memory for an
 * invoice-checking screen, and drives the PDF preview and order details of the selected invoice.
 * GetBelege fills _fullRechnungsList, and SetFilteredRechnungsList derives RechnungList from it
 * using the project-lead, search, fachlich/sachlich status and credit-note/export filters; most
 * change handlers and actions end by calling one or both. Edit actions (supplier, order, project,
 * project lead, status) change the selected BelegData objects, save them through IBelegDbService,
 * forward them to IKwpErService and then reload. The _init and _loadSettings flags suppress
 * filtering and setting writes while the constructor and NavigatedTo set properties, so the list
 * stays empty until NavigatedTo has run once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.Views.Dialog;
using SolmeRo.Common;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Helper;
using SolmeRo.Common.ViewModels;
using SolmeRo.Common.Views;
using Microsoft.UI.Xaml;
using Serilog;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Policy;
using Windows.Devices.PointOfService;

namespace EinkaufsMonitor.ViewModels
{
    [ObservableObject]
    public partial class InvoiceControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Reads and writes invoices, their positions and attached files; every edit action saves
        /// through it before forwarding the invoice to _kwpErService.
        /// </summary>
        private readonly IBelegDbService _belegDbService;
        /// <summary>
        /// Supplies CurrentUser with roles, departments and abbreviation; all permission checks and
        /// the project-lead list depend on it.
        /// </summary>
        private readonly IUserService _userService;
        /// <summary>
        /// Read for the export directory and, in NavigatedTo, for the KTR option that decides which
        /// field counts as Kostenträger2.
        /// </summary>
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Per-user store for the filter choices written by SaveLocalSettings and restored by
        /// GetLocalSettings.
        /// </summary>
        private readonly ILocalSettingsService _localSettingsService;
        /// <summary>
        /// Receives changed invoices through HandleBeleg and status updates, marks deletions and
        /// reports the booking status that IsModifyAllowed checks.
        /// </summary>
        private readonly IKwpErService _kwpErService;
        private readonly IKwpDataService _kwpDataService;
        /// <summary>
        /// Used only by AssignLieferant, to take payment terms from the supplier master data.
        /// </summary>
        private readonly ILieferantenService _lieferantenService;

        #region ObservableProperties

        /// <summary>
        /// Filtered and sorted list bound to the view; SetFilteredRechnungsList replaces it as a
        /// whole and sets it to null while it rebuilds.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private List<BelegData>? rechnungList = new List<BelegData>();

        /// <summary>
        /// Multi-selection; batch actions iterate it, while SelectedRechnung is the single focused
        /// invoice whose details and PDF are shown and which the status dialog edits.
        /// </summary>
        [ObservableProperty]
        private List<BelegData> selectedRechnungen = new List<BelegData>();

        /// <summary>
        /// Abbreviations offered in the project-lead selector, built by GetUsers from the current
        /// user's role; for higher roles the first entry is ALLE_PL.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private List<string>? projektleiter;

        /// <summary>
        /// Lead abbreviation the list is filtered on, or ALLE_PL; each change saves settings,
        /// recomputes substitutes and refilters.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private string? selectedProjektleiter;

        [ObservableProperty]
        private bool projektleiterEnabled;

        [ObservableProperty]
        [NotNull]
        private string? projektNrFilter;

        [ObservableProperty]
        [NotNull]
        private string? bestellNrFilter;

        [ObservableProperty]
        [NotNull]
        private string? rechnungsNrFilter;

        [ObservableProperty]
        [NotNull]
        private string? abteilungsNrFilter;

        /// <summary>
        /// Focused invoice; a change re-evaluates SetStatusCommand and, through
        /// OnSelectedRechnungChanged, loads positions, PDF and order details.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SetStatusCommand))]
        [NotNull]
        private BelegData? selectedRechnung;

        /// <summary>
        /// about:blank whenever there is nothing to show, otherwise a file URI inside the temp PDF
        /// directory.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private Uri? pdfWebViewSource;

        /// <summary>
        /// Shared by the fachlich and sachlich selectors. The Text of each entry is what gets
        /// persisted, so a changed Text loses a saved choice, which then falls back to Alle in
        /// NavigatedTo.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private List<StatusFilter>? statusFilterList = new List<StatusFilter>() 
        {
            new StatusFilter(){ StatusFilterType = StatusFilterTypes.Alle, Text = "Alle"},
            new StatusFilter(){ StatusFilterType = StatusFilterTypes.NurUngeprueft, Text = "Nur ungeprüft"},
            new StatusFilter(){ StatusFilterType = StatusFilterTypes.UngeprueftOderNichtFreigegeben, Text = "Ungeprüft oder nicht freigegeben"},
            new StatusFilter(){ StatusFilterType = StatusFilterTypes.NichtFreigegeben, Text = "Nicht freigegeben"},
            new StatusFilter(){ StatusFilterType = StatusFilterTypes.NurFreigegebenMitAnmerkung, Text = "Nur Freigegeben mit Anmerkung"},
            new StatusFilter(){ StatusFilterType = StatusFilterTypes.NurFreigegeben, Text = "Alle Freigegeben"},
        };

        [ObservableProperty]
        private StatusFilter? selectedStatusFilterFachlich;

        [ObservableProperty]
        private StatusFilter? selectedStatusFilterSachlich;

        /// <summary>
        /// Entries are persisted by Text like the status filters; the first entry, Alle, is the
        /// fallback the constructor uses.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private List<GSFilter>? gsFilterList = new List<GSFilter>()
        {
            new GSFilter(){ GSFilterType = GSFilterTypes.Alle, Text = "Alle"},
            new GSFilter(){ GSFilterType = GSFilterTypes.NurGutschriften, Text = "Nur Gutschriften"},
            new GSFilter(){ GSFilterType = GSFilterTypes.RechnungGutschriftAnfordern, Text = "Rechnungen Gutschrift angefordert"},
            new GSFilter(){ GSFilterType = GSFilterTypes.RechnungGutschriftErhalten, Text = "Rechnungen Gutschrift erhalten"},
            new GSFilter(){ GSFilterType = GSFilterTypes.Exportiert, Text = "Rechnungen exportiert"},
            new GSFilter(){ GSFilterType = GSFilterTypes.NichtExportiert, Text = "Rechnungen nicht exportiert"},
            new GSFilter(){ GSFilterType = GSFilterTypes.KWP_ER_ungebucht, Text = "KWP ER ungebucht"},
        };

        [ObservableProperty]
        [NotNull]
        private GSFilter? selectedGSFilter;

        /// <summary>
        /// Any change of StartDatum reloads from the database and refilters; EndeDatum has no
        /// change handler and only takes effect on the next reload.
        /// </summary>
        [ObservableProperty]
        private DateTimeOffset startDatum;

        [ObservableProperty]
        private DateTimeOffset endeDatum;

        /// <summary>
        /// Rebuilt by ShowBelegDetails and ClearBelegDetails; its members are filled after
        /// assignment, so change notification is raised separately.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private BelegInfos? belegInfos;

        [ObservableProperty]
        private bool sortByLieferant;

        /// <summary>
        /// When true, invoices of the selected lead's substitutes are added by the project-lead
        /// filter; GetLocalSettings may override the default.
        /// </summary>
        [ObservableProperty]
        private bool vertretungenAnzeigen = true;

        [ObservableProperty]
        private bool nurZugeordneteAnzeigen;

        /// <summary>
        /// While true, and NavigatedTo sets it true, only invoices with EingangStatus 0, a valid
        /// KWP project and a Sachbearbeiter are listed, and NurZugeordneteAnzeigen has no effect.
        /// </summary>
        [ObservableProperty]
        private bool rechnungsEingangAktiv = true;

        /// <summary>
        /// Shows Info or ExterneAuftragsNummer of the focused invoice, chosen by the KTR setting in
        /// ShowBelegDetails.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private string? kostentraeger2;

        /// <summary>
        /// Search modes built by InitSearchList; each item carries its filter function and minimum
        /// text length.
        /// </summary>
        [ObservableProperty]
        private List<RechnungSearchListItem>? searchList;

        [ObservableProperty]
        private RechnungSearchListItem? selectedSearch;

        [ObservableProperty]
        private string? searchInputHeader;

        /// <summary>
        /// Once it reaches the mode's minimum length it filters the list and switches off the
        /// status and GS filters.
        /// </summary>
        [ObservableProperty]
        private string searchText;

        [ObservableProperty]
        private string? searchInputPlaceholder;

        /// <summary>
        /// Unfiltered invoices of the current date range; the only input of
        /// SetFilteredRechnungsList and the source of reference credit notes.
        /// </summary>
        private List<BelegData> _fullRechnungsList = new List<BelegData>();
        /// <summary>
        /// Substitute abbreviations of the selected lead, rebuilt by GetVertretungen; read by the
        /// lead filter and by the permission check in SetStatus.
        /// </summary>
        private List<string> _vertretungen = new List<string>();
        /// <summary>
        /// While true, SetFilteredRechnungsList returns at once; set in the constructor and only
        /// cleared at the end of NavigatedTo.
        /// </summary>
        private bool _init;
        /// <summary>
        /// Stops SetFilteredRechnungsList from auto-selecting a single result while NavigatedTo
        /// runs.
        /// </summary>
        private bool _navigatingTo;
        /// <summary>
        /// While true, SaveLocalSettings does nothing, so restoring one setting cannot write the
        /// others back with their unrestored values.
        /// </summary>
        private bool _loadSettings;
        /// <summary>
        /// Read in NavigatedTo; it decides whether Kostenträger2 means Info or
        /// ExterneAuftragsNummer, and it is null before the first navigation.
        /// </summary>
        private string? _settingKtr;
        /// <summary>
        /// Saved lead abbreviation held until GetUsers has a list to check it against.
        /// </summary>
        private string? _savedSelectedProjektleiter;

        /// <summary>
        /// Sentinel entry meaning no lead restriction; compared by value in
        /// SetFilteredRechnungsList and GetVertretungen.
        /// </summary>
        private const string ALLE_PL = "Alle";

       
        /// <summary>
        /// Maps order progress codes 0 to 8 to display text; ShowBelegDetails shows any other code
        /// as its number.
        /// </summary>
        private readonly Dictionary<int, string> bestellFortschrittText = new Dictionary<int, string>()
        {
            { 0,  "Bestellung angelegt"},
            { 1,  "Bestellung erfasst"},
            { 2,  "Bestellung gedruckt"},
            { 3,  "Teillieferung"},
            { 4,  "Lieferung erfolgt"},
            { 5,  "zuviel geliefert"},
            { 6,  "Rech.teilgeprüft"},
            { 7,  "Bestellung abgeschlossen"},
            { 8,  "unbek Status" }
        };

        # endregion

        public InvoiceControlViewModel(IBelegDbService belegDbService, IUserService userService, ISettingsService settingsService, ILocalSettingsService localSettingsService, IKwpErService kwpErService, IKwpDataService kwpDataService, ILieferantenService lieferantenService)
        {
            // _init stays true after construction, so every change handler fired below reaches
            // SetFilteredRechnungsList and returns there without filtering.
            _init = true;
            _belegDbService = belegDbService;
            _userService = userService;
            _settingsService = settingsService;
            _localSettingsService = localSettingsService;
            _kwpErService = kwpErService;
            _kwpDataService = kwpDataService;
            _lieferantenService = lieferantenService;

            PdfWebViewSource = new Uri("about:blank");
            // Must run before GetLocalSettings and any filtering: choosing the first mode sets
            // SearchText through OnSelectedSearchChanged, and IsValidSearchText reads
            // SelectedSearch.
            InitSearchList();
            // Restores filter choices; the setters fire their handlers, but _loadSettings blocks
            // writing back and _init blocks filtering.
            GetLocalSettings();
            // Clears PDFs that TryShowPdf wrote in earlier sessions; any error is ignored so
            // construction continues.
            try
            {
                var path = GetTempPdfDir();
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception)
            {
            }

            // Runs after GetLocalSettings: with no saved GS filter, or a saved Text not in
            // GsFilterList, the selection is still null and falls back to Alle. This setter
            // triggers SaveLocalSettings, which now writes because _loadSettings is already false.
            if (SelectedGSFilter == null)
            {
                SelectedGSFilter = GsFilterList[0];
            }
        }

        /// <summary>
        /// Asks for a new order text for the focused invoice, prefilled with the current one; a
        /// null or empty result leaves the invoice unchanged.
        /// </summary>
        public async Task AssignAuftragstext()
        {
            if (SelectedRechnung == null)
            {
                return;
            }

            string? auftragstext = await ModalView.InputStringDialogAsync(AppCommon.MainRoot, "Bitte Auftragstext eingeben", SelectedRechnung.KundenauftragsText);
            if(string.IsNullOrEmpty(auftragstext))
            {
                return;
            }

            // Saved first; KWP is only updated when the supplier abbreviation matches an entry of
            // SelectLieferanten's list, otherwise the change stays in the database only.
            SelectedRechnung.KundenauftragsText = auftragstext;
            _belegDbService.SaveBelegToDB(SelectedRechnung, false);
            if(!string.IsNullOrEmpty(SelectedRechnung.LieferantAdressKuerzel))
            {
                var lieferant = SelectLieferanten.GetLieferantenInfos().FirstOrDefault(l => l.AdrKuerzel == SelectedRechnung.LieferantAdressKuerzel);
                if(lieferant != null)
                {
                    _kwpErService.HandleBeleg(SelectedRechnung, LieferantInfos.GetGhFromLieferantenInfo(lieferant));
                }
            }
            
            
            // Reloads from the database so the list shows stored values, then refilters; most
            // actions here end with this pair.
            GetBelege();
            SetFilteredRechnungsList();
        }

        /// <summary>
        /// Applies an order number and project picked in a dialog to every selected invoice; the
        /// chosen values are read from SelectBestellNummer after the dialog returns true.
        /// </summary>
        public async Task AssignBestellNummerAsync()
        {
            try
            {
                if (!await SelectBestellNummer.SelectBestellNummerDialogAsync(AppCommon.MainRoot))
                {
                    return;
                }

                foreach (var rechnung in SelectedRechnungen)
                {
                    rechnung.BestellNummer = SelectBestellNummer.BestellNummer;
                    rechnung.ProjektNummer = SelectBestellNummer.ProjektNummer;

                    // Saved before HandleBeleg; the attached file is loaded only while Datei is
                    // still null, so the invoice handed on carries its file.
                    _belegDbService.SaveBelegToDB(rechnung, false);

                    if (rechnung.Datei == null)
                    {
                        _belegDbService.LoadDatei(rechnung);
                    }

                    _kwpErService.HandleBeleg(rechnung);

                    Log.Information($"Rechnung {rechnung.BelegNummer} zur Bestellung {rechnung.BestellNummer} / Projekt {rechnung.ProjektNummer} zugeordnet.");
                }

                GetBelege();
                SetFilteredRechnungsList();
            }
            catch (Exception ex)
            {
                // A failure midway through the loop is only logged; invoices handled before it
                // stay saved and the list is not reloaded.
                Log.Error(ex, "AssignBestellNummerAsync");
            }
        }

        /// <summary>
        /// After confirmation, KwpBestellungHelper sets the orders of all selected invoices to
        /// finalized, then the list is reloaded.
        /// </summary>
        public async Task FinalizeBestellNummerAsync()
        {
            try
            {
                string question = "Sollen die Bestellungen der ausgewählten Rechnungen auf Status 'abgeschlossen' gesetzt werden?";
                var b = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Bestellung abschliessen", question);
                if (b != true)
                {
                    return;
                }

                var bestellHelper = new KwpBestellungHelper(_kwpDataService, _settingsService);
                bestellHelper.SetBestellungfinalized(SelectedRechnungen);
                GetBelege();
                SetFilteredRechnungsList();
                // Called directly to rebuild the PDF and order details of the current selection,
                // so the changed order progress appears in the detail panel.
                OnSelectedRechnungChanged(SelectedRechnung);

            }
            catch (Exception ex)
            {
                Log.Error(ex, "AssignBestellNummerAsync");
            }
        }

        /// <summary>
        /// Copies a supplier chosen in a dialog onto all selected invoices, saves them and forwards
        /// each to KWP together with the supplier's Grosshaendler.
        /// </summary>
        public async Task AssignLieferant()
        {
            try
            {
                // An empty selection does nothing and shows no message.
                if (SelectedRechnungen == null || SelectedRechnungen.Count == 0)
                {
                    return;
                }

                var user = _userService.CurrentUser;
                // Only a current user who is not admin is refused here.
                if (user != null && !user.IsAdmin)
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot,"Lieferant zuweisen","Sie haben nicht die Berechtigung um einen Lieferant zuzuweisen!");
                    return;
                }

                // The whole batch is refused if any one selected invoice already carries a
                // supplier VAT ID.
                if (SelectedRechnungen.Any(r => !string.IsNullOrEmpty(r.LieferantUsStId)))
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Lieferant zuweisen", "Die Ust-ID in der Rechnung ist bereits gesetzt, Lieferant zuweisen nicht möglich!");
                    return;
                }

                var lieferant = await SelectLieferanten.SelectLieferantDialogAsync(AppCommon.MainRoot);
                if (lieferant == null)
                {
                    return;
                }

                // Converted once and reused for every invoice in the loop.
                Grosshaendler? gh = LieferantInfos.GetGhFromLieferantenInfo(lieferant);

                foreach (var rechnung in SelectedRechnungen)
                {
                    rechnung.LieferantAdressKuerzel = lieferant.AdrKuerzel;
                    rechnung.LieferantKatalogName = lieferant.KatalogName;
                    rechnung.LieferantUsStId = lieferant.UsStId;
                    rechnung.LieferantName1 = lieferant.Name;
                    rechnung.LieferantenNummer = lieferant.KreditorenNummer;
                    // Called after the supplier fields above are set and before saving, so the
                    // saved record includes whatever payment terms it sets.
                    Zahlungskonditionen.ZkAusLieferantenstamm(rechnung, _lieferantenService);

                    _belegDbService.SaveBelegToDB(rechnung, false);

                    if (rechnung.Datei == null)
                    {
                        _belegDbService.LoadDatei(rechnung);
                    }

                    _kwpErService.HandleBeleg(rechnung, gh);

                    Log.Information($"Rechnung '{rechnung.BelegNummer}' ist dem Lieferant '{gh.AdrKuerzel}' zugewiesen.");
                }

                GetBelege();
                SetFilteredRechnungsList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Zuweisen Lieferant.");
            }
        }

        /// <summary>
        /// Assigns a project picked in a dialog to all selected invoices, saves them and forwards
        /// each to KWP.
        /// </summary>
        public async Task AssignProjektNummerAsync()
        {
            try
            {
                string? projektnummer = await SelectProjekt.SelectProjektDialogAsync(AppCommon.MainRoot);
                if (string.IsNullOrEmpty(projektnummer))
                {
                    return;
                }
                
                foreach (var rechnung in SelectedRechnungen)
                {
                    // Any earlier order assignment is cleared, leaving only the project.
                    rechnung.BestellNummer = string.Empty;
                    rechnung.ProjektNummer = projektnummer;

                    _belegDbService.SaveBelegToDB(rechnung, false);

                    if (rechnung.Datei == null)
                    {
                        _belegDbService.LoadDatei(rechnung);
                    }

                    _kwpErService.HandleBeleg(rechnung);

                    Log.Information($"Rechnung {rechnung.BelegNummer} zum Projekt {projektnummer} zugeordnet.");
                }

                GetBelege();
                SetFilteredRechnungsList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "AssignProjektNummerAsync");
            }
        }

        /// <summary>
        /// Decides whether the lead of an invoice may still change, showing a dialog for each
        /// refusal.
        /// </summary>
        private async Task<bool> IsModifyAllowed(BelegData rechnung)
        {
            if(_kwpErService.GetERBBuchungsStatus(rechnung) != 0)
            {
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Die Rechnung " + rechnung.BelegNummer+" kann nicht geändert werden, da sie bereits gebucht ist.");
                return false;
            }

            // Refused when KWP reports a booking status other than 0, or when both sachlich and
            // fachlich are released, with or without remark. Example: sachlich Freigegeben with
            // fachlich NichtGeprueft is still allowed.
            bool freigegebenSachlich = rechnung.StatusSachlich.Item1 == PruefungStatus.Freigegeben || rechnung.StatusSachlich.Item1 == PruefungStatus.FreigegebenMitAnmerkung;
            bool freigegebenFachlich = rechnung.StatusFachlich.Item1 == PruefungStatus.Freigegeben || rechnung.StatusFachlich.Item1 == PruefungStatus.FreigegebenMitAnmerkung;

            if(freigegebenSachlich && freigegebenFachlich)
            {
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Die Rechnung " + rechnung.BelegNummer + " kann nicht geändert werden, da sie bereits freigegeben ist.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reassigns the KWP Sachbearbeiter of the selected invoices to a lead chosen in a dialog;
        /// without the required role only a message is shown.
        /// </summary>
        public async Task AssignSachbearbAsync()
        {
            var user = _userService.CurrentUser;
            List<string> deps = _userService.CurrentUser.Departments;
            var abtNr = SelectedRechnung.GetKwpAbtNr();
            // The non-short-circuit | evaluates both sides, so deps.Contains runs even for
            // Geschäftsführung. With these bools the result is the same as with ||. The role check
            // looks only at the department of SelectedRechnung; below, entries of other
            // departments are skipped unless the user is Geschäftsführung.
            if (user.UserRoles.Contains("Geschäftsführung") |
                (user.UserRoles.Contains("Abteilungsleitung") && deps.Contains(abtNr)))
            {
                var newPlUser = await SelectProjektleitung.SelectProjektleitungDialogAsync(AppCommon.MainRoot);
                if (newPlUser == null)
                {
                    return;
                }

                foreach (var rechnung in SelectedRechnungen)
                {
                    if (!user.UserRoles.Contains("Geschäftsführung") && !deps.Contains(rechnung.GetKwpAbtNr()))
                    {
                        continue;
                    }

                    // Invoices refused by IsModifyAllowed are skipped one by one, each with its
                    // own dialog, and the rest are still updated.
                    if(!await IsModifyAllowed(rechnung))
                    {
                        continue;
                    }
                    
                    rechnung.SetKwpSachbearb(newPlUser.Abbreviation);
                    _belegDbService.SaveBelegToDB(rechnung, false);

                    // The supplier is looked up only to pass its Grosshaendler to HandleBeleg;
                    // without a match the new lead is saved in the database but not forwarded to
                    // KWP.
                    var lieferant = SelectLieferanten.GetLieferantenInfos().FirstOrDefault(l => l.AdrKuerzel == rechnung.LieferantAdressKuerzel);
                    if (lieferant != null)
                    {
                        _kwpErService.HandleBeleg(rechnung, LieferantInfos.GetGhFromLieferantenInfo(lieferant));
                    }
                }

                GetBelege();
                SetFilteredRechnungsList();
            }
            else
            {
                await ModalView.MessageDialogAsync(AppCommon.MainRoot,
                    "Keine Berechtigung",
                    "Die Zuweisung einer neuen Projektleitung ist nicht möglich.");
                return;
            }
        }

        /// <summary>
        /// Creates a KWP incoming-invoice entry for the focused invoice only, not for the whole
        /// selection.
        /// </summary>
        public async Task CreateKwpEr()
        {
            try
            {
                var user = _userService.CurrentUser;
                List<string> deps = _userService.CurrentUser.Departments;
                var abtNr = SelectedRechnung.GetKwpAbtNr();
                var sachbearb = SelectedRechnung.GetKwpSachbearb();
                // Allowed for Geschäftsführung, for Abteilungsleitung of the invoice's department,
                // or for Projektleitung whose abbreviation equals the invoice's Sachbearbeiter;
                // the single | evaluates every operand.
                if (!(user.UserRoles.Contains("Geschäftsführung") |
                    (user.UserRoles.Contains("Abteilungsleitung") && deps.Contains(abtNr)) |
                    (user.UserRoles.Contains("Projektleitung") && sachbearb == user.Abbreviation)))
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Keine Berechtigung zum Ausführen dieser Funktion.");
                    return;
                }

                var r = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "KWP Eingangsrechnung erzeugen?", "Soll für die Rechnung " + SelectedRechnung.BelegNummer + " ein Eintrag im KWP Eingangsrechnungsbuch erzeugt werden?", "Ja", "", "Abbrechen");
                if (r != true)
                {
                    return;
                }
                // The flag is cleared and saved before HandleBeleg runs, so the stored invoice
                // already carries the cleared flag.
                SelectedRechnung.SetKwpErechnungskontrolleFlag(false);
                _belegDbService.SaveBelegToDB(SelectedRechnung, false);

                if (SelectedRechnung.Datei == null)
                {
                    _belegDbService.LoadDatei(SelectedRechnung);
                }

                _kwpErService.HandleBeleg(SelectedRechnung);

                GetBelege();
                SetFilteredRechnungsList();
            }
            catch (Exception ex)
            {
                // Failures are logged and also reported in a dialog, unlike most other actions
                // here, which only log.
                Log.Error(ex, "Fehler beim Erzeugen der KWP ER");
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Beim Erzeugen der KWP Eingangsrechnung ist ein Fehler aufgetreten");
            }
        }

        #region Commands

        /// <summary>
        /// Deletes all selected invoices after confirmation, in the database and on the KWP side.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanDeleteRechnung))]
        public async Task DeleteRechnung()
        {
            try
            {
                // Checks the CanExecute condition again so a refused user gets a message instead
                // of nothing.
                if(!CanDeleteRechnung())
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Rechnung löschen", "Sie haben nicht die Berechtigung um die Rechnung zu löschen!");
                    return;
                }

                // The wording follows the selection size: one invoice gets the singular question,
                // any other count the plural.
                string question = SelectedRechnungen.Count == 1 ? "Die Rechnung wird gelöscht! Sind Sie sicher?" : "Die Rechnungen werden gelöscht! Sind Sie sicher?";
                var result = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Rechnung löschen", question, "Ja", "", "Abbrechen");
                if (result != true)
                {
                    return;
                }

                // Each invoice is removed from the database, then marked deleted in KWP; an
                // exception ends the loop and is logged, and deletions already done remain.
                foreach (var rechnung in SelectedRechnungen)
                {
                    _belegDbService.DeleteBeleg(rechnung);
                    _kwpErService.SetErRechnungDeleted(rechnung);
                }

                // The selection is cleared first, so the refilter below has no ID to restore and
                // clears the detail panel.
                SelectedRechnung = null;
                GetBelege();
                SetFilteredRechnungsList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Löschen der Rechnung");
            }
        }

        /// <summary>
        /// Before the export dialog, offers to empty the configured export directory if it already
        /// holds files. Löschen deletes the top-level files; any other answer keeps them and the
        /// export still goes ahead.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExport))]
        public async Task Export()
        {
            var dir = _settingsService.GetValue(EmKeys.RechnungsVerzeichnis, "");
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir) && Directory.GetFiles(dir).Any())
            {
                var result = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Achtung", "Im Verzeichnis für den Export existieren bereits Dateien. Sollen diese gelöscht werden?", "Löschen", "Nicht Löschen");
                if (result != null && result == true)
                {
                    try
                    {
                        var files = Directory.GetFiles(dir);
                        foreach (var file in files)
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed deletion aborts before the export dialog opens; files deleted
                        // before the failure stay deleted.
                        const string error = "Fehler beim Löschen der Dateien im Exportverzeichnis.";
                        Log.Error(ex, error);
                        await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", error);
                        return;
                    }
                }
            }

            var r = await ExportDlg.ShowExportDialogAsync(AppCommon.MainRoot);
            if (!r)
            {
                return;
            }

            // Example: 5 exported invoices and no error give 'Export beendet.' plus the count
            // line; with count 0 and no error only the first line remains.
            var message = "Export beendet.";
            if (ExportDlg.Count > 0)
            {
                message += Environment.NewLine;
                message += $"Anzahl exportierter Rechnungen: {ExportDlg.Count}";
            }
            if(!string.IsNullOrEmpty(ExportDlg.Error))
            {
                message += Environment.NewLine;
                message += "Fehler:" + Environment.NewLine + ExportDlg.Error;
            }
            await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Export", message);
        }

        #endregion

        /// <summary>
        /// Prepares the screen on each visit: lead list, date range, invoice load and default
        /// status filters, then a single filter pass.
        /// </summary>
        public override void NavigatedTo()
        {
            // _init holds back filtering while properties are set below; _navigatingTo stops the
            // final pass from auto-selecting a single result.
            _init = true;
            _navigatingTo = true;

            try
            {
                RechnungsEingangAktiv = true;
                // Builds the lead list and selection first, since SetFilteredRechnungsList refuses
                // to run without them.
                GetUsers();

                // Only on the first visit, because default(DateTimeOffset) equals MinValue. Start
                // becomes day 1 of the month twelve months back at UTC midnight, end is now plus
                // two months. Example: a first visit in month 7 loads from day 1 of month 7 of the
                // previous year.
                if (StartDatum <= DateTimeOffset.MinValue)
                {
                    var date = DateTime.Now.AddMonths(-12);
                    StartDatum = new DateTimeOffset(date.Year, date.Month, 1, 0, 0, 0, TimeSpan.Zero);
                    EndeDatum = DateTime.Now.AddMonths(2);
                }

                // On the first visit, setting StartDatum already loaded through
                // OnStartDatumChanged while EndeDatum was still unset; this call loads again with
                // both bounds in place.
                GetBelege();
                // Fallback when GetLocalSettings found no saved status filter or none that
                // matched.
                if (SelectedStatusFilterFachlich == null)
                {
                    SelectedStatusFilterFachlich = StatusFilterList.FirstOrDefault(sf => sf.StatusFilterType == StatusFilterTypes.Alle);
                }
                if (SelectedStatusFilterSachlich == null)
                {
                    SelectedStatusFilterSachlich = StatusFilterList.FirstOrDefault(sf => sf.StatusFilterType == StatusFilterTypes.Alle);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Navigieren zu RechnungsPrüfungViewModel");
            }
            finally
            {
                // Runs even after an error: clears _init, reads the KTR setting that
                // SearchKostentraeger2 and ShowBelegDetails use, then builds the list once.
                _init = false;
                _settingKtr = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungKTR, "");
                SetFilteredRechnungsList();
                _navigatingTo = false;
            }
        }

        /// <summary>
        /// Blanks the PDF view without touching the selection.
        /// </summary>
        public void ResetPDF()
        {
            PdfWebViewSource = new Uri("about:blank");
        }

        /// <summary>
        /// Changes the fachlich and/or sachlich review status through a dialog, for the focused
        /// invoice and optionally for the rest of the selection.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanSetStatus))]
        public async Task SetStatus()
        {
            // bei mehreren selektierten Rechnungen muss ich wissen, ob der Projektleiter auch berechtigt ist diese zu ändern
            // sachlich / fachlich Prüfung ist immer vom Projektleiter
            var user = _userService.CurrentUser;
            List<string> deps = _userService.CurrentUser.Departments;
            // Every selected invoice must pass: Geschäftsführung, Abteilungsleitung of its
            // department, Abteilungsleitung or Projektleitung who is its Sachbearbeiter, or
            // Projektleitung while its Sachbearbeiter is in _vertretungen; it also needs a valid
            // KWP project. The first failing invoice shows its reasons and cancels the whole
            // action.
            foreach (var rechnung in SelectedRechnungen)
            {
                var abtNr = rechnung.GetKwpAbtNr();
                var sachbearb = rechnung.GetKwpSachbearb();
                bool isAdmin = user.UserRoles.Contains("Geschäftsführung");
                isAdmin |= user.UserRoles.Contains("Abteilungsleitung") && deps.Contains(abtNr);
                isAdmin |= user.UserRoles.Contains("Abteilungsleitung") && sachbearb == user.Abbreviation;
                isAdmin |= user.UserRoles.Contains("Projektleitung") && sachbearb == user.Abbreviation;
                isAdmin |= user.UserRoles.Contains("Projektleitung") && _vertretungen.Contains(sachbearb);
                var valid = rechnung.KwpProjektValid;
                if(!isAdmin || !valid)
                {
                    string message = "Status"+$"  für '{rechnung.BelegNummer}' kann nicht gesetzt werden!"+Environment.NewLine;
                    if (!isAdmin)
                    {
                        message += "Keine Berechtigung zum Setzen des Prüfungsstatus."+Environment.NewLine;
                    }
                    if (!valid)
                    {
                        message += "Der Rechnung ist kein gültiges Projekt zugeordnet.";
                    }
                    
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", message);
                    return;
                }
            }

            if (SelectedRechnungen.Count > 1)
            {
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Hinweis", "Es sind mehrere Rechnungen selektiert. Im folgenden Dialog werden die derzeitigen Status der ersten Rechnung angezeigt. Ein geänderter Status wird dann für alle selektierten Rechnungen übernommen.");
            }

            // The dialog edits SelectedRechnung in place; on confirmation it is saved and its
            // status sent to KWP.
            if (await SetRechnungStatus.SetRechnungStatusDialogAsync(AppCommon.MainRoot, SelectedRechnung, _userService.CurrentUser))
            {
                _belegDbService.SaveBelegToDB(SelectedRechnung, false);
                _kwpErService.SetErRechnungStatus(SelectedRechnung);
                // The other selected invoices receive only the parts the dialog reports as
                // changed, fachlich and sachlich separately, and are saved only if at least one
                // part changed.
                if (SelectedRechnungen.Count > 1)
                {
                    foreach (var rechnung in SelectedRechnungen)
                    {
                        if(rechnung != SelectedRechnung)
                        {
                            if(SetRechnungStatus.FachlichStatusChanged)
                            {
                                SelectedRechnung.CopyFachlichPruefungsStatusTo(rechnung);
                            }
                            if (SetRechnungStatus.SachlichStatusChanged)
                            {
                                SelectedRechnung.CopySachlichPruefungsStatusTo(rechnung);
                            }

                            if (SetRechnungStatus.FachlichStatusChanged || SetRechnungStatus.SachlichStatusChanged)
                            {
                                _belegDbService.SaveBelegToDB(rechnung, false);
                                _kwpErService.SetErRechnungStatus(rechnung);
                            }
                        }
                    }
                }
            }
            else
            {
                return;
            }

            // GetBelege builds new BelegData objects, so the previous selection is looked up again
            // by ID in the new list.
            var lastSelected = SelectedRechnung;
            GetBelege();
            SetFilteredRechnungsList();
            SelectedRechnung = RechnungList.FirstOrDefault(r => r.ID == lastSelected?.ID);
        }

        /// <summary>
        /// Returns false after showing a message when the invoice has no supplier abbreviation.
        /// </summary>
        private async Task<bool> CheckLieferant(BelegData rechnung)
        {
            if(string.IsNullOrEmpty(rechnung.LieferantAdressKuerzel))
            {
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Rechnung '"+rechnung.BelegNummer+"' ist noch kein Lieferant zugeordnet!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Export is allowed for admins or for Geschäftsführung.
        /// </summary>
        private bool CanExport()
        {
            return _userService.CurrentUser?.IsAdmin == true || _userService.CurrentUser.UserRoles.Contains("Geschäftsführung");
        }

        #region LocalSetings

        /// <summary>
        /// Keys in the local settings store; statusFilerSettingKey holds the Text of the fachlich
        /// status filter, the Sachlich key the other one.
        /// </summary>
        const string nurZugeordneteAnzeigenSettingKey = "InvoiceControlViewModel_NurZugeordneteAnzeigen";
        const string vertretungenAnzeigenSettingKey = "InvoiceControlViewModel_VertretungenAnzeigen";
        const string statusFilerSettingKey = "InvoiceControlViewModel_StatusFilter";
        const string statusFilerSachlichSettingKey = "InvoiceControlViewModel_StatusFilterSachlich";
        const string statusGSFilterSettingKey = "InvoiceControlViewModel_StatusGSFilter";
        const string sortierungNachLieferantSettingKey = "InvoiceControlViewModel_SortierungNachLieferant";
        const string selectedProjektleiterSettingKey = "InvoiceControlViewModel_SelectedProjektleiter";

        /// <summary>
        /// Restores saved choices. Filters are matched by display Text, and a Text no longer found
        /// leaves the selection null, which the constructor and NavigatedTo replace with Alle.
        /// </summary>
        private void GetLocalSettings()
        {
            _loadSettings = true;

            try
            {
                NurZugeordneteAnzeigen = _localSettingsService.GetBoolValue(nurZugeordneteAnzeigenSettingKey);
                VertretungenAnzeigen = _localSettingsService.GetBoolValue(vertretungenAnzeigenSettingKey);
                SortByLieferant = _localSettingsService.GetBoolValue(sortierungNachLieferantSettingKey);
                var selectedStatusFilterTyp = _localSettingsService.GetValue(statusFilerSettingKey, "");
                if(!string.IsNullOrEmpty(selectedStatusFilterTyp))
                {
                    SelectedStatusFilterFachlich = StatusFilterList.FirstOrDefault(sf => sf.Text.Equals(selectedStatusFilterTyp));
                }
                
                var selectedStatusFilterTypSachlich = _localSettingsService.GetValue(statusFilerSachlichSettingKey, "");
                if (!string.IsNullOrEmpty(selectedStatusFilterTypSachlich))
                {
                    SelectedStatusFilterSachlich = StatusFilterList.FirstOrDefault(sf => sf.Text.Equals(selectedStatusFilterTypSachlich));
                }
                else
                {
                    // With no saved sachlich filter it takes the fachlich one, so both start
                    // alike.
                    SelectedStatusFilterSachlich = SelectedStatusFilterFachlich;
                }

                var selectedGSFilterTyp = _localSettingsService.GetValue(statusGSFilterSettingKey, "");
                if (!string.IsNullOrEmpty(selectedGSFilterTyp))
                {
                    SelectedGSFilter = GsFilterList.FirstOrDefault(sf => sf.Text.Equals(selectedGSFilterTyp));
                }

                // The lead is only remembered here; GetUsers applies it once the lead list exists,
                // and only if it is offered there.
                var selectedPl = _localSettingsService.GetValue(selectedProjektleiterSettingKey, "");
                if(!string.IsNullOrEmpty(selectedPl))
                {
                    _savedSelectedProjektleiter = selectedPl;
                }

            }
            finally
            {
                // Reset even on failure; otherwise SaveLocalSettings would stay disabled for the
                // rest of the session.
                _loadSettings = false;
            }
        }

        /// <summary>
        /// Writes every persisted value together whenever any one changes. Example: restoring
        /// NurZugeordneteAnzeigen fires its handler, and without this guard it would store the
        /// still-default status filters over the saved ones.
        /// </summary>
        private void SaveLocalSettings()
        {
            if(_loadSettings)
            {
                return;
            }

            _localSettingsService.SetBoolValue(nurZugeordneteAnzeigenSettingKey, NurZugeordneteAnzeigen);
            _localSettingsService.SetBoolValue(vertretungenAnzeigenSettingKey, VertretungenAnzeigen);
            _localSettingsService.SetBoolValue(sortierungNachLieferantSettingKey, SortByLieferant);
            if (SelectedStatusFilterFachlich != null)
            {
                var selectedStatusFilterTypFachlich = SelectedStatusFilterFachlich.Text;
                _localSettingsService.SetValue(statusFilerSettingKey, selectedStatusFilterTypFachlich);
            }
            if (SelectedStatusFilterSachlich != null)
            {
                var selectedStatusFilterTypSachlich = SelectedStatusFilterSachlich.Text;
                _localSettingsService.SetValue(statusFilerSachlichSettingKey, selectedStatusFilterTypSachlich);
            }
            if (SelectedGSFilter != null)
            {
                var selectedGSFilterTyp = SelectedGSFilter.Text;
                _localSettingsService.SetValue(statusGSFilterSettingKey, selectedGSFilterTyp);
            }
            // An empty selection never overwrites the stored lead, while ALLE_PL is stored like
            // any abbreviation; _savedSelectedProjektleiter follows so a later GetUsers restores
            // it.
            if (!string.IsNullOrEmpty(SelectedProjektleiter))
            {
                _localSettingsService.SetValue(selectedProjektleiterSettingKey, SelectedProjektleiter);
                _savedSelectedProjektleiter = SelectedProjektleiter;
            }

        }

        #endregion

        #region Commands

        /// <summary>
        /// Lets the user pick a new date range and reloads with it.
        /// </summary>
        [RelayCommand]
        private async Task RefreshData()
        {
            if(!await RefreshDialog.RefreshDialogAsync(AppCommon.MainRoot, StartDatum, EndeDatum))
            {
                return;
            }

            // If the start changes, its handler already reloads with the old EndeDatum; the
            // explicit GetBelege below loads again with both new bounds.
            StartDatum = RefreshDialog.VonDatum;
            EndeDatum = RefreshDialog.BisDatum;

            GetBelege();
            SetFilteredRechnungsList();
        }

        /// <summary>
        /// Needs a focused invoice and an admin user; DeleteRechnung checks this again when run.
        /// </summary>
        private bool CanDeleteRechnung()
        {
            return SelectedRechnung != null && _userService.CurrentUser?.IsAdmin == true;
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// Order matters: settings are saved, substitutes are recomputed for the new lead, and only
        /// then is the list filtered, since the filter reads _vertretungen.
        /// </summary>
        partial void OnSelectedProjektleiterChanged(string? value)
        {
            SaveLocalSettings();
            GetVertretungen();
            SetFilteredRechnungsList();
        }

        partial void OnProjektNrFilterChanged(string? value)
        {
            SetFilteredRechnungsList();
        }

        partial void OnBestellNrFilterChanged(string? value)
        {
            SetFilteredRechnungsList();
        }

        partial void OnRechnungsNrFilterChanged(string? value)
        {
            SetFilteredRechnungsList();
        }

        partial void OnAbteilungsNrFilterChanged(string? value)
        {
            SetFilteredRechnungsList();
        }

        /// <summary>
        /// null clears the detail panel and the PDF view; otherwise positions are loaded before PDF
        /// and details are shown, and any exception is only logged.
        /// </summary>
        partial void OnSelectedRechnungChanged(BelegData? value)
        {
            try
            {
                if (value == null)
                {
                    ClearBelegDetails();
                    TryShowPdf(null);
                    return;
                }

                LoadBelegPositionen(value);
                TryShowPdf(value);
                ShowBelegDetails(value);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler bei OnSelectedRechnungChanged.");
            }
        }

        partial void OnSelectedStatusFilterFachlichChanged(StatusFilter? value)
        {
            SaveLocalSettings();
            SetFilteredRechnungsList();
        }

        partial void OnSelectedStatusFilterSachlichChanged(StatusFilter? value)
        {
            SaveLocalSettings();
            SetFilteredRechnungsList();
        }

        partial void OnSelectedGSFilterChanged(GSFilter? value)
        {
            SaveLocalSettings();
            SetFilteredRechnungsList();
        }

        /// <summary>
        /// Reloads from the database because the start bound decides which invoices are fetched at
        /// all.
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
        /// Switching mode clears SearchText; empty text counts as valid in IsValidSearchText, so
        /// the list is refiltered without any search.
        /// </summary>
        partial void OnSelectedSearchChanged(RechnungSearchListItem? value)
        {
            SearchInputHeader = "Suche " + value.Name;
            SearchText = string.Empty;
            SearchInputPlaceholder = $"mindestens {value.MinSearchLength} Zeichen";
        }

        /// <summary>
        /// Text shorter than the mode's minimum is ignored and the current list stays. Example: in
        /// Lieferant mode (minimum 2), 'a' changes nothing and 'ab' filters.
        /// </summary>
        partial void OnSearchTextChanged(string value)
        {
            if (!IsValidSearchText(value))
            {
                return;
            }

            SetFilteredRechnungsList();
        }

        #endregion

        /// <summary>
        /// Builds the lead selector from the current user's role. Geschäftsführung or admin see
        /// ALLE_PL plus every user with Projektleitung, Abteilungsleitung or Geschäftsführung;
        /// Abteilungsleitung sees ALLE_PL, itself and Projektleitung users sharing a department;
        /// Projektleitung sees only itself.
        /// </summary>
        private void GetUsers()
        {
            var users = new List<string>();
            User? user = _userService.CurrentUser;
            // Without a current user or roles, the previous list and selection are kept.
            if (user == null || user.UserRoles == null)
            {
                return;
            }

            if (user.UserRoles.Contains("Geschäftsführung") || user.IsAdmin)
            {
                // Users without a role list are left out.
                users = _userService.GetAllUser()
                .Where(u => u.UserRoles != null && (u.UserRoles.Contains("Projektleitung") || u.UserRoles.Contains("Abteilungsleitung") || u.UserRoles.Contains("Geschäftsführung")))
                .Select(u => u.Abbreviation)                                          // Nur den Benutzer-Entry holen und dann wiederum nur das Abk      
                .ToList();
                users.Insert(0, ALLE_PL);
            }
            else if (user.UserRoles.Contains("Abteilungsleitung"))
            {
                users = _userService.GetAllUser()
                .Where(u => u.UserRoles != null && u.UserRoles.Contains("Projektleitung") && user.Departments.Any(item => u.Departments.Contains(item)))
                .Select(u => u.Abbreviation)
                .ToList();
                // Two inserts at index 0 give ALLE_PL, then the own abbreviation, then the
                // department leads; for user AB with leads CD and EF that is Alle, AB, CD, EF.
                users.Insert(0, user.Abbreviation);
                users.Insert(0, ALLE_PL);
            }
            else if (user.UserRoles.Contains("Projektleitung"))
            {
                // Set before Projektleiter is assigned; its handler runs, but when called from
                // NavigatedTo the filter step returns because _init is set.
                SelectedProjektleiter = user.Abbreviation;
                users.Add(user.Abbreviation);
            }
            Projektleiter = users;

            // A saved lead is restored only if it is offered; otherwise the first entry is chosen,
            // which is ALLE_PL for the two higher roles.
            if(!string.IsNullOrEmpty(_savedSelectedProjektleiter) && users.Contains(_savedSelectedProjektleiter))
            {
                SelectedProjektleiter = _savedSelectedProjektleiter;
            }
            else
            {
                SelectedProjektleiter = Projektleiter[0];
            }
        }

        /// <summary>
        /// Derives RechnungList in fixed stages: intake filter, search, project lead, fachlich and
        /// sachlich status, GS filter, reference credit notes, sort, then restoring the selection.
        /// Later stages only narrow what earlier ones left, except the credit notes, which come
        /// from the full list.
        /// </summary>
        private void SetFilteredRechnungsList()
        {
            try
            {
                // Skipped while the constructor or NavigatedTo is still setting properties.
                if(_init)
                {
                    return;
                }

                // These guards also keep the later SelectedProjektleiter.Equals call off a null
                // value.
                if (string.IsNullOrEmpty(SelectedProjektleiter))
                {
                    Log.Error("Unerwarteter Fehler, kein Projektleiter ausgewählt!");
                    return;
                }

                if (Projektleiter == null || Projektleiter.Count <= 0)
                {
                    Log.Error("Unerwarteter Fehler, keine Projektleiterliste!");
                    return;
                }

                // The focused invoice is remembered by ID so it can be found again in the new
                // list.
                var lastSelectedRechnungId = Guid.Empty;
                if (SelectedRechnung != null)
                {
                    lastSelectedRechnungId = SelectedRechnung.ID;
                }

                // Cleared before filtering, so if a stage throws, the view is left with no list
                // and the catch only logs.
                RechnungList = null;

                // Starts as a reference to the full list; each stage below assigns a new list
                // instead of filtering in place.
                var filteredList = _fullRechnungsList;


                // NurZugeordneteAnzeigen applies only when the intake view is off.
                if (RechnungsEingangAktiv)
                {
                    filteredList = filteredList.Where(r => r.EingangStatus == 0 && r.KwpProjektValid && !string.IsNullOrEmpty(r.GetKwpSachbearb())).ToList();
                }
                else if (NurZugeordneteAnzeigen)
                {
                    filteredList = filteredList.Where(b => !string.IsNullOrEmpty(b.GetKwpSachbearb())).ToList();
                }

                var searchFilter = false;
                // Blank or too-short text means no search. A valid search also switches off the
                // status and GS filters below via searchFilter, so it finds invoices regardless of
                // review state, while the lead filter still applies.
                if (IsValidSearchText(SearchText) && !string.IsNullOrWhiteSpace(SearchText))
                {
                    searchFilter = true;
                    filteredList = SelectedSearch.Func(filteredList);
                }

                // Sachbearbeiter
                if (!SelectedProjektleiter.Equals(ALLE_PL))
                {
                    // A single lead keeps its own invoices and those without Sachbearbeiter, plus,
                    // with VertretungenAnzeigen, those of each substitute. Example: lead AB with
                    // substitute CD lists invoices of AB, of CD and unassigned ones.
                    var tempList = filteredList.Where(b => b.GetKwpSachbearb() == SelectedProjektleiter || string.IsNullOrEmpty(b.GetKwpSachbearb())).ToList();
                    if (VertretungenAnzeigen)
                    {
                        foreach (var vertretung in _vertretungen)
                        {
                            tempList.AddRange(filteredList.Where(b => b.GetKwpSachbearb() == vertretung).ToList());
                        }
                    }
                    filteredList = tempList;
                }
                else if (!_userService.CurrentUser.UserRoles.Contains("Geschäftsführung") &&
                    _userService.CurrentUser.UserRoles.Contains("Abteilungsleitung"))
                {
                    // ALLE_PL chosen by Abteilungsleitung without Geschäftsführung: own invoices
                    // first, then every invoice of the user's departments not yet listed, matched
                    // on BelegNummer plus supplier abbreviation. For Geschäftsführung, ALLE_PL
                    // applies no restriction.
                    var alList = filteredList.Where(b => b.GetKwpSachbearb() == _userService.CurrentUser.Abbreviation).ToList();
                    if (VertretungenAnzeigen)
                    {
                        foreach (var vertretung in _vertretungen)
                        {
                            alList.AddRange(filteredList.Where(b => b.GetKwpSachbearb() == vertretung).ToList());
                        }
                    }
                    var tempList = filteredList.Where(b => _userService.CurrentUser.Departments.Contains(b.KwpAbtNr) && !alList.Any(r => r.BelegNummer == b.BelegNummer && r.LieferantAdressKuerzel == b.LieferantAdressKuerzel)).ToList();

                    alList.AddRange(tempList);
                    filteredList = alList;
                }

                // The fachlich and sachlich filters apply one after the other, so both must match;
                // NurFreigegeben also keeps FreigegebenMitAnmerkung.
                if (SelectedStatusFilterFachlich.StatusFilterType != StatusFilterTypes.Alle && !searchFilter)
                {
                    switch (SelectedStatusFilterFachlich.StatusFilterType)
                    {
                        case StatusFilterTypes.NurUngeprueft:
                            {
                                filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft).ToList();
                                break;
                            }
                        case StatusFilterTypes.UngeprueftOderNichtFreigegeben:
                            {
                                filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft || b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtFreigegeben).ToList();
                                break;
                            }
                        case StatusFilterTypes.NichtFreigegeben:
                            {
                                filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtFreigegeben).ToList();
                                break;
                            }
                        case StatusFilterTypes.NurFreigegebenMitAnmerkung:
                            {
                                filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung).ToList();
                                break;
                            }
                        case StatusFilterTypes.NurFreigegeben:
                            {
                                filteredList = filteredList.Where(b => b.GetFachlichStatus(out _, out _) == PruefungStatus.Freigegeben || b.GetFachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung).ToList();
                                break;
                            }
                    }
                }

                // Same cases as above, tested on the sachlich status.
                if (SelectedStatusFilterSachlich.StatusFilterType != StatusFilterTypes.Alle && !searchFilter)
                {
                    switch (SelectedStatusFilterSachlich.StatusFilterType)
                    {
                        case StatusFilterTypes.NurUngeprueft:
                            {
                                filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft).ToList();
                                break;
                            }
                        case StatusFilterTypes.UngeprueftOderNichtFreigegeben:
                            {
                                filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft || b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtFreigegeben).ToList();
                                break;
                            }
                        case StatusFilterTypes.NichtFreigegeben:
                            {
                                filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtFreigegeben).ToList();
                                break;
                            }
                        case StatusFilterTypes.NurFreigegebenMitAnmerkung:
                            {
                                filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung).ToList();
                                break;
                            }
                        case StatusFilterTypes.NurFreigegeben:
                            {
                                filteredList = filteredList.Where(b => b.GetSachlichStatus(out _, out _) == PruefungStatus.Freigegeben || b.GetSachlichStatus(out _, out _) == PruefungStatus.FreigegebenMitAnmerkung).ToList();
                                break;
                            }
                    }
                }

                // Credit-note, export and KWP booking filters, likewise skipped during a search.
                if (SelectedGSFilter.GSFilterType != GSFilterTypes.Alle && !searchFilter)
                {
                    switch (SelectedGSFilter.GSFilterType)
                    {
                        case GSFilterTypes.NurGutschriften:
                            {
                                filteredList = filteredList.Where(b => b.IsGutschrift).ToList();
                                break;
                            }
                        case GSFilterTypes.RechnungGutschriftAnfordern:
                            {
                                filteredList = filteredList.Where(b => b.GetGutschriftStatus() == GutschriftStatus.GutschriftAnfordern).ToList();
                                break;
                            }
                        case GSFilterTypes.RechnungGutschriftErhalten:
                            {
                                filteredList = filteredList.Where(b => b.GetGutschriftStatus() == GutschriftStatus.GutschriftErhalten).ToList();
                                break;
                            }
                        case GSFilterTypes.Exportiert:
                            {
                                filteredList = filteredList.Where(b => b.GetExportFlag()).ToList();
                                break;
                            }
                        case GSFilterTypes.NichtExportiert:
                            {
                                filteredList = filteredList.Where(b => !b.GetExportFlag()).ToList();
                                break;
                            }
                        case GSFilterTypes.KWP_ER_ungebucht:
                            {
                                // Delegated to the KWP service; the time taken is logged at debug
                                // level.
                                var sw = new Stopwatch();
                                sw.Start();
                                filteredList = _kwpErService.GetFilteredListErUngebucht(filteredList);
                                sw.Stop();
                                Log.Debug($"KWP_ER_ungebucht Filterung dauerte {sw.ElapsedMilliseconds} ms");
                                break;
                            }
                    }
                }

                // When exactly one ordinary invoice remains, credit notes whose ReferenzBeleg
                // equals its number are appended from the unfiltered list, so they show regardless
                // of the filters above.
                if (filteredList.Count == 1 && filteredList[0].IsGutschrift == false)
                {
                    // Hole einmalig alle Rechnungen in der RechnungList für die referenzgutschriften
                    // Worstcase Szenario wäre eine Rechnung für einen anderen Lieferant aber mit gleicher Rechnungsnummer :-(
                    var rl = _fullRechnungsList.Where(b => b.ReferenzBeleg == filteredList[0].BelegNummer).ToList();
                    filteredList.AddRange(rl);
                }

                // Sortierung nach Lieferant wenn eingestellt
                // Default Sortierung ist nach dem Fälligkeitsdatum
                if (SortByLieferant)
                {
                    // OrderBy is stable, so entries with equal keys keep the order left by the
                    // earlier stages.
                    filteredList = filteredList.OrderBy(b => b.LieferantAdressKuerzel).ThenBy(b => b.FaelligkeitsDatum).ToList();
                }
                else
                {
                    filteredList = filteredList.OrderBy(b => b.FaelligkeitsDatum).ToList();
                }

                RechnungList = filteredList;

                // Assigning the entry with the remembered ID keeps the focus on the same invoice;
                // if it was filtered out, or nothing was selected, selection and detail panel are
                // cleared.
                if (lastSelectedRechnungId != Guid.Empty)
                {
                    var selectedRechnung = RechnungList.FirstOrDefault(r => r.ID.Equals(lastSelectedRechnungId));
                    if (selectedRechnung != null)
                    {
                        SelectedRechnung = selectedRechnung;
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

                // A single remaining invoice is focused automatically, except during NavigatedTo.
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
        /// SelectedRechnung raises NotifyCanExecuteChangedFor, so this is re-evaluated on every
        /// selection change.
        /// </summary>
        private bool CanSetStatus()
        {
            return SelectedRechnung != null;
        }

        #region Search

        /// <summary>
        /// Empty or whitespace text is valid and means no search; other text must reach the current
        /// mode's MinSearchLength. Example: Abteilungsnummer accepts '4', AuftragsText needs four
        /// characters.
        /// </summary>
        private bool IsValidSearchText(string value)
        {
            return string.IsNullOrWhiteSpace(value) || value.Length >= SelectedSearch.MinSearchLength;
        }

        /// <summary>
        /// Assigns the backing field, so no change is raised for SearchList; selecting the first
        /// mode does raise OnSelectedSearchChanged, which sets header, placeholder and SearchText.
        /// </summary>
        private void InitSearchList()
        {
            searchList = new List<RechnungSearchListItem>()
            {
                new RechnungSearchListItem(){ Name="Rechnungsnummer", Typ=RechnungSearchType.Rechnungsnummer, Func = SearchRechnungsNummer, MinSearchLength = 3},
                new RechnungSearchListItem(){ Name="Projektnummer", Typ=RechnungSearchType.Projektnummer, Func = SearchProjektNummer, MinSearchLength = 3 },
                new RechnungSearchListItem(){ Name="Bestellnummer", Typ=RechnungSearchType.Bestellnummer, Func = SearchBestellNummer, MinSearchLength = 3 },
                new RechnungSearchListItem(){ Name="Lieferant", Typ=RechnungSearchType.Lieferant, Func = SearchLieferant, MinSearchLength = 2 },
                new RechnungSearchListItem(){ Name="Abteilungsnummer", Typ=RechnungSearchType.Abteilungsnummer, Func = SearchAbteilungsnummer, MinSearchLength = 1 },
                new RechnungSearchListItem(){ Name="AuftragsText", Typ=RechnungSearchType.AuftragsText, Func = SearchAuftragsText, MinSearchLength = 4 },
                new RechnungSearchListItem(){ Name="Kostenträger2", Typ=RechnungSearchType.Kostentraeger2, Func = SearchKostentraeger2, MinSearchLength = 1 },
                new RechnungSearchListItem(){ Name="KWP ER-Nummer", Typ=RechnungSearchType.KwpErNummer, Func = SearchKwpErNummer, MinSearchLength = 3 },
                new RechnungSearchListItem(){ Name="Lieferscheinnummer", Typ=RechnungSearchType.Lieferscheinnummer, Func = SearchLieferscheinnummer, MinSearchLength = 3 },
            };
            SelectedSearch = SearchList.FirstOrDefault();
        }

        /// <summary>
        /// Case-insensitive substring match on the supplier abbreviation or the first name line;
        /// invoices with both empty never match. Example: 'abc' matches a name 'ABC Handel'.
        /// </summary>
        private List<BelegData> SearchLieferant(List<BelegData> belege)
        {
            return belege.Where(b => (!string.IsNullOrEmpty(b.LieferantAdressKuerzel) && b.LieferantAdressKuerzel.ToLower().Contains(SearchText.ToLower())) || (!string.IsNullOrEmpty(b.LieferantName1) && (b.LieferantName1.ToLower().Contains(SearchText.ToLower())))).ToList();

        }

        /// <summary>
        /// This mode searches VorgangsNummer.
        /// </summary>
        private List<BelegData> SearchLieferscheinnummer(List<BelegData> belege)
        {
            return belege.Where(b => !string.IsNullOrEmpty(b.VorgangsNummer) && b.VorgangsNummer.ToLower().Contains(SearchText.ToLower())).ToList();
        }

        private List<BelegData> SearchKwpErNummer(List<BelegData> belege)
        {
            return belege.Where(b => !string.IsNullOrEmpty(b.KwpErNr) && b.KwpErNr.ToLower().Contains(SearchText.ToLower())).ToList();
        }

        /// <summary>
        /// The field follows the KTR setting read in NavigatedTo, the same choice ShowBelegDetails
        /// makes for Kostentraeger2: Info for KTR_Option4, ExterneAuftragsNummer otherwise.
        /// </summary>
        private List<BelegData> SearchKostentraeger2(List<BelegData> belege)
        {
            if (_settingKtr == KwpKeys.KTR_Option4)
            {
                return belege.Where(b => !string.IsNullOrEmpty(b.Info) && b.Info.ToLower().Contains(SearchText.ToLower())).ToList();
            }
            else
            {
                return belege.Where(b => !string.IsNullOrEmpty(b.ExterneAuftragsNummer) && b.ExterneAuftragsNummer.ToLower().Contains(SearchText.ToLower())).ToList();
            }
        }

        private List<BelegData> SearchAuftragsText(List<BelegData> belege)
        {
            return belege.Where(b => !string.IsNullOrEmpty(b.KundenauftragsText) && b.KundenauftragsText.ToLower().Contains(SearchText.ToLower())).ToList();
        }

        /// <summary>
        /// A substring match, so '4' also finds department numbers that merely contain a 4.
        /// </summary>
        private List<BelegData> SearchAbteilungsnummer(List<BelegData> belege)
        {
            return belege.Where(b => !string.IsNullOrEmpty(b.KwpAbtNr) && b.KwpAbtNr.ToLower().Contains(SearchText.ToLower())).ToList();
        }

        private List<BelegData> SearchBestellNummer(List<BelegData> belege)
        {
            return belege.Where(b => !string.IsNullOrEmpty(b.BestellNummer) && b.BestellNummer.ToLower().Contains(SearchText.ToLower())).ToList();
        }

        private List<BelegData> SearchProjektNummer(List<BelegData> belege)
        {
            return belege.Where(b => !string.IsNullOrEmpty(b.ProjektNummer) && b.ProjektNummer.ToLower().Contains(SearchText.ToLower())).ToList();
        }

        private List<BelegData> SearchRechnungsNummer(List<BelegData> belege)
        {
            return belege.Where(b => !string.IsNullOrEmpty(b.BelegNummer) && b.BelegNummer.ToLower().Contains(SearchText.ToLower())).ToList();
        }

        #endregion

        /// <summary>
        /// Rebuilds _vertretungen for the selected lead: empty for none or ALLE_PL, otherwise the
        /// lead's Substitutes split at ';', trimmed, with empty parts dropped. Example: 'AB; CD;;'
        /// gives AB and CD.
        /// </summary>
        private void GetVertretungen()
        {
            _vertretungen = new List<string>();
            if (string.IsNullOrEmpty(SelectedProjektleiter) || SelectedProjektleiter == ALLE_PL)
            {
                return;
            }

            // Abbreviations compare case-insensitively; users without an abbreviation are dropped
            // before the comparison.
            var user = _userService.GetAllUser().Where(u => !string.IsNullOrEmpty(u.Abbreviation)).ToList().FirstOrDefault(u => u.Abbreviation.ToLower() == SelectedProjektleiter.ToLower());
            if (user == null || user.Substitutes == null)
            {
                return;
            }

            foreach (string substitute in user.Substitutes.Split(';'))
            {
                if (!string.IsNullOrEmpty(substitute.Trim()))
                {
                    _vertretungen.Add(substitute.Trim());
                }
            }
        }

        /// <summary>
        /// Loads invoices from StartDatum on, keeps those dated up to midnight of EndeDatum's day,
        /// and wraps each in a new BelegData. On failure _fullRechnungsList keeps its previous
        /// content.
        /// </summary>
        private void GetBelege()
        {
            try
            {
                var liste = _belegDbService.GetRechnungAbStartDatum(StartDatum.DateTime);
                liste = liste.Where(b => b.BelegDatum <= EndeDatum.Date).ToList();
                _fullRechnungsList = liste.Select(b => new BelegData(b)).ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Abrufen der Rechnungen.");
            }
        }

        /// <summary>
        /// Positions are loaded onto the given object through the database service.
        /// </summary>
        private void LoadBelegPositionen(Beleg? beleg)
        {
            if (beleg == null)
            {
                return;
            }

            _belegDbService.LoadPositionen(beleg);
        }

        /// <summary>
        /// Fills Kostentraeger2 and BelegInfos for the focused invoice; the order values are only
        /// present when an order is found.
        /// </summary>
        private void ShowBelegDetails(BelegData beleg)
        {
            if(_settingKtr == KwpKeys.KTR_Option4)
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
                {
                    return;
                }

                // Only invoices with an order number get order values; KwpBestellungHelper looks
                // up the order.
                if(!string.IsNullOrEmpty(beleg.BestellNummer))
                {
                    KwpBestellungHelper bhelper = new KwpBestellungHelper(_kwpDataService, _settingsService);
                    if(bhelper.GetBestellungForBeleg(beleg, out EinkaufsMonitorBL.Data.KWP.Types.Bestellung? bestellung))
                    {
                        var summeBestellwert = bestellung.SummeBestellWert;
                        var bestellFortschritt = bestellung.BestellFortschritt;

                        BelegInfos.SummeBestellWert = summeBestellwert.ToString();
                        if (bestellFortschritt != null)
                        {
                            // Codes 0 to 8 map to text; any other code raises KeyNotFoundException
                            // and is shown as its number. Example: 3 gives 'Teillieferung', 12
                            // gives '12'.
                            try
                            {
                                BelegInfos.BestellFortschritt = bestellFortschrittText[bestellFortschritt.Value];
                            }
                            catch (Exception)
                            {
                                BelegInfos.BestellFortschritt = bestellFortschritt.ToString();
                            }
                            
                        }
                    }                   
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler ShowBelegDetails");
            }

            // Raised explicitly because BelegInfos' members were filled after the new object was
            // assigned, which that assignment's own notification did not cover.
            OnPropertyChanged(nameof(BelegInfos));
        }

        /// <summary>
        /// Empties the order details and Kostenträger2 and notifies the view.
        /// </summary>
        private void ClearBelegDetails()
        {
            BelegInfos = new BelegInfos();
            Kostentraeger2 = string.Empty;
            OnPropertyChanged(nameof(BelegInfos));
        }

        /// <summary>
        /// Writes the invoice file into the temp PDF directory and points the web view at it;
        /// without an invoice the view shows about:blank.
        /// </summary>
        private void TryShowPdf(Beleg? beleg)
        {
            if (beleg == null)
            {
                PdfWebViewSource = new Uri("about:blank");
                return;
            }

            try
            {
                _belegDbService.LoadDatei(beleg);
                // Only files typed zugferd or with pdf in the type, ignoring case, are shown;
                // anything else, or no file, shows about:blank.
                if (beleg.Datei == null || beleg.Datei.DateiTyp == null || !(beleg.Datei.DateiTyp.ToLower() == "zugferd" || beleg.Datei.DateiTyp.ToLower().Contains("pdf")))
                {
                    PdfWebViewSource = new Uri("about:blank");
                    Log.Information("Keine PDF Daten zur Anzeige vorhanden!");
                    return;
                }
                
                var data = beleg.Datei.DateiDaten;
                using (SHA256 sha256 = SHA256.Create())
                {
                    // The name is the SHA-256 of the content as lowercase hex, cut to 12
                    // characters, which covers the first 6 of its 32 bytes. Identical content maps
                    // to the same name, so an existing file is reused instead of written again.
                    var hashPath = BitConverter.ToString(sha256.ComputeHash(data)).Replace("-", "").ToLower().Substring(0, 12) + ".pdf";

                    var dir = GetTempPdfDir();
                    if (!Directory.Exists(dir))
                    {
                        FileEx.EnsureDirectoryExists(dir);
                    }

                    string filePad = Path.Combine(dir, hashPath);
                    if (!File.Exists(filePad))
                    {
                        File.WriteAllBytes(filePad, data);
                    }
                    // An absolute local path given to Uri yields a file URI.
                    PdfWebViewSource = new Uri(filePad);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Anzeigen der PDF-Datei für Rechnung " + beleg.BelegNummer);
                PdfWebViewSource = new Uri("about:blank");
            }
        }

        /// <summary>
        /// Static so the constructor can clear the same directory that TryShowPdf fills; it lies
        /// under the user's temp path.
        /// </summary>
        private static string GetTempPdfDir()
        {
            return Path.Combine(Path.GetTempPath(), "SolmeRo", "Einkausfsmonitor", "TempPDFViewRP");
        }

        /// <summary>
        /// Shows the review history of the focused invoice: a Sachlich block, a blank line, then a
        /// Fachlich block, each headed by its name and left out when empty; with no history the
        /// dialog text is empty.
        /// </summary>
        public async Task ShowHistorie()
        {
            var historieString = new List<string>();

            var sachlichHistorie = SelectedRechnung.GetPruefungsStatusHistory("Sachlich");
            if(sachlichHistorie.Count > 0)
            {
                historieString.Add("Sachlich");
                historieString.AddRange(sachlichHistorie);
            }

            var fachlichHistorie = SelectedRechnung.GetPruefungsStatusHistory("Fachlich");
            if (fachlichHistorie.Count > 0)
            {
                if (historieString.Count > 0)
                {
                    historieString.Add("");
                }
                historieString.Add("Fachlich");
                historieString.AddRange(fachlichHistorie);
            }

            var message = string.Join(Environment.NewLine, historieString);
            await ModalView.MessageScrollDialogAsync(AppCommon.MainRoot, "Prüfungs-Historie", message, "Schließen");
        }
    }
}
