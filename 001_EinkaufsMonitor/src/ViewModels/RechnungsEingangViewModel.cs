/*
 * Drives the incoming-invoice screen. It loads the invoices of a date range into a full list and
 * derives the displayed RechnungList from it through a text search, a project-leader filter that
 * can include substitutes, a status filter and a sort. Users can assign project, order, supplier,
 * clerk or order text, edit or delete invoices, and move them between the statuses 1 (Eingang), 0
 * (Zur Prüfung) and 10 (formal fehlerhaft). On its normal path each action saves through the
 * database service, calls the KWP ER service where KWP is involved, and finishes with GetBelege
 * and SetFilteredRechnungsList. The generated property-changed handlers drive refiltering,
 * local-setting persistence and the detail and PDF panes. The _init flag holds back filtering
 * while the constructor and NavigatedTo run those handlers in cascade.
 */
using CommunityToolkit.Mvvm.Input;

using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.PDF;
using EinkaufsMonitorBL.ZugFerd;
using EinkaufsMonitor.Views.Dialog;

using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Helper;
using SolmeRo.Common.Views;

using Serilog;

using System.Security.Cryptography;
using System.Text.RegularExpressions;

using static SolmeRo.Common.AppCommon;

namespace EinkaufsMonitor.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;



using SolmeRo.Common.ViewModels;

[ObservableObject]
public partial class RechnungsEingangViewModel : ViewModelBase
{
    /// <summary>
    /// The database and KWP ER services carry every persistence and KWP step of the actions below;
    /// the others supply users, settings and KWP order data.
    /// </summary>
    private readonly IBelegDbService _belegDbService;
    private readonly IUserService     _userService;
    private readonly ISettingsService _settingsService;
    private readonly ILocalSettingsService _localSettingsService;
    private readonly IKwpDataService _kwpDataService;
    private readonly IKwpErService  _kwpErService;

    /// <summary>
    /// The four number filter properties only cause SetFilteredRechnungsList to run again through
    /// their change handlers; the filtering itself reads the search text, project leader and status
    /// filter.
    /// </summary>
    [ObservableProperty]
    private string projektNrFilter;
    [ObservableProperty]
    private string bestellNrFilter;
    [ObservableProperty]
    private string rechnungsNrFilter;
    [ObservableProperty]
    private string abteilungsNrFilter;
    /// <summary>
    /// RechnungList is the displayed, filtered and sorted view of _fullRechnungsList and is
    /// replaced as a whole on every refilter.
    /// </summary>
    [ObservableProperty]
    private List<BelegData> rechnungList = new();
    [ObservableProperty]
    private BelegData selectedRechnung;
    /// <summary>
    /// SelectedRechnungen is the multi-selection that the bulk actions iterate, while
    /// SelectedRechnung is the single invoice whose details and PDF are shown;
    /// SetFilteredRechnungsList resets the multi-selection to an empty list on every run.
    /// </summary>
    [ObservableProperty]
    private List<BelegData> selectedRechnungen = new();
    [ObservableProperty]
    private Uri pdfWebViewSource;
    /// <summary>
    /// GetLocalSettings finds the saved entry by the integer value of EingangFilterType, so
    /// reordering this list does not break stored settings.
    /// </summary>
    [ObservableProperty]
    private List<EingangsFilter> eingangFilterList = new()
    {
        new EingangsFilter { EingangFilterType = EingangFilterTypes.Alle, Text = "Alle" },
        new EingangsFilter { EingangFilterType = EingangFilterTypes.Eingang, Text = "Nur Eingang" },
        new EingangsFilter { EingangFilterType = EingangFilterTypes.ZurPruefung, Text = "Nur zur Prüfung" },
        new EingangsFilter { EingangFilterType = EingangFilterTypes.FormalFehlerhaft, Text = "Nur formal fehlerhaft" },
    };
    [ObservableProperty]
    private EingangsFilter selectedEingangFilter;
    /// <summary>
    /// StartDatum starts at its default, which equals DateTimeOffset.MinValue, and NavigatedTo uses
    /// that to detect the first visit. Changing StartDatum reloads invoices through its handler,
    /// but EndeDatum has no handler and takes effect only on the next GetBelege.
    /// </summary>
    [ObservableProperty]
    private DateTimeOffset startDatum;
    [ObservableProperty]
    private DateTimeOffset endeDatum;
    [ObservableProperty]
    private BelegInfos belegInfos;
    [ObservableProperty]
    private bool sortByLieferant;
    [ObservableProperty]
    private List<string> projektleiter;
    [ObservableProperty]
    private string selectedProjektleiter;
    /// <summary>
    /// These three flags enable the status buttons and are recomputed from SelectedRechnungen in
    /// OnSelectedRechnungenChanged.
    /// </summary>
    [ObservableProperty]
    private bool setStatusZurPrüfungAktiv;
    [ObservableProperty]
    private bool setStatusZuEingangAktiv;
    [ObservableProperty]
    private bool setStatusFormalFehlerhaftAktiv;
    /// <summary>
    /// Holds either the invoice Info or its ExterneAuftragsNummer, chosen by the KTR setting in
    /// ShowBelegDetails.
    /// </summary>
    [ObservableProperty]
    private string kostentraeger2;
    /// <summary>
    /// GetLocalSettings overwrites this default with the stored value during construction.
    /// </summary>
    [ObservableProperty]
    private bool vertretungenAnzeigen = true;
    /// <summary>
    /// Each search entry pairs a label and a minimum text length with the filter delegate that
    /// SetFilteredRechnungsList calls.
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
    /// While _init is true, SetFilteredRechnungsList returns at once, so the handlers fired while
    /// settings, users and dates are being loaded do not filter a half-initialised state.
    /// </summary>
    private bool _init;
    private string _settingKtr;
    /// <summary>
    /// Set only during NavigatedTo, to stop a single remaining invoice from being selected
    /// automatically on arrival.
    /// </summary>
    private bool _navigatingTo = false;
    /// <summary>
    /// All invoices of the current date range as rebuilt by GetBelege; every filter run starts from
    /// this list.
    /// </summary>
    private List<BelegData> _fullRechnungsList = new();
    /// <summary>
    /// Abbreviations of the selected leader's substitutes, filled by GetVertretungen and added by
    /// the leader filter when VertretungenAnzeigen is true.
    /// </summary>
    private List<string> _vertretungen = new();
    /// <summary>
    /// Sentinel entry at index 0 of Projektleiter that means no leader filter; GetVertretungen and
    /// SetFilteredRechnungsList compare against it.
    /// </summary>
    private const string ALLE_PL = "Alle";
    private const string eingangsFilterSettingKey = "RechnungsEingangViewModel_EingangsFilterSetting";
    private const string vertretungenAnzeigenSettingKey = "RechnungsEingangViewModel_VertretungenAnzeigen";
    private const string selectedProjektleiterSettingKey = "RechnungsEingangViewModel_SelectedProjektleiter";
    /// <summary>
    /// The leader read from local settings is held here because the Projektleiter list does not
    /// exist yet at that point; GetUsers applies it once the list is built.
    /// </summary>
    private string _savedSelectedProjektleiter;

    /// <summary>
    /// Maps the numeric progress of a KWP order to display text; ShowBelegDetails falls back to the
    /// raw number for keys outside 0 to 8.
    /// </summary>
    private readonly Dictionary<int, string> bestellFortschrittText = new()
    {
        { 0, "Bestellung angelegt" },
        { 1, "Bestellung erfasst" },
        { 2, "Bestellung gedruckt" },
        { 3, "Teillieferung" },
        { 4, "Lieferung erfolgt" },
        { 5, "zuviel geliefert" },
        { 6, "Rech.teilgeprüft" },
        { 7, "Bestellung abgeschlossen" },
        { 8, "unbek Status" }
    };
    /// <summary>
    /// _init is raised first so that the handlers triggered by InitSearchList and GetLocalSettings
    /// return before filtering. InitSearchList can run before the services are assigned, because it
    /// only sets the search labels and a refilter that _init holds back.
    /// </summary>
    public RechnungsEingangViewModel(
        IBelegDbService belegDbService,
        IUserService userService,
        ISettingsService settingsService,
        ILocalSettingsService localSettingsService,
        IKwpDataService kwpDataService,
        IKwpErService kwpErService) : base()
    {
        _init = true;
        InitSearchList();


        _belegDbService = belegDbService;
        _userService = userService;
        _settingsService = settingsService;
        _localSettingsService = localSettingsService;
        _kwpDataService = kwpDataService;
        _kwpErService = kwpErService;
        // Starts with a blank page so the PDF view has a valid source before any invoice is
        // selected.
        PdfWebViewSource = new Uri("about:blank");
        GetLocalSettings();
        // Removes temp PDFs written by earlier sessions, and TryShowPdf recreates the folder when
        // needed. Failures, such as a file still held open, are swallowed so that construction
        // continues.
        try
        {
            var tempDir = GetTempPdfDir();
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }
        }
        catch (Exception)
        {
        }
        _init = false;
    }

    /// <summary>
    /// Asks for a new order text prefilled with the current one; an empty or cancelled input leaves
    /// the invoice as it was. It works on SelectedRechnung alone and applies in any status.
    /// </summary>
    public async Task AssignAuftragstext()
    {
        if (SelectedRechnung == null) { return; }
        string text = await ModalView.InputStringDialogAsync(MainRoot, "Bitte Auftragstext eingeben", SelectedRechnung.KundenauftragsText);

        if(String.IsNullOrEmpty(text)) { return; }
        SelectedRechnung.KundenauftragsText = text;
        _belegDbService.SaveBelegToDB(SelectedRechnung);
        // After the reload, SetFilteredRechnungsList selects the edited invoice again by its ID,
        // so the detail pane stays on it.
        GetBelege();
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// The dialog leaves its result in SelectBestellNummer.BestellNummer and ProjektNummer, which
    /// are read below for each invoice. Invoices not in status Eingang are skipped with a message,
    /// and those already holding the chosen order number are left alone.
    /// </summary>
    public async Task AssignBestellNummerAsync()
    {
        try
        {
            if (!await SelectBestellNummer.SelectBestellNummerDialogAsync(MainRoot)) { return; }
            foreach (var rechnung in SelectedRechnungen)
            {
                if (await IsModifyAllowed(rechnung))
                {
                    var bestellNummer = SelectBestellNummer.BestellNummer;
                    if (rechnung.BestellNummer == bestellNummer) continue;
                    // On success the invoice carries the new order and project numbers, its
                    // XRechnung PDF is rebuilt to show them, and it is saved; on failure
                    // CheckAndSetBestellNr has already restored the old values.
                    if (await CheckAndSetBestellNr(rechnung, bestellNummer, SelectBestellNummer.ProjektNummer))
                    {
                        RecreateXRechnungPdf(rechnung);
                        _belegDbService.SaveBelegToDB(rechnung);
                        Log.Information($"Rechnung {rechnung.BelegNummer} zur Bestellung {rechnung.BestellNummer} / Projekt {rechnung.ProjektNummer} zugeordnet.");
                    }
                }
            }
            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "AssignBestellNummerAsync");
        }
    }

    /// <summary>
    /// Copies the chosen supplier's abbreviation, catalog name, VAT id, name and creditor number
    /// onto each selected invoice that may be modified. An empty selection returns before the
    /// dialog opens, and a cancelled dialog returns null and changes nothing.
    /// </summary>
    public async Task AssignLieferant()
    {
        try
        {
            if (SelectedRechnungen is null || SelectedRechnungen.Count == 0) return;

            LieferantInfos lieferant = await SelectLieferanten.SelectLieferantDialogAsync(MainRoot);
            if (lieferant is null) return;
            // gh is used only for the log text.
            Grosshaendler gh = LieferantInfos.GetGhFromLieferantenInfo(lieferant);
            foreach (var rechnung in SelectedRechnungen)
            {
                if (await IsModifyAllowed(rechnung))
                {
                    rechnung.LieferantAdressKuerzel = lieferant.AdrKuerzel;
                    rechnung.LieferantKatalogName = lieferant.KatalogName;
                    rechnung.LieferantUsStId = lieferant.UsStId;
                    rechnung.LieferantName1 = lieferant.Name;
                    rechnung.LieferantenNummer = lieferant.KreditorenNummer;
                    _belegDbService.SaveBelegToDB(rechnung);
                    Log.Information($"Rechnung '{rechnung.BelegNummer}' ist dem Lieferant '{gh.AdrKuerzel}' zugewiesen.");
                }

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
    /// A cancelled or empty project choice returns before any invoice is touched; invoices not in
    /// Eingang or already on that project are skipped.
    /// </summary>
    public async Task AssignProjektNummerAsync()
    {
        try
        {
            string projektNummer = await SelectProjekt.SelectProjektDialogAsync(MainRoot);
            if (string.IsNullOrEmpty(projektNummer))
            {
                return;
            }
            foreach (var rechnung in SelectedRechnungen)
            {
                if (!await IsModifyAllowed(rechnung)) continue;

                if (rechnung.ProjektNummer == projektNummer) continue;

                // BestellNummer is cleared in memory before the check. If the check fails, only
                // ProjektNummer is restored and nothing is saved, so GetBelege afterwards rebuilds
                // the list with the invoice as stored.
                rechnung.BestellNummer = string.Empty;
                if (await CheckAndSetProjektNr(rechnung, projektNummer))
                {
                    RecreateXRechnungPdf(rechnung);
                    _belegDbService.SaveBelegToDB(rechnung);
                    Log.Information($"Rechnung {rechnung.BelegNummer} zum Projekt {projektNummer} zugeordnet.");
                }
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
    /// Sets the KWP clerk abbreviation on every selected invoice that may be modified; a cancelled
    /// dialog returns null and nothing changes.
    /// </summary>
    public async Task AssignSachbearbAsync()
    {
        User newPlUser = await SelectProjektleitung.SelectProjektleitungDialogAsync(MainRoot);
        if (newPlUser is null) return;

        foreach (BelegData rechnung in SelectedRechnungen)
        {
            if (await IsModifyAllowed(rechnung))
            {
                rechnung.SetKwpSachbearb(newPlUser.Abbreviation);
                _belegDbService.SaveBelegToDB(rechnung);
            }
        }
        GetBelege();
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// Only three cases are allowed: role Geschäftsführung; Abteilungsleitung when the user's
    /// departments contain the invoice's KWP department; or Projektleitung when the invoice's clerk
    /// equals the user's abbreviation. Example: a Projektleitung user AB may act on an invoice with
    /// clerk AB but not on one with clerk CD. With no SelectedRechnung, the catch block logs the
    /// error and shows the error dialog.
    /// </summary>
    public async Task CreateKwpEr()
    {
        try
        {
            var user = _userService.CurrentUser;
            var userAbts = user.Departments;
            var rechAbt = SelectedRechnung.GetKwpAbtNr();
            var rechSb = SelectedRechnung.GetKwpSachbearb();
            if (!(
                    user.UserRoles.Contains("Geschäftsführung")
                    | (user.UserRoles.Contains("Abteilungsleitung") && userAbts.Contains(rechAbt))
                    | (user.UserRoles.Contains("Projektleitung") && rechSb == user.Abbreviation)
                    ))
            {
                await ModalView.MessageDialogAsync(MainRoot, "Fehler", "Keine Berechtigung zum Ausführen dieser Funktion.");
                return;
            }
            // Any result other than true, including null, aborts.
            bool? done = await ModalView.ConfirmationDialogAsync(MainRoot, "KWP Eingangsrechnung erzeugen?", "Soll für die Rechnung " + SelectedRechnung.BelegNummer + " ein Eintrag im KWP Eingangsrechnungsbuch erzeugt werden?", "Ja", "", "Abbrechen");
            if (done != true) return;
            // The control flag is cleared and persisted first, and HandleBeleg then receives the
            // updated invoice.
            SelectedRechnung.SetKwpErechnungskontrolleFlag(false);
            _belegDbService.SaveBelegToDB(SelectedRechnung);
            _kwpErService.HandleBeleg(SelectedRechnung);
            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Erzeugen der KWP ER");
            await ModalView.MessageDialogAsync(MainRoot, "Fehler", "Beim Erzeugen der KWP Eingangsrechnung ist ein Fehler aufgetreten");
        }
    }

    /// <summary>
    /// CanExecute disables the command when nothing is selected or the user is not an admin. The
    /// check is repeated so that a direct call is covered too, and a null confirmation result
    /// counts as no.
    /// </summary>
    [RelayCommand(CanExecute = (nameof(CanDeleteRechnung)))]
    public async Task DeleteRechnung()
    {
        try
        {
            if (!CanDeleteRechnung())
            {
                await ModalView.MessageDialogAsync(MainRoot, "Rechnung löschen", "Sie haben nicht die Berechtigung um die Rechnung zu löschen!");
                return;
            }

            string question = SelectedRechnungen.Count == 1 ? "Die Rechnung wird gelöscht! Sind Sie sicher?" : "Die Rechnungen werden gelöscht! Sind Sie sicher?";
            if (!(await ModalView.ConfirmationDialogAsync(MainRoot, "Rechnung löschen", question, "Ja", "", "Abbrechen")).GetValueOrDefault()) return;

            // Each invoice is removed from the database first and then marked as deleted in the
            // KWP ER book.
            foreach (var rechnung in SelectedRechnungen)
            {
                _belegDbService.DeleteBeleg(rechnung);

                _kwpErService.SetErRechnungDeleted(rechnung);
            }
            // Clearing the selection leaves SetFilteredRechnungsList no ID to restore, so it does
            // not look for a deleted invoice.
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
    /// Only status 1 (Eingang) can be edited. The list is reloaded even when the dialog is
    /// cancelled, which replaces the in-memory invoice with a fresh one from the database.
    /// </summary>
    [RelayCommand(CanExecute = (nameof(CanEditRechnung)))]
    public async Task EditRechnung()
    {
        try
        {
            var beleg = SelectedRechnung;
            if (beleg.EingangStatus != 1)
            {
                await ModalView.MessageDialogAsync(MainRoot, "Rechnung bearbeiten", "Die Rechnung kann nur im Status 'Eingang' bearbeitet werden!");
                return;
            }
            if (await Views.Dialog.EditRechnung.EditRechnungDialogAsync(MainRoot, beleg))
            {
                // Saving comes before RecreateXRechnungPdf, which saves again with the replaced
                // file if it rebuilds the PDF.
                _belegDbService.SaveBelegToDB(beleg);
                // änderungen am Beleg sind nur im Status Eingang möglich. Prüfen ob die Visualisierung neu erzeugt werden muss.
                RecreateXRechnungPdf(beleg);
            }
            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Bearbeiten der Rechnung");
        }
    }

    /// <summary>
    /// The handlers fired here for StartDatum and SelectedProjektleiter would each filter the list;
    /// _init holds them back, and the finally block filters once after users, dates and invoices
    /// are in place, even when loading failed.
    /// </summary>
    public override void NavigatedTo()
    {
        _init = true;
        _navigatingTo = true;
        try
        {
            GetUsers();
            // A StartDatum still at its default equals MinValue, so the range is set on the first
            // visit only and kept on later ones. Example: on any day in month M, the start becomes
            // the first of month M twelve months earlier at offset zero, and the end becomes two
            // months from now.
            if (StartDatum <= DateTimeOffset.MinValue)
            {
                var anzeigeAb = DateTime.Now.AddMonths(-12);
                StartDatum = new DateTimeOffset(anzeigeAb.Year, anzeigeAb.Month, 1, 0, 0, 0, TimeSpan.Zero);
                EndeDatum = DateTime.Now.AddMonths(2);
            }

            // Setting StartDatum has already run GetBelege, but EndeDatum was still MinValue then
            // and every invoice was dropped; this call loads again with both bounds set.
            GetBelege();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Navigieren zu RechnungsEingangViewModel");
        }
        finally
        {
            // The KTR setting is read before filtering because SearchKostentraeger2 and
            // ShowBelegDetails branch on it.
            _settingKtr = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungKTR);
            _init = false;
            SetFilteredRechnungsList();
            _navigatingTo = false;
        }
    }

    /// <summary>
    /// Shows a blank page in the PDF view without changing the selection.
    /// </summary>
    public void ResetPDF()
    {
        PdfWebViewSource = new Uri("about:blank");
    }

    /// <summary>
    /// Invoices already in status 1 are skipped. For the rest, KWP booking and approval state
    /// decide whether they can return to Eingang.
    /// </summary>
    public async Task SetStatusEingang()
    {
        try
        {
            if (!((await ModalView.ConfirmationDialogAsync(MainRoot, "Rechnungstatus Eingang setzen", "Sollen die ausgewählten Rechnungen auf den Status Eingang gesetzt werden?\r\nDabei werden die Freigabe-Status zurückgesetzt!", "Ja", "", "Abbrechen")) ?? false)) return;
            foreach (var rechnung in SelectedRechnungen)
            {
                if (rechnung.EingangStatus != 1)
                {
                    // An invoice with a KWP ER number may only go back while KWP reports booking
                    // status 0; otherwise it gets a message and stays unchanged.
                    if (!string.IsNullOrEmpty(rechnung.KwpErNr))
                    {
                        // nur wenn noch nicht gebucht
                        if (_kwpErService.GetERBBuchungsStatus(rechnung) != 0)
                        {
                            await ModalView.MessageDialogAsync(MainRoot, "Fehler", "Die Rechnung " + rechnung.BelegNummer + " kann nicht auf Status 'Eingang' gesetzt werden, da sie bereits in KWP gebucht ist.");
                            continue;
                        }
                    }
                    else if (!rechnung.GetKwpErechnungskontrolleFlag())
                    {
                        // noch nicht in KWP importiert => freischalten
                        rechnung.SetKwpErTransfered(false);
                        // This save happens before the approval check below, so the reset transfer
                        // flag stays stored even when that check then refuses the status change.
                        _belegDbService.SaveBelegToDB(rechnung);
                    }

                    // The change is refused only when both checks are approved, with or without a
                    // remark. Example: Sachlich FreigegebenMitAnmerkung and Fachlich NichtGeprueft
                    // is allowed, and because Sachlich was not NichtGeprueft, both are then reset.
                    bool shLi = rechnung.StatusSachlich.Item1 == PruefungStatus.Freigegeben || rechnung.StatusSachlich.Item1 == PruefungStatus.FreigegebenMitAnmerkung;
                    bool shFa = rechnung.StatusFachlich.Item1 == PruefungStatus.Freigegeben || rechnung.StatusFachlich.Item1 == PruefungStatus.FreigegebenMitAnmerkung;
                    if (shLi && shFa)
                    {
                        await ModalView.MessageDialogAsync(MainRoot, "Fehler", "Die Rechnung " + rechnung.BelegNummer + " kann nicht auf Status 'Eingang' gesetzt werden, da sie bereits freigegeben ist.");
                    }
                    else
                    {
                        rechnung.EingangStatus = 1;
                        if (rechnung.StatusSachlich.Item1 != PruefungStatus.NichtGeprueft || rechnung.StatusFachlich.Item1 != PruefungStatus.NichtGeprueft)
                        {
                            // Schon geprüft => Status auf NichtGeprüft zurücksetzen + kommentar ergänzen
                            rechnung.SetSachlichStatus(PruefungStatus.NichtGeprueft, "Rechnungstatus auf Eingang zurück gesetzt!", _userService.CurrentUser.Abbreviation);
                            // Both checks are reset even if only one was done, and KWP is updated
                            // only in this branch; an invoice whose checks were both NichtGeprueft
                            // is just saved with status 1.
                            rechnung.SetFachlichStatus(PruefungStatus.NichtGeprueft, "Rechnungstatus auf Eingang zurück gesetzt!", _userService.CurrentUser.Abbreviation);

                            // KWP Status aktualisieren
                            _kwpErService.SetErRechnungStatus(rechnung);
                        }
                        _belegDbService.SaveBelegToDB(rechnung);
                    }
                }
            }
            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler SetStatusEingang");
        }
    }

    /// <summary>
    /// Sets status 10 on every selected invoice, whatever its current status or KWP state. The
    /// method contains no await, so it runs synchronously.
    /// </summary>
    public async Task SetStatusFehlerhaft()
    {
        try
        {
            foreach(var rechnung in SelectedRechnungen)
            {
                rechnung.EingangStatus = 10;
                _belegDbService.SaveBelegToDB(rechnung);
            }
            GetBelege();
            SetFilteredRechnungsList();
        }
        catch(Exception ex)
        {
            Log.Error(ex, "Fehler SetStatusFehlerhaft");
        }
    }

    /// <summary>
    /// Four checks must pass for each invoice: a valid KWP project, a clerk, a supplier
    /// abbreviation and a due date not before the fixed cutoff. An invoice that fails gets a
    /// message and is skipped, while the others go on.
    /// </summary>
    public async Task SetStatusZurPruefung()
    {
        try
        {
            foreach (var rechnung in SelectedRechnungen)
            {
                if (rechnung.KwpProjektValid == false)
                {
                    await ModalView.MessageDialogAsync(MainRoot, "Projekt ungültig", $"Der Rechnung {rechnung.BelegNummer} von {rechnung.LieferantAdressKuerzel} ist noch kein gültiges Projekt zugeordnet.\r\nStatus setzen nicht möglich. ");
                    continue;
                }
                if (string.IsNullOrEmpty(rechnung.GetKwpSachbearb()))
                {
                    await ModalView.MessageDialogAsync(MainRoot, "PL ungültig", $"Der Rechnung {rechnung.BelegNummer} von {rechnung.LieferantAdressKuerzel} ist noch kein Projektleiter zugeordnet.\r\nStatus setzen nicht möglich. ");
                    continue;
                }
                if (string.IsNullOrEmpty(rechnung.LieferantAdressKuerzel))
                {
                    await ModalView.MessageDialogAsync(MainRoot, "Lieferant ungültig", "Der Rechnung " + rechnung.BelegNummer + " ist noch kein Lieferant zugeordnet.\r\nStatus setzen nicht möglich. ");
                    continue;
                }
                if(!rechnung.FaelligkeitsDatum.HasValue || rechnung.FaelligkeitsDatum.Value < new DateTime(2020,1,1))
                {
                    await ModalView.MessageDialogAsync(MainRoot, "Netto-Datum ungültig", "Der Rechnung " + rechnung.BelegNummer + " ist kein gültiges Netto-Datum zugeordnet.\r\nStatus setzen nicht möglich. ");
                    continue;
                }

                // Status 0 is saved before the KWP handoff. If HandleBeleg throws, the catch ends
                // the whole loop, but invoices already handled keep their saved status.
                rechnung.EingangStatus = 0;
                _belegDbService.SaveBelegToDB(rechnung);
                Log.Information("Rechnung " + rechnung.BelegNummer + " auf 'Zur Prüfung' gesetzt.");

                // Zusatzinfos für KWP ER laden
                _belegDbService.LoadDatei(rechnung);
                // HandleBeleg receives the file, the positions and the supplier record matched by
                // abbreviation from SelectLieferanten; a supplier not found there is passed as
                // null.
                _belegDbService.LoadPositionen(rechnung);
                Grosshaendler lieferant = null;
                if (!String.IsNullOrEmpty(rechnung.LieferantAdressKuerzel))
                {
                    var lief = SelectLieferanten.GetLieferantenInfos().FirstOrDefault(l => l.AdrKuerzel == rechnung.LieferantAdressKuerzel);
                    if (lief != null)
                    {
                        lieferant = LieferantInfos.GetGhFromLieferantenInfo(lief);
                    }
                }
                _kwpErService.HandleBeleg(rechnung, lieferant);
            }
            GetBelege();
            SetFilteredRechnungsList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler SetStatusZurPrüfung");
        }
    }

    /// <summary>
    /// Builds one text from both check histories. Example: two Sachlich entries and one Fachlich
    /// entry give the lines Sachlich, s1, s2, an empty line, Fachlich, f1. The empty separator
    /// appears only when both parts exist, and with no history the dialog shows an empty text.
    /// </summary>
    public async Task ShowHistorie()
    {
        var histSachlich = new List<string>();
        var histSachlichStatus = SelectedRechnung.GetPruefungsStatusHistory("Sachlich");
        if (histSachlichStatus.Count > 0)
        {
            histSachlich.Add("Sachlich");
            histSachlich.AddRange(histSachlichStatus);
        }

        var histFachlichStatus = SelectedRechnung.GetPruefungsStatusHistory("Fachlich");
        if (histFachlichStatus.Count > 0)
        {
            if (histSachlich.Count > 0)
            {
                histSachlich.Add(string.Empty);
            }

            histSachlich.Add("Fachlich");
            histSachlich.AddRange(histFachlichStatus);
        }

        var hist = string.Join(Environment.NewLine, histSachlich);
        await ModalView.MessageScrollDialogAsync(MainRoot, "Prüfungs-Historie", hist, "Schließen");
    }

    /// <summary>
    /// Wenn änderung an einer XRechnung daten Vorgenommen wurden,m some die datenstruktur änderungen in der daraus erzeugten PDF enthalten sein.
    /// </summary>
    /// <param name="beleg"></param>
    private void RecreateXRechnungPdf(BelegData beleg)
    {
        // Rebuilds only files whose type is exactly XRechnung_PDF. The embedded XML is taken from
        // the stored PDF, a new PDF is built from the invoice data with that XML attached as
        // xrechnung.xml, and the old file record is replaced. Other types, empty file data or an
        // empty result leave the stored file as it is, and errors are only logged.
        try
        {
            // The file is loaded only when it is absent, so a Datei already in memory is reused.
            if (beleg.Datei == null)
            {
                _belegDbService.LoadDatei(beleg);
            }

            if (beleg.Datei?.DateiTyp == "XRechnung_PDF") //Eine XRechnung liegt vor bzw. eine PDF welche eine XRechnung enthält
            {
                var dateiDaten = beleg.Datei.DateiDaten;
                if (dateiDaten is { Length: > 0 })
                {
                    Stream XMLStream = PDFtoXML.GetXmlStreamFromByteArray(beleg.Datei.DateiDaten);
                    Stream resultStream = PdfFromBeleg.CreatePdfFromBeleg(beleg, XMLStream, "xrechnung.xml");
                    if (resultStream.Length > 0)
                    {
                        // Daten aus Stream extrahieren und in der DB speichern
                        using var memoryStream = new MemoryStream();
                        // The result is copied into a byte array before the old file record is
                        // removed, so SetDatei receives the complete data.
                        resultStream.CopyTo(memoryStream);
                        // Replace data in db
                        _belegDbService.RemoveDatei(beleg);
                        beleg.SetDatei(memoryStream.ToArray(), "XRechnung_PDF", beleg.DateiNameOriginal + ".pdf", beleg.DateiNameNeu + ".pdf", true);
                        _belegDbService.SaveBelegToDB(beleg, true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Erzeugen der Belegdatenvisualisierung (PDF) für XRechnung");
        }
    }

    /// <summary>
    /// ProjektNummer is written before the check because CheckProjektBestellNr takes the invoice
    /// itself. On failure the old value is restored and the user is told, and an empty project
    /// number fails without calling the service.
    /// </summary>
    private async Task<bool> CheckAndSetProjektNr(BelegData rechnung, string projektNummer)
    {
        bool valid = !string.IsNullOrEmpty(projektNummer);
        string oldProjektNr = rechnung.ProjektNummer;
        if (valid)
        {
            rechnung.ProjektNummer = projektNummer;
            valid = _kwpErService.CheckProjektBestellNr(rechnung);
        }

        if (!valid)
        {
            rechnung.ProjektNummer = oldProjektNr;
            await ModalView.MessageDialogAsync(MainRoot, "Fehler", $"Rechnung '{rechnung.BelegNummer}' konnte das Projekt {projektNummer} nicht zugeordnet werden!");
        }
        return valid;
    }

    /// <summary>
    /// Order and project numbers are set together, checked as a pair and both restored on failure,
    /// so the invoice never keeps only half of the change.
    /// </summary>
    private async Task<bool> CheckAndSetBestellNr(BelegData rechnung, string bestellNummer, string projektNummer)
    {
        bool valid = !string.IsNullOrEmpty(bestellNummer);
        var oldBestNr = rechnung.BestellNummer;
        var oldProjektNr = rechnung.ProjektNummer;
        if (valid)
        {
            rechnung.BestellNummer = bestellNummer;
            rechnung.ProjektNummer = projektNummer;
            valid = _kwpErService.CheckProjektBestellNr(rechnung);
        }

        if (!valid)
        {
            rechnung.BestellNummer = oldBestNr;
            rechnung.ProjektNummer = oldProjektNr;
            await ModalView.MessageDialogAsync(MainRoot, "Fehler", $"Rechnung '{rechnung.BelegNummer}' konnte die Bestellnummer {bestellNummer} nicht zugeordnet werden!");
        }
        return valid;
    }

    /// <summary>
    /// Only status 1 (Eingang) allows changes. Each rejected invoice gets its own message, so a
    /// selection with three invoices in other statuses opens three dialogs.
    /// </summary>
    private async Task<bool> IsModifyAllowed(BelegData rechnung)
    {
        try
        {
            if (rechnung.EingangStatus != 1)
            {
                await ModalView.MessageDialogAsync(MainRoot, "Fehler", "Die Rechnung " + rechnung.BelegNummer + " kann nicht geändert werden, da sie sich nicht im Status 'Eingang' befindet.");
                return false;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Überprüfen des Rechnungsstatus");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns false after a message when no supplier abbreviation is set.
    /// </summary>
    private async Task<bool> CheckLieferant(BelegData rechnung)
    {
        if (string.IsNullOrEmpty(rechnung.LieferantAdressKuerzel))
        {
            await ModalView.MessageDialogAsync(MainRoot, "Fehler", $"Rechnung '{rechnung.BelegNummer}' ist noch kein Lieferant zugeordnet!");
            return false;
        }
        return true;
    }

    /// <summary>
    /// A missing or non-numeric stored filter falls back to Eingang. Setting SelectedEingangFilter
    /// fires its handler, which writes the value back through SaveLocalSettings; the refilter it
    /// also calls is held back by _init.
    /// </summary>
    private void GetLocalSettings()
    {
        VertretungenAnzeigen = _localSettingsService.GetBoolValue(vertretungenAnzeigenSettingKey);
        var v = _localSettingsService.GetValue(eingangsFilterSettingKey);
        if (!int.TryParse(v, out var sel))
        {
            sel = (int)EingangFilterTypes.Eingang;
        }
        var selFilter = EingangFilterList.FirstOrDefault(fl => (int)fl.EingangFilterType == sel);
        if (selFilter != null)
        {
            SelectedEingangFilter = selFilter;
        }

        // An empty stored value leaves _savedSelectedProjektleiter unset, so GetUsers falls back
        // to Alle.
        var selPl = _localSettingsService.GetValue(selectedProjektleiterSettingKey);
        if (!string.IsNullOrEmpty(selPl))
        {
            _savedSelectedProjektleiter = selPl;
        }
    }

    /// <summary>
    /// The Alle entry is a non-empty string and is saved like any leader. Only a null or empty
    /// leader is skipped, which keeps the previously stored value.
    /// </summary>
    private void SaveLocalSettings()
    {
        if (SelectedEingangFilter != null)
        {
            var v = ((int)SelectedEingangFilter.EingangFilterType).ToString();
            _localSettingsService.SetValue(eingangsFilterSettingKey, v);
        }

        _localSettingsService.SetBoolValue(vertretungenAnzeigenSettingKey, VertretungenAnzeigen);

        if (!string.IsNullOrEmpty(SelectedProjektleiter))
        {
            _localSettingsService.SetValue(selectedProjektleiterSettingKey, SelectedProjektleiter);
            _savedSelectedProjektleiter = SelectedProjektleiter;
        }
    }

    /// <summary>
    /// The refresh dialog returns the chosen range. A changed StartDatum reloads through its
    /// handler, and the explicit GetBelege below covers a change of EndeDatum alone.
    /// </summary>
    [RelayCommand]
    private async Task RefreshData()
    {
        if (!await RefreshDialog.RefreshDialogAsync(MainRoot, StartDatum, EndeDatum)) return;
        StartDatum = RefreshDialog.VonDatum;
        EndeDatum = RefreshDialog.BisDatum;


        // The supplier cache is reset so that the matching below works on freshly loaded supplier
        // data.
        SelectLieferanten.ResetCache();
        List< LieferantInfos> ghInfos = SelectLieferanten.GetLieferantenInfos();

        GetBelege();


        foreach (var rch in _fullRechnungsList)
        {
            try
            {
                // Invoices without a supplier but with a VAT id are matched to the first supplier
                // whose VAT id is equal once all whitespace is removed. Example: DE 12 34 matches
                // DE1234. A failure on one invoice is logged without stopping the loop.
                if(String.IsNullOrEmpty(rch.LieferantAdressKuerzel) && !String.IsNullOrEmpty(rch.LieferantUsStId))
                {
                    var rch_usStId = Regex.Replace(rch.LieferantUsStId, @"\s+", "");
                    var ghInfo = ghInfos.FirstOrDefault(gi => !String.IsNullOrEmpty(gi.UsStId) && (Regex.Replace(gi.UsStId, @"\s+", "") == rch_usStId));
                    if(ghInfo != null)
                    {
                        rch.LieferantAdressKuerzel = ghInfo.AdrKuerzel;
                        rch.LieferantKatalogName = ghInfo.KatalogName;
                        rch.LieferantenNummer = ghInfo.KreditorenNummer;
                        var gh = LieferantInfos.GetGhFromLieferantenInfo(ghInfo);

                        _belegDbService.SaveBelegToDB(rch);
                        Log.Information($"Rechnung {rch.BelegNummer} dem Lieferanten {ghInfo.AdrKuerzel} zugeordnet.");
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Fehler beim aktualisieren der Rechnungsdaten Nr:" + rch.BelegNummer + "!");
            }
        }
        // Refilters once after all automatic supplier assignments, so the list shows the new
        // suppliers.
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// Deletion needs a selected invoice and an admin user; a null CurrentUser does not match the
    /// pattern and yields false.
    /// </summary>
    private bool CanDeleteRechnung()
    {
        if (SelectedRechnung != null)
        {
            User user = _userService.CurrentUser;
            return user is { IsAdmin: true };
        }
        return false;
    }

    private bool CanEditRechnung()
    {
        return SelectedRechnung != null;
    }

    /// <summary>
    /// Active users with the role Projektleitung, Abteilungsleitung or Geschäftsführung are offered
    /// by abbreviation, after Alle at index 0. The saved leader is restored only when it is still
    /// in the list, and otherwise the choice falls back to Alle. Setting SelectedProjektleiter runs
    /// GetVertretungen through its handler.
    /// </summary>
    private void GetUsers()
    {
        var plList = _userService.GetAllUser()
            .Where(u => u.Active && u.UserRoles != null && (u.UserRoles.Contains("Projektleitung") || u.UserRoles.Contains("Abteilungsleitung") || u.UserRoles.Contains("Geschäftsführung")))
            .Select(u => u.Abbreviation)
            .ToList();
        plList.Insert(0, ALLE_PL);
        Projektleiter = plList;
        if (!string.IsNullOrEmpty(_savedSelectedProjektleiter) && plList.Contains(_savedSelectedProjektleiter))
        {
            SelectedProjektleiter = _savedSelectedProjektleiter;
        }
        else
        {
            SelectedProjektleiter = Projektleiter[0];
        }
    }

    private void SetFilteredRechnungsList()
    {
        try
        {
            if (_init)
            {
                return;
            }

            // Aktuelle Rechnung merken
            var lastSelectedRechnungId = Guid.Empty;
            // The ID is kept rather than the object, because GetBelege rebuilds the list with new
            // BelegData objects.
            if (SelectedRechnung != null)
            {
                lastSelectedRechnungId = SelectedRechnung.ID;
            }

            RechnungList = null;
            // Auswahl durchführen
            var filteredList = _fullRechnungsList;

            bool isSearch = false;
            // Suchen nach Text hat vorrang vor den anderen Filtern => nur diesen Filter anwenden.
            if (IsValidSearchText(SearchText))
            {
                // A search only applies when the text is long enough and not blank; text made only
                // of whitespace passes IsValidSearchText but is stopped here. The leader filter
                // still runs on the search results, while the status filter is skipped.
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    isSearch = true;
                    filteredList = SelectedSearch.Func(filteredList);
                }
            }

            // Auf einen Projektleiter filtern
            if (!SelectedProjektleiter.Equals(ALLE_PL))
            {
                // Keeps invoices whose clerk is the selected leader, then appends those of each
                // substitute when VertretungenAnzeigen is set. Example: leader AB with substitute
                // CD keeps AB's invoices followed by CD's, and the sort below mixes them.
                var pl = filteredList.Where(b => b.GetKwpSachbearb() == SelectedProjektleiter).ToList();
                if (VertretungenAnzeigen)
                {
                    foreach (var vertretung in _vertretungen)
                    {
                        pl.AddRange(filteredList.Where(b => b.GetKwpSachbearb() == vertretung).ToList());
                    }
                }

                filteredList = pl;
            }

            // Filter nach Status
            if (SelectedEingangFilter.EingangFilterType != EingangFilterTypes.Alle)
            {
                // The status filter keeps code 1, 0 or 10; Alle and any active search bypass it.
                if (!isSearch)
                {
                    switch (SelectedEingangFilter.EingangFilterType)
                    {
                        case EingangFilterTypes.Eingang: // Eingang
                            filteredList = filteredList.Where(b => b.EingangStatus == 1).ToList();
                            break;
                        case EingangFilterTypes.ZurPruefung: // Zur Prüfung
                            filteredList = filteredList.Where(b => b.EingangStatus == 0).ToList();
                            break;
                        case EingangFilterTypes.FormalFehlerhaft: // Formal fehlerhaft
                            filteredList = filteredList.Where(b => b.EingangStatus == 10).ToList();
                            break;
                    }
                }
            }

            // Sortieren
            if (SortByLieferant)
            {
                // The default comparer for Nullable types puts invoices without a due date first.
                // With SortByLieferant, the supplier abbreviation is the primary key and the due
                // date breaks ties.
                filteredList = filteredList
                    .OrderBy(b => b.LieferantAdressKuerzel)
                    .ThenBy(b => b.FaelligkeitsDatum)
                    .ToList();
            }
            else
            {
                filteredList = filteredList
                    .OrderBy(b => b.FaelligkeitsDatum)
                    .ToList();
            }

            // Assigning the list and then clearing both selections fires the selection handlers,
            // which clear the detail pane and the PDF and turn off all three status buttons.
            RechnungList = filteredList;
            SelectedRechnung = null;
            SelectedRechnungen = new();
            ClearBelegDetails();

            // Aktuelle Rechnung nach Änderungen wieder setzen falls sie noch angezeigt wird
            if (lastSelectedRechnungId != Guid.Empty)
            {
                // The previously shown invoice is selected again if it passed the filter, which
                // reloads its positions, PDF and details.
                var rechnung = RechnungList.FirstOrDefault(r => r.ID.Equals(lastSelectedRechnungId));
                if (rechnung != null)
                {
                    SelectedRechnung = rechnung;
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

            // A single result is selected automatically, except during NavigatedTo.
            if (RechnungList.Count == 1 && !_navigatingTo) // Wenn eine Rechnung gefunden wurde diese auswählen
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
    /// Loads invoices from StartDatum on through the database service and keeps those with a
    /// BelegDatum up to EndeDatum.Date, which is midnight at the start of the end day. On error,
    /// the previous _fullRechnungsList stays in place.
    /// </summary>
    private void GetBelege()
    {
        try
        {
            // alle Belege aus der DB holen ohne inhaltliche Prüfung!
            var alleRechnungen = _belegDbService.GetRechnungAbStartDatum(StartDatum.DateTime);
            alleRechnungen = alleRechnungen.Where(b => b.BelegDatum <= EndeDatum.Date).ToList();
            // Each record is wrapped in a new BelegData, so objects selected before the reload are
            // not the ones in the new list.
            _fullRechnungsList = alleRechnungen.Select(b => new BelegData(b)).ToList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Abrufen der Rechnungen.");
        }
    }

    private void LoadBelegPositionen(Beleg beleg)
    {
        if (beleg == null)
        {
            return;
        }
        _belegDbService.LoadPositionen(beleg);
    }

    /// <summary>
    /// Kostentraeger2 uses the same KTR rule as SearchKostentraeger2. The order details are filled
    /// only for an invoice with an order number whose KWP order can be found.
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

        this.BelegInfos = new();
        try
        {
            if (beleg == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(beleg.BestellNummer))
            {
                // The helper is built on each call from the KWP data and settings services.
                KwpBestellungHelper kwpBestHelper = new(_kwpDataService, _settingsService);
                bool istKwpBestOk = kwpBestHelper.GetBestellungForBeleg(beleg, out EinkaufsMonitorBL.Data.KWP.Types.Bestellung bestellung);
                if (istKwpBestOk)
                {
                    var bwert = bestellung.SummeBestellWert;
                    var bfortschritt = bestellung.BestellFortschritt;
                    this.BelegInfos.SummeBestellWert = bwert.ToString();
                    
                    if (bfortschritt != null)
                    {
                        try
                        {
                            // Progress codes 0 to 8 map to text. Any other code, for example 12,
                            // throws KeyNotFoundException, and the number itself is shown.
                            this.BelegInfos.BestellFortschritt = bestellFortschrittText[(int)bfortschritt];
                        }
                        catch (Exception)
                        {
                            this.BelegInfos.BestellFortschritt = bfortschritt.ToString();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler ShowBelegDetails");
        }

        // BelegInfos is raised again because its fields were set on the new object after the
        // assignment at the start had already notified.
        OnPropertyChanged(nameof(BelegInfos));
    }

    private void ClearBelegDetails()
    {
        this.BelegInfos = new();
        Kostentraeger2 = string.Empty;
        OnPropertyChanged(nameof(BelegInfos));
    }

    /// <summary>
    /// Only file types equal to zugferd or containing pdf, compared in lower case, are shown;
    /// XRechnung_PDF qualifies because its lower-case form contains pdf.
    /// </summary>
    private void TryShowPdf(Beleg beleg)
    {
        if (beleg == null)
        {
            PdfWebViewSource = new Uri("about:blank");
            return;
        }
        try
        {
            _belegDbService.LoadDatei(beleg);
            if (beleg.Datei == null || beleg.Datei.DateiTyp == null || (beleg.Datei.DateiTyp.ToLower() != "zugferd" && !beleg.Datei.DateiTyp.ToLower().Contains("pdf")))
            {
                PdfWebViewSource = new Uri("about:blank");
                Log.Information("Keine PDF Daten zur Anzeige vorhanden!");
                return;
            }
            var pdfbytes = beleg.Datei.DateiDaten;

            using SHA256 sha256 = SHA256.Create();
            // The file name is the first 12 hex characters of the SHA-256 of the bytes, so the
            // same document always maps to the same file and a later display reuses it instead of
            // writing it again.
            var pdfhash = BitConverter.ToString(sha256.ComputeHash(pdfbytes)).Replace("-", "").ToLower();
            string fileName = pdfhash[..12] + ".pdf";

            var tempDir = GetTempPdfDir();

            if (!Directory.Exists(tempDir))
            {
                FileEx.EnsureDirectoryExists(tempDir);
            }

            var tempPdfPath = Path.Combine(tempDir, fileName);

            // falls bereits noch existent (nachfolgende Anzeige), nicht nochmals schreiben.
            if (!File.Exists(tempPdfPath))
            {
                // schreiben der pdf-Daten in eine temp.-Datei
                File.WriteAllBytes(tempPdfPath, pdfbytes);
            }
            // Datei im WebView anzeigen
            PdfWebViewSource = new Uri(tempPdfPath);
        }
        catch (Exception ex)
        {
            // beleg cannot be null here, because the null case returned before the try block.
            Log.Error(ex, "Fehler beim Anzeigen der PDF-Datei für Rechnung " + beleg.BelegNummer);
            PdfWebViewSource = new Uri("about:blank");
        }
    }

    /// <summary>
    /// A fixed folder under the user's temp path, shared by the clean-up in the constructor and by
    /// TryShowPdf.
    /// </summary>
    private static string GetTempPdfDir()
    {
        return Path.Combine(Path.GetTempPath(), "SolmeRo", "Einkausfsmonitor", "TempPDFViewRE");
    }

    /// <summary>
    /// Fills the backing field directly, then sets SelectedSearch through its property so that
    /// OnSelectedSearchChanged sets the header, the placeholder and an empty search text for the
    /// first entry, Rechnungsnummer.
    /// </summary>
    private void InitSearchList()
    {
        searchList = new List<RechnungSearchListItem>
        {
            new RechnungSearchListItem()
            {
                Name = "Rechnungsnummer",
                Typ = RechnungSearchType.Rechnungsnummer,
                Func = SearchRechnungsNummer,
                MinSearchLength = 3
            },
            new RechnungSearchListItem()
            {
                Name = "Projektnummer",
                Typ = RechnungSearchType.Projektnummer,
                Func = SearchProjektNummer,
                MinSearchLength = 3
            },
            new RechnungSearchListItem()
            {
                Name = "Bestellnummer",
                Typ = RechnungSearchType.Bestellnummer,
                Func = SearchBestellNummer,
                MinSearchLength = 3
            },
            new RechnungSearchListItem()
            {
                Name = "Lieferant",
                Typ = RechnungSearchType.Lieferant,
                Func = SearchLieferant,
                MinSearchLength = 2
            },
            new RechnungSearchListItem()
            {
                Name = "Abteilungsnummer",
                Typ = RechnungSearchType.Abteilungsnummer,
                Func = SearchAbteilungsnummer,
                MinSearchLength = 1
            },
            new RechnungSearchListItem()
            {
                Name = "AuftragsText",
                Typ = RechnungSearchType.AuftragsText,
                Func = SearchAuftragsText,
                MinSearchLength = 4
            },
            new RechnungSearchListItem()
            {
                Name = "Kostenträger2",
                Typ = RechnungSearchType.Kostentraeger2,
                Func = SearchKostentraeger2,
                MinSearchLength = 1
            },
            new RechnungSearchListItem()
            {
                Name = "KWP ER-Nummer",
                Typ = RechnungSearchType.KwpErNummer,
                Func = SearchKwpErNummer,
                MinSearchLength = 3
            },
            new RechnungSearchListItem()
            {
                Name = "Lieferscheinnummer",
                Typ = RechnungSearchType.Lieferscheinnummer,
                Func = SearchLieferscheinnummer,
                MinSearchLength = 3
            }
        };
        SelectedSearch = searchList.FirstOrDefault();
    }

    /// <summary>
    /// Blank text counts as valid, so clearing the field refilters without a search; otherwise the
    /// length must reach the minimum of the selected entry. Example: for Lieferant, with a minimum
    /// of 2, a is rejected and ab is accepted.
    /// </summary>
    private bool IsValidSearchText(string? value)
    {
        // ist der suchtext gültig (min. Anzahl Zeichen)
        return string.IsNullOrWhiteSpace(value) || !(value.Length < SelectedSearch.MinSearchLength);
    }

    /// <summary>
    /// Every search function matches case-insensitively as a substring of its field and skips
    /// invoices where that field is empty; Lieferant also matches the supplier name. Example: ab
    /// finds an abbreviation XAB1.
    /// </summary>
    private List<BelegData> SearchLieferant(List<BelegData> belege)
    {
        return belege.Where(b => (!string.IsNullOrEmpty(b.LieferantAdressKuerzel) && b.LieferantAdressKuerzel.ToLower().Contains(SearchText.ToLower())) ||
                                 (!string.IsNullOrEmpty(b.LieferantName1) && b.LieferantName1.ToLower().Contains(SearchText.ToLower()))).ToList();
    }

    private List<BelegData> SearchLieferscheinnummer(List<BelegData> belege)
    {
        return belege.Where(b => !string.IsNullOrEmpty(b.VorgangsNummer) &&  b.VorgangsNummer.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    private List<BelegData> SearchKwpErNummer(List<BelegData> belege)
    {
        return belege.Where(b => !string.IsNullOrEmpty(b.KwpErNr) && b.KwpErNr.ToLower().Contains(SearchText.ToLower())).ToList();
    }

    /// <summary>
    /// Searches the same field that ShowBelegDetails shows as Kostentraeger2, chosen by the KTR
    /// setting.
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

    /// <summary>
    /// Rebuilt from scratch on each call, and no leader or Alle leaves the list empty. The leader
    /// is matched by abbreviation without regard to case, and Substitutes is split at semicolons
    /// with entries trimmed and empty ones dropped. Example: " CD; EF ;;" yields CD and EF.
    /// </summary>
    private void GetVertretungen()
    {
        _vertretungen = new List<string>();
        if (string.IsNullOrEmpty(SelectedProjektleiter) || SelectedProjektleiter == ALLE_PL)
        {
            return;
        }

        var u = _userService.GetAllUser().Where(u => !string.IsNullOrEmpty(u.Abbreviation)).ToList().FirstOrDefault(u => u.Abbreviation.ToLower() == SelectedProjektleiter.ToLower());
        if (u == null || u.Substitutes == null)
        {
            return;
        }

        foreach (var v in u.Substitutes.Split(';'))
        {
            if (!string.IsNullOrEmpty(v.Trim()))
            {
                _vertretungen.Add(v.Trim());
            }
        }
    }

    /// <summary>
    /// Only runs SetFilteredRechnungsList again, which does not read this filter value.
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
    /// A null selection clears the details and the PDF; otherwise the positions are loaded before
    /// the details are shown.
    /// </summary>
    partial void OnSelectedRechnungChanged(BelegData value)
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

    /// <summary>
    /// Enables the buttons by the mix of statuses. Example: a selection with statuses 1 and 10
    /// enables all three buttons, while an empty selection disables all of them.
    /// </summary>
    partial void OnSelectedRechnungenChanged(List<BelegData> value)
    {
        if (value == null)
        {
            SetStatusZurPrüfungAktiv = false;
            SetStatusZuEingangAktiv = false;
            SetStatusFormalFehlerhaftAktiv = false;
            return;
        }
        SetStatusZurPrüfungAktiv = value.Any(r => r.EingangStatus == 1);
        SetStatusFormalFehlerhaftAktiv = value.Any(r => r.EingangStatus == 1);
        SetStatusZuEingangAktiv = value.Any(r => r.EingangStatus == 0 || r.EingangStatus == 10);
    }

    /// <summary>
    /// Persists the filter choice before refiltering, so it is restored by GetLocalSettings next
    /// time.
    /// </summary>
    partial void OnSelectedEingangFilterChanged(EingangsFilter value)
    {
        SaveLocalSettings();
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// Reloads immediately; while _init is set, only the refilter is held back, not the reload.
    /// </summary>
    partial void OnStartDatumChanged(DateTimeOffset value)
    {
        GetBelege();
        SetFilteredRechnungsList();
    }

    partial void OnSortByLieferantChanged(bool value)
    {
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// GetVertretungen must run before the refilter so that the substitutes belong to the new
    /// leader.
    /// </summary>
    partial void OnSelectedProjektleiterChanged(string value)
    {
        SaveLocalSettings();
        GetVertretungen();
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// Changing the search type clears the text, and if it was not empty, OnSearchTextChanged
    /// refilters without a search.
    /// </summary>
    partial void OnSelectedSearchChanged(RechnungSearchListItem value)
    {
        SearchInputHeader = "Suche " + value.Name;
        SearchText = string.Empty;
        SearchInputPlaceholder = $"mindestens {value.MinSearchLength} Zeichen";
    }

    /// <summary>
    /// Text that is too short returns early, and the previous list stays until the minimum length
    /// is reached.
    /// </summary>
    partial void OnSearchTextChanged(string value)
    {
        if (!IsValidSearchText(value))
        {
            return;
        }
        SetFilteredRechnungsList();
    }

    /// <summary>
    /// Stores the choice, recomputes the substitutes and refilters so that their invoices appear or
    /// disappear.
    /// </summary>
    partial void OnVertretungenAnzeigenChanged(bool value)
    {
        SaveLocalSettings();
        GetVertretungen();
        SetFilteredRechnungsList();
    }
}
