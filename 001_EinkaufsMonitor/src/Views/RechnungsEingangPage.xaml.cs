/*
 * Code-behind for an incoming-invoice page whose view model is resolved from the application
 * container and notified on each navigation. The data grid's selection is copied into the view
 * model as a list of BelegData. A right-click selects the row under the pointer unless several
 * rows are already selected. Menu handlers check the current selection, then await the matching
 * view model method.
 */
using Autofac;
using CommunityToolkit.WinUI.UI.Controls;
using EinkaufsMonitor.ViewModels;
using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Graphics;
using Path = System.IO.Path;

namespace EinkaufsMonitor.Views;

public sealed partial class RechnungsEingangPage : Page
{
    public RechnungsEingangViewModel ViewModel;

    public RechnungsEingangPage()
    {
        InitializeComponent();
        // Resolved after InitializeComponent, so the field is still null while the XAML is being
        // built.
        ViewModel = AppCommon.Container.Resolve<RechnungsEingangViewModel>();
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Runs on every navigation to the page, not only the first.
        ViewModel.NavigatedTo();
    }

    private void DataGrid_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        //https://github.com/microsoft/microsoft-ui-xaml/issues/2805#issuecomment-670099718
        // Need to do this to allow the context menu to appear
        e.Handled = false;

        // Hit-tests every element under the pointer inside RechnungDataGrid and keeps the first
        // one whose exact runtime type is DataGridRow; subclasses of DataGridRow would not match.
        var clickedElement = VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), RechnungDataGrid)
            .FirstOrDefault(c => c.GetType() == typeof(DataGridRow));

        // A right-click on a header or empty area leaves the selection unchanged.
        if (clickedElement == null) return;

        var rowIndex = (clickedElement as DataGridRow)!.GetIndex();

        // Only change the selection if we haven't selected multiple items; that way, the user
        // can still select multiple items and right-click them to operate on all of them.
        if (RechnungDataGrid.SelectedItems.Count > 1)
            return;
        // Setting SelectedIndex raises the grid's SelectionChanged, so the handler below refreshes
        // SelectedRechnungen before the menu command runs.
        RechnungDataGrid.SelectedIndex = rowIndex;
    }

    private async void AssignProjektNummer(object sender, RoutedEventArgs e)
    {
        // Bulk actions need at least one entry in SelectedRechnungen; single-item actions such as
        // delete or edit check SelectedRechnung instead.
        if (ViewModel.SelectedRechnungen.Count < 1)
            return;

        await ViewModel.AssignProjektNummerAsync();
    }

    private async void AssignBestellNummer(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnungen.Count < 1)
            return;

        await ViewModel.AssignBestellNummerAsync();
    }

    private async void DeleteRechnung(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null)
            return;
        await ViewModel.DeleteRechnung();
    }

    private async void EditRechnung(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null)
            return;
        await ViewModel.EditRechnung();
    }

    private void RechnungDataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        (sender as DataGrid)!.ScrollIntoView((sender as DataGrid)!.SelectedItem, null);

        var datagrid = sender as DataGrid;

        // A new list is built and assigned on every change. Any selected item that is not a
        // BelegData becomes a null entry through the as cast.
        var getSelectedItems = new List<BelegData>();

        foreach (var item in datagrid!.SelectedItems)
            getSelectedItems.Add(item as BelegData);

        ViewModel.SelectedRechnungen = getSelectedItems;
    }

    private async void AssignProjektleitung(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnungen.Count < 1)
            return;

        await ViewModel.AssignSachbearbAsync();
    }

    private async void SetStatusZurPruefung(object sender, RoutedEventArgs e)
    {
        // Only null is rejected here, so an empty selection list still reaches the view model.
        if (ViewModel.SelectedRechnungen == null)
            return;

        await ViewModel.SetStatusZurPruefung();
    }

    private async void SetStatusEingang(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnungen == null)
            return;
        await ViewModel.SetStatusEingang();
    }

    private async void SetStatusFehlerhaft(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnungen == null)
            return;
        await ViewModel.SetStatusFehlerhaft();
    }

    private async void AssignLieferant(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null)
            return;

        await ViewModel.AssignLieferant();
    }

    private async void AText_Bearbeiten(object sender, RoutedEventArgs e)
    {
        // No selection check: the view model is called even when nothing is selected.
        await ViewModel.AssignAuftragstext();
    }

    private async void ShowHistorie(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null)
            return;
        await ViewModel.ShowHistorie();
    }
}
