/*
 * Backs an invoice-review page whose DataGrid lists BelegData rows, with the work done by a view
 * model resolved from the Autofac container. The grid's column layout and the splitter position
 * are restored after each navigation to the page and saved when the page unloads, under one
 * settings key for the page. A double tap on a row, or the items of a context menu built on each
 * right click, call view model methods or commands. Every selection change copies the grid's
 * selected rows into the view model, and those methods presumably act on that selection.
 */
using Autofac;
using CommunityToolkit.WinUI.UI.Controls;
using EinkaufsMonitor.ViewModels;
using EinkaufsMonitor.Views.Helper;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services.FeatureGate;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.ViewManagement;

namespace EinkaufsMonitor.Views
{
    public sealed partial class RechnungsPruefungPage : Page
    {
        public RechnungsPruefungViewModel ViewModel;
        /// <summary>
        /// Column widths and order and the splitter position are stored through the local settings
        /// service under one key per page, so they survive between visits.
        /// </summary>
        private readonly DataGridSettingsHelper _dataGridSettingsHelper;
        /// <summary>
        /// The feature gate is read once, here, and the cached flag decides whether the order and
        /// delivery items appear in every context menu this page builds.
        /// </summary>
        private readonly bool _bestellwesenKontextEnabled;

        public RechnungsPruefungPage()
        {
            InitializeComponent();

            ViewModel = AppCommon.Container.Resolve<RechnungsPruefungViewModel>();

            var _localSettingsService = AppCommon.Container.Resolve<ILocalSettingsService>();
            // The key becomes "RechnungsPruefungPage_DataGridSettings".
            _dataGridSettingsHelper = new DataGridSettingsHelper(_localSettingsService, nameof(RechnungsPruefungPage) + "_DataGridSettings");


            var _featureGateService = AppCommon.Container.Resolve<IFeatureGateService>();
            _bestellwesenKontextEnabled = _featureGateService.IsBestellwesenKontextEnabled;

            // Unloaded is the only hook that saves the layout.
            this.Unloaded += OnPageUnloaded;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The view model is notified before the saved layout is applied to the grid and
            // splitter.
            ViewModel.NavigatedTo();

            _dataGridSettingsHelper.LoadColumnSettings(RechnungDataGrid);
            _dataGridSettingsHelper.LoadGridSplitterPosition(MainGrid);
        }

        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            // Mirrors the two load calls in OnNavigatedTo, so whatever the user resized here is
            // restored on the next visit.
            _dataGridSettingsHelper.SaveColumnSettings(RechnungDataGrid);
            _dataGridSettingsHelper.SaveGridSplitterPosition(MainGrid);
        }

        private async void DataGrid_OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            // A double tap on the header or on empty space hits no row, so nothing is checked.
            if (!VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), RechnungDataGrid).Any(el => el is DataGridRow))
                return;
            // A row can be hit while the view model still has no selected invoice, so this second
            // check is needed.
            if (ViewModel.SelectedRechnung == null)
                return;

            await ViewModel.SetStatus();
        }

        private void DataGrid_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            // The pointer position is taken relative to the window, which is the coordinate space
            // FindElementsInHostCoordinates expects, and the first DataGridRow under it is used.
            var row = VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), RechnungDataGrid)
                        .FirstOrDefault(el => el is DataGridRow) as DataGridRow;
            if (row == null)
                return;

            // Dataset für die Zeile ermitteln
            if (row.DataContext is not BelegData beleg)
                return;

            // Wenn die rechtsgeklickte Zeile nicht selektiert ist, nur diese Zeile selektieren.
            // Ist die Zeile bereits im (ggf. Mehrfach-)Auswahl enthalten, bleibt die Auswahl erhalten.
            if (!RechnungDataGrid.SelectedItems.Contains(beleg))
                RechnungDataGrid.SelectedItem = beleg;

            // Kontextmenü (MenuFlyout) aufbauen und am Ort des Rechtsklicks anzeigen
            e.Handled = true;

            var menu = BuildRowContextMenu();
            // The flyout is positioned relative to the grid, so it opens at the clicked point.
            menu.ShowAt(RechnungDataGrid, new FlyoutShowOptions
            {
                Position = e.GetPosition(RechnungDataGrid)
            });
        }

        private MenuFlyout BuildRowContextMenu()
        {
            // The selection is read once, when the menu is built; the enabled states do not change
            // while the menu stays open.
            var selected = RechnungDataGrid.SelectedItems.OfType<BelegData>().ToList();
            bool hasSingleSelection = selected.Count == 1;
            // Without the Count check, All would return true on an empty selection. Example: with
            // two rows selected and only one having an order number, "Bestellung abschliessen" is
            // disabled.
            bool hasFullBestellnummer = selected.Count > 0 && selected.All(b => b.HasBestellNummer);     // Bestellung abschliessen -> alle vorhanden
            bool hasNoBestellnummer = selected.Count > 0 && selected.All(b => b.HasNoBestellNummer); // Bestellung erzeugen -> alle nicht vorhanden

            var menu = new MenuFlyout();

            // This item and "PL zuordnen" and "Datei versenden" are always enabled; their handlers
            // or the view model deal with the selection.
            menu.Items.Add(NewItem("Prüfen", Symbol.View, Pruefen));

            menu.Items.Add(new MenuFlyoutSeparator());

            menu.Items.Add(NewItem("Historie anzeigen", Symbol.Help, ShowHistorie, enabled: hasSingleSelection));
            menu.Items.Add(NewItem("PL zuordnen", Symbol.Contact, AssignProjektleitung));

            menu.Items.Add(new MenuFlyoutSeparator());

            menu.Items.Add(NewItem("Bestellung abschliessen", Symbol.Accept, FinalizeBestellNummer, enabled: hasFullBestellnummer));
            if (_bestellwesenKontextEnabled)
            {
                menu.Items.Add(NewItem("Bestellung erzeugen", Symbol.Add, BestellungErzeugen, enabled: hasNoBestellnummer));
                menu.Items.Add(NewItem("Bestellung mit Lieferung erzeugen", Symbol.Add, BestellungMitLieferungErzeugen, enabled: hasNoBestellnummer));
                // Short-circuit evaluation means selected[0] is only read when exactly one row is
                // selected.
                menu.Items.Add(NewItem("Lieferung erzeugen", Symbol.Add, LieferungErzeugen, enabled: hasSingleSelection && selected[0].CanErzeugeLieferung));
            }

            menu.Items.Add(new MenuFlyoutSeparator());

            menu.Items.Add(NewItem("Datei versenden", Symbol.Mail, DateiVersenden));
            return menu;
        }

        // Hilfsfunktion zum Erzeugen sowie zur Aktivierungssteuerung (einheitlicher Stil: Text + Icon)
        private static MenuFlyoutItem NewItem(string text, Symbol icon, RoutedEventHandler onClick, bool enabled = true)
        {
            var item = new MenuFlyoutItem
            {
                Text = text,
                Icon = new SymbolIcon(icon)
            };
            // A disabled item still has its Click handler attached, but it cannot be invoked while
            // disabled.
            item.IsEnabled = enabled;
            item.Click += onClick;
            return item;
        }

        private async void Pruefen(object sender, RoutedEventArgs e)
        {
            // The command is run with a null parameter, so it works from the view model's own
            // selection state.
            await ViewModel.SetStatusCommand.ExecuteAsync(null);
        }

        private async void FinalizeBestellNummer(object sender, RoutedEventArgs e)
        {
            // A menu action on a null selection returns without calling the view model.
            if (ViewModel.SelectedRechnung == null)
                return;

            await ViewModel.FinalizeBestellNummerAsync();
        }

        private async void BestellungErzeugen(object sender, RoutedEventArgs e)
        {
            await ViewModel.BestellungErzeugenCommand.ExecuteAsync(null);
        }

        private async void BestellungMitLieferungErzeugen(object sender, RoutedEventArgs e)
        {
            await ViewModel.BestellungMitLieferungErzeugenCommand.ExecuteAsync(null);
        }

        private async void LieferungErzeugen(object sender, RoutedEventArgs e)
        {
            await ViewModel.ErzeugeLieferungCommand.ExecuteAsync(null);
        }

        private void RechnungDataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (sender as DataGrid).ScrollIntoView((sender as DataGrid).SelectedItem, null);

            // The grid's SelectedItems collection is copied into a new list on every change, so
            // the view model gets a snapshot, not the live collection.
            var DgSelectedItems = sender as DataGrid;
            var selectedItems = new List<BelegData>();

            foreach (var dataitem in DgSelectedItems.SelectedItems)
            {
               selectedItems.Add(dataitem as BelegData);
            }
            // Replacing the list as a whole lets the view model see the full multi-selection each
            // time.
            ViewModel.SelectedRechnungen = selectedItems;
        }

        private async void AssignProjektleitung(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedRechnung == null)
                return;

            await ViewModel.AssignSachbearbAsync();
        }

        private async void AText_Bearbeiten(object sender, RoutedEventArgs e)
        {
            await ViewModel.AssignAuftragstext();
        }

        private async void LieferscheinNr_Bearbeiten(object sender, RoutedEventArgs e)
        {
            await ViewModel.AssignLieferscheinNummer();
        }

        private async void ShowHistorie(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedRechnung == null)
                return;

            await ViewModel.ShowHistorie();
        }

        private async void DateiVersenden(object sender, RoutedEventArgs e)
        {
            await ViewModel.DateiVersendenAsync();
        }

        private void ResetColumns_Click(object sender, RoutedEventArgs e)
        {
            // Brings the grid's columns back to their default layout through the same helper that
            // saves and loads them.
            _dataGridSettingsHelper.ResetColumnSettings(RechnungDataGrid);
        }
    }
}
