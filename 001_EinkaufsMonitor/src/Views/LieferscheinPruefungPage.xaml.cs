/*
 * Code-behind for a WinUI page that checks delivery notes. It shows a grid of BelegData documents
 * and a grid of PositionAbgleichRow positions, and passes their actions to a
 * LieferscheinPruefungViewModel resolved from the Autofac container. A right tap finds the row
 * under the pointer and stores it in _contextBeleg or _contextPosition. It then builds a fresh
 * context menu whose entries are shown or enabled according to the selection and the row's flags,
 * and the click handlers act on the stored row. Column layouts and splitter positions are restored
 * in OnNavigatedTo and saved when the page unloads. A setting read once in the constructor
 * switches to a mode that hides AbgleichSpalte and several actions.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Autofac;
using CommunityToolkit.WinUI.UI.Controls;
using EinkaufsMonitor.ViewModels;
using EinkaufsMonitor.Views.Helper;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using DataGridRow = CommunityToolkit.WinUI.UI.Controls.DataGridRow;

namespace EinkaufsMonitor.Views;

public sealed partial class LieferscheinPruefungPage : Page
{
    /// <summary>
    /// Stores the document grid's columns and both splitter positions under the "_DataGridSettings"
    /// key, kept apart from the positions grid below.
    /// </summary>
    private readonly DataGridSettingsHelper _dataGridSettingsHelper;
    /// <summary>
    /// Stores only the positions grid's columns, under its own "_PositionenSettings" key so the two
    /// layouts never overwrite each other.
    /// </summary>
    private readonly DataGridSettingsHelper _positionenSettingsHelper;
    /// <summary>
    /// True when the Materialverbuchung setting equals Option1. It is read once per page instance,
    /// so a later change only affects a newly created page.
    /// </summary>
    private readonly bool _materialbuchungBaustellenlager;
    /// <summary>
    /// Set by DataGrid_OnRightTapped. Delete, book, edit and copy act on this row, not on the whole
    /// selection, and it stays set until the next right tap.
    /// </summary>
    private BelegData? _contextBeleg;
    /// <summary>
    /// Set by DataGridPositionen_OnRightTapped and read by every position menu handler.
    /// </summary>
    private PositionAbgleichRow? _contextPosition;

    public LieferscheinPruefungViewModel ViewModel;

    public LieferscheinPruefungPage()
    {
        InitializeComponent();

        ViewModel = AppCommon.Container.Resolve<LieferscheinPruefungViewModel>();

        var localSettingsService = AppCommon.Container.Resolve<ILocalSettingsService>();
        _dataGridSettingsHelper = new DataGridSettingsHelper(localSettingsService, nameof(LieferscheinPruefungPage) + "_DataGridSettings");
        _positionenSettingsHelper = new DataGridSettingsHelper(localSettingsService, nameof(LieferscheinPruefungPage) + "_PositionenSettings");

        var settingsService = AppCommon.Container.Resolve<ISettingsService>();
        // The default "" applies when the setting is missing, which leaves the flag false.
        _materialbuchungBaustellenlager = settingsService.GetValue(KwpKeys.Materialverbuchung, "") == KwpKeys.Materialverbuchung_Option1;
        if (_materialbuchungBaustellenlager)
        {
            AbgleichSpalte.Visibility = Visibility.Collapsed;
        }

        // Layouts are saved on Unloaded because OnNavigatedFrom is empty.
        this.Unloaded += OnPageUnloaded;
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Runs on every navigation to the page, before the saved layouts are applied to the grids
        // and splitters.
        ViewModel.NavigatedTo();


        _dataGridSettingsHelper.LoadColumnSettings(LieferscheinDataGrid);
        _dataGridSettingsHelper.LoadGridSplitterPosition(MainGrid);
        _dataGridSettingsHelper.LoadRowSplitterPosition(DataGridSplitGrid);
        _positionenSettingsHelper.LoadColumnSettings(DataGridPositionen);
    }

    private void OnPageUnloaded(object sender, RoutedEventArgs e)
    {
        _dataGridSettingsHelper.SaveColumnSettings(LieferscheinDataGrid);
        _dataGridSettingsHelper.SaveGridSplitterPosition(MainGrid);
        _dataGridSettingsHelper.SaveRowSplitterPosition(DataGridSplitGrid);
        _positionenSettingsHelper.SaveColumnSettings(DataGridPositionen);
    }

    private async void DataGrid_OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // A double tap on the header or on empty space hits no row and does nothing.
        if (!VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), LieferscheinDataGrid).Any(el => el is DataGridRow)) return;
        // The menu and the double tap both call SetStatus, and both require a selected document
        // first.
        if (ViewModel.SelectedLieferschein == null) return;
        await ViewModel.SetStatus();
    }

    private void DataGrid_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // Hit-tests in window coordinates (GetPosition(null)), limited to LieferscheinDataGrid,
        // and takes the first DataGridRow found. Headers and empty space yield null.
        var row = VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), LieferscheinDataGrid)
            .FirstOrDefault(el => el is DataGridRow) as DataGridRow;
        if (row == null) return;
        var beleg = row.DataContext as BelegData;
        if (beleg == null) return;

        _contextBeleg = beleg;
        // The selection is replaced only when the tapped row is not already selected. Example:
        // with three rows selected, right-tapping one of them keeps all three, and the menu sees
        // Count 3. Right-tapping an unselected row makes it the only selection.
        if (!LieferscheinDataGrid.SelectedItems.Contains(beleg))
            LieferscheinDataGrid.SelectedItem = beleg;

        e.Handled = true;
        // Builds a new menu on each tap and places it at the pointer, relative to the grid.
        BuildRowContextMenu().ShowAt(LieferscheinDataGrid, new FlyoutShowOptions
        {
            Position = e.GetPosition(LieferscheinDataGrid)
        });
    }

    private MenuFlyout BuildRowContextMenu()
    {
        // Enablement is computed from the grid's own selection at the moment the menu opens.
        var selected = LieferscheinDataGrid.SelectedItems.OfType<BelegData>().ToList();
        var single = selected.Count == 1;
        var lagerKwp = _materialbuchungBaustellenlager;
        // Assigning or creating an order requires a non-empty selection in which every document
        // qualifies.
        var canAssignBestell = selected.Count > 0 && selected.All(b => b.CanAssignBestellNummer);
        var canCreateBestell = selected.Count > 0 && selected.All(b => b.HasNoBestellNummer);
        // Any is used, so "PL zuordnen" is enabled when at least one selected document is booked
        // neither as order nor as delivery. An empty selection gives false.
        var canLsNummerAendern = selected.Any(b => !b.KwpBstGebucht && !b.KwpLieferungGebucht);

        var menu = new MenuFlyout();
        menu.Items.Add(NewItem("Status setzen", Symbol.View, StatusSetzen, single));
        // In the storage-booking mode these entries are left out entirely, not shown disabled.
        if (!lagerKwp)
        {
            menu.Items.Add(NewItem("Auto-Abgleich", Symbol.Sync, AutoAbgleich, single && selected[0].HasBestellNummer));
        }

        // AddSep never adds a leading separator or two separators in a row.
        AddSep(menu);
        menu.Items.Add(NewItem("PL zuordnen", Symbol.Contact, AssignProjektleitung, canLsNummerAendern));
        // Always enabled; AssignProjektNummer checks the selection itself.
        menu.Items.Add(NewItem("Projekt-Nr. zuordnen", Symbol.Tag, AssignProjektNummer, true));

        AddSep(menu);
        menu.Items.Add(NewItem("Bestellung zuordnen", Symbol.Shop, AssignBestellNummer, canAssignBestell));

        if (!lagerKwp)
        {
            menu.Items.Add(NewItem("Bestellung erzeugen", Symbol.Add, BestellungErzeugen, canCreateBestell));
            menu.Items.Add(NewItem("Bestellung mit Lieferung erzeugen", Symbol.Add, BestellungMitLieferungErzeugen, canCreateBestell));
            menu.Items.Add(NewItem("LS verbuchen", Symbol.Accept, VerbucheLieferschein, single && selected[0].CanVerbuchen));
        }

        AddSep(menu);
        menu.Items.Add(NewItem("LS-Nummer editieren", Symbol.Edit, EditLsNummer, single &&
            !selected[0].KwpBstGebucht && !selected[0].KwpLieferungGebucht));
        menu.Items.Add(NewItem("LS löschen", Symbol.Delete, DeleteLieferschein, single));
        // Merging needs at least two selected documents.
        menu.Items.Add(NewItem("Belege zusammenführen", Symbol.Link, ZusammenfuehrenBelege, selected.Count >= 2));

        AddSep(menu);
        menu.Items.Add(NewItem("KA-Nummer kopieren", Symbol.Copy, CopyKA_Nummer, single));
        menu.Items.Add(NewItem("KA-Text kopieren", Symbol.Copy, CopyKA_Text, single));

        return menu;
    }

    private static void AddSep(MenuFlyout menu)
    {
        // menu.Items[^1] is the last item. Checking it stops two separators from appearing back to
        // back.
        if (menu.Items.Count > 0 && !(menu.Items[^1] is MenuFlyoutSeparator))
            menu.Items.Add(new MenuFlyoutSeparator());
    }

    /// <summary>
    /// Each menu is rebuilt per right tap, so every item gets its own fresh Click handler.
    /// </summary>
    private static MenuFlyoutItem NewItem(string text, Symbol icon, RoutedEventHandler onClick, bool isEnabled = true)
    {
        var item = new MenuFlyoutItem { Text = text, Icon = new SymbolIcon(icon), IsEnabled = isEnabled };
        item.Click += onClick;
        return item;
    }

    private async void AssignBestellNummer(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedLieferscheine.Count < 1) return;
        await ViewModel.AssignBestellNummerAsync();
    }

    private async void BestellungErzeugen(object sender, RoutedEventArgs e)
    {
        await ViewModel.BestellungErzeugenCommand.ExecuteAsync(null);
    }

    private async void BestellungMitLieferungErzeugen(object sender, RoutedEventArgs e)
    {
        await ViewModel.BestellungMitLieferungErzeugenCommand.ExecuteAsync(null);
    }

    private void LieferscheinDataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        (sender as DataGrid).ScrollIntoView((sender as DataGrid).SelectedItem, null);
        // Copies the grid's SelectedItems into a new list on each change. Items that are not
        // BelegData would enter as null through "as".
        var dataGrid = sender as DataGrid;
        var listSelectedItems = new List<BelegData>();
        foreach (var item in dataGrid.SelectedItems)
        {
            listSelectedItems.Add(item as BelegData);
        }

        ViewModel.SelectedLieferscheine = listSelectedItems;
    }

    private async void AssignProjektleitung(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedLieferscheine.Count < 1) return;
        await ViewModel.AssignSachbearbAsync();
    }

    private async void AssignProjektNummer(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedLieferschein == null) return;
        await ViewModel.AssignProjektNummerAsync();
    }

    private async void DeleteLieferschein(object sender, RoutedEventArgs e)
    {
        // Acts on the right-tapped document, even when more rows are selected.
        var beleg = _contextBeleg;
        if (beleg == null) return;
        await ViewModel.DeleteLieferscheinAsync(beleg);
    }

    private async void VerbucheLieferschein(object sender, RoutedEventArgs e)
    {
        var beleg = _contextBeleg;
        if (beleg == null) return;
        await ViewModel.VerbucheLieferscheinAsync(beleg);
    }

    private async void ZusammenfuehrenBelege(object sender, RoutedEventArgs e)
    {
        // This handler has no count check; the menu entry is disabled below two selected
        // documents.
        await ViewModel.ZusammenfuehrenAsync();
    }

    private async void EditLsNummer(object sender, RoutedEventArgs e)
    {
        var beleg = _contextBeleg;
        if (beleg == null) return;
        await ViewModel.EditLsNummerAsync(beleg);
    }

    private void DataGridPositionen_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        var row = VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), DataGridPositionen)
            .FirstOrDefault(el => el is DataGridRow) as DataGridRow;
        // Same hit test as the document grid, but on DataGridPositionen.
        if (row == null) return;
        var pos = row.DataContext as PositionAbgleichRow;
        if (pos == null) return;

        _contextPosition = pos;
        // The positions grid always narrows its selection to the tapped row; there is no
        // multi-select case here.
        DataGridPositionen.SelectedItem = pos;

        e.Handled = true;
        BuildPositionContextMenu(pos).ShowAt(DataGridPositionen, new FlyoutShowOptions
        {
            Position = e.GetPosition(DataGridPositionen)
        });
    }

    private MenuFlyout BuildPositionContextMenu(PositionAbgleichRow row)
    {
        var menu = new MenuFlyout();

        // The correction entry is shown whenever IstKorrekturSichtbar is set, but stays disabled
        // unless KannMengeKorrigieren is also true.
        if (row.IstKorrekturSichtbar)
        {
            menu.Items.Add(NewItem("Liefermenge korrigieren …", Symbol.Edit, MengeLsKorrigieren,
                row.KannMengeKorrigieren));
        }

        if (row.IstEintragenSichtbar && !_materialbuchungBaustellenlager)
        {
            // "Eintragen" and "korrigieren" share MengeLsKorrigieren and differ only in text and
            // icon.
            menu.Items.Add(NewItem("Liefermenge eintragen …", Symbol.Add, MengeLsKorrigieren));
        }

        if (row.CanNeuanlageBestellPos && !_materialbuchungBaustellenlager)
        {
            menu.Items.Add(NewItem("Neuanlage Bestellposition", Symbol.Add, NeuanlageBestellPos));
        }


        // In the storage-booking mode, neither confirming an over-delivery nor revoking the
        // confirmation is offered.
        if (!_materialbuchungBaustellenlager)
        {
            if (row.CanUeberlieferungBestaetigen)
            {
                menu.Items.Add(NewItem("Überlieferung bestätigen (Manuell OK)", Symbol.Accept,
                    UeberlieferungBestaetigen));
            }

            if (row.CanManuellOkZuruecknehmen)
            {
                menu.Items.Add(NewItem("Bestätigung zurücknehmen", Symbol.Undo, ManuellOkZuruecknehmen));
            }
        }

        // When no entry applies, a single disabled hint item appears, so the flyout is never
        // empty.
        if (menu.Items.Count == 0)
        {
            menu.Items.Add(new MenuFlyoutItem { Text = "Keine Aktion für diese Position verfügbar", IsEnabled = false });
        }

        return menu;
    }

    private async void MengeLsKorrigieren(object sender, RoutedEventArgs e)
    {
        var row = _contextPosition;
        if (row == null) return;
        // Uses the stored position rather than DataGridPositionen.SelectedItem.
        await ViewModel.MengeLsKorrigierenAsync(row);
    }

    private async void NeuanlageBestellPos(object sender, RoutedEventArgs e)
    {
        var row = _contextPosition;
        if (row == null) return;
        await ViewModel.NeuanlageBestellPosAsync((row));
    }

    private async void UeberlieferungBestaetigen(object sender, RoutedEventArgs e)
    {
        var row = _contextPosition;
        if (row == null) return;
        // Confirm and revoke share one view-model call: true confirms the over-delivery, and false
        // (ManuellOkZuruecknehmen) takes the confirmation back.
        await ViewModel.UeberlieferungBestaetigenAsync(row, true);
    }

    private async void ManuellOkZuruecknehmen(object sender, RoutedEventArgs e)
    {
        var row = _contextPosition;
        if (row == null) return;
        await ViewModel.UeberlieferungBestaetigenAsync(row, false);
    }

    private async void StatusSetzen(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedLieferschein == null) return;
        await ViewModel.SetStatus();
    }

    private void AutoAbgleich(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedLieferschein == null) return;
        // Runs the synchronous command; this handler does not await it, unlike the other actions.
        ViewModel.AutoAbgleichCommand.Execute(null);
    }

    private void CopyKA_Nummer(object sender, RoutedEventArgs e)
    {
        var beleg = _contextBeleg;
        if (beleg == null) return;
        var data = new DataPackage();
        // Copies the customer order number of the right-tapped document, not of the selection, as
        // plain text to the clipboard.
        data.SetText(beleg.KundenauftragsNummer);
        Clipboard.SetContent(data);
    }

    private void CopyKA_Text(object sender, RoutedEventArgs e)
    {
        var beleg = _contextBeleg;
        if (beleg == null) return;
        var data = new DataPackage();
        // Same pattern as CopyKA_Nummer, but with the customer order text.
        data.SetText(beleg.KundenauftragsText);
        Clipboard.SetContent(data);
    }

    private void ResetColumns_Click(object sender, RoutedEventArgs e)
    {
        // Resets the columns of both grids. Splitter positions are left as they are.
        _dataGridSettingsHelper.ResetColumnSettings(LieferscheinDataGrid);
        _positionenSettingsHelper.ResetColumnSettings(DataGridPositionen);
    }
}
