/*
 * Code-behind for a WinUI page that lists invoices in a DataGrid and passes user actions to a view
 * model. The constructor takes the view model from the shared Autofac container, and OnNavigatedTo
 * tells it the page is now active. Each selection change copies the grid's selected items into the
 * view model's SelectedRechnungen list. The menu and double-tap handlers then await async
 * view-model operations, and most of them return early while SelectedRechnung is null.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Collections.Generic;
using System.Linq;

using EinkaufsMonitor.ViewModels;
using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.Common;
using Autofac;





namespace EinkaufsMonitor.Views;

public sealed partial class InvoiceControlPage : Page
{
    public InvoiceControlViewModel ViewModel;

    public InvoiceControlPage()
    {

        InitializeComponent();
        // Each new page resolves its own reference; whether the instance is shared with other
        // pages depends on the container registration.
        ViewModel = AppCommon.Container.Resolve<InvoiceControlViewModel>();

    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        ViewModel.NavigatedTo();
    }

    private void SetStatusClick(object sender, RoutedEventArgs e)
    {
        
    }

    // Doppelklick - Edit
    private async void DataGrid_OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // A double tap on the header or on empty space hits no row and does nothing.
        if (!VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), RechnungDataGrid).Any(c => c.GetType() == typeof(DataGridRow))) return;
        // The double tap does not select the row under the pointer, so the action applies to
        // whatever the view model currently reports as selected.
        if (ViewModel.SelectedRechnung == null) return;
        await ViewModel.SetStatus();
    }
    private void DataGrid_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // Leaving Handled false lets the right tap keep routing to other handlers after the
        // selection is adjusted.
        e.Handled = false;
        
        // GetPosition(null) gives window coordinates, which FindElementsInHostCoordinates
        // hit-tests against the grid; the first DataGridRow among the hit elements is the tapped
        // row.
        var element = VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), RechnungDataGrid).FirstOrDefault(c => c.GetType() == typeof(DataGridRow));;
        if (element == null) return;
        var index = (element as DataGridRow).GetIndex();
        
        // A selection of two or more rows is kept as it is. With one or no selected row, the
        // tapped row replaces it: if row 5 is selected and row 3 is right-tapped, row 3 becomes
        // the selection.
        if (RechnungDataGrid.SelectedItems.Count > 1)
            return;
        
        RechnungDataGrid.SelectedIndex = index;
    }
    
    private async void AssignProjektNummer(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null) return;
        await ViewModel.AssignProjektNummerAsync();
    }
    
    private async void AssignBestellNummer(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null) return;
        await ViewModel.AssignBestellNummerAsync();
           
    }
    
    private async void FinalizeBestellNummer(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null) return;
        await ViewModel.FinalizeBestellNummerAsync();
    }
    
    private async void DeleteRechnung(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null) return;
        await ViewModel.DeleteRechnung();

    }



    private void RechnungDataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        (sender as DataGrid).ScrollIntoView((sender as DataGrid).SelectedItem, null);
        
        var grid = sender as DataGrid;
        // A new list is built from all selected items on every change, and an item that is not a
        // BelegData is added as null.
        var selRows = new List<BelegData>();
        foreach (var sel in grid.SelectedItems)
        {
            selRows.Add(sel as BelegData);
        }

        ViewModel.SelectedRechnungen = selRows;
    }

    private async void AssignProjektleitung(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null) return;
        await ViewModel.AssignSachbearbAsync();
    }

    private async void CreateKwpEr(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null) return;
        await ViewModel.CreateKwpEr();
    }
    
    private async void AssignLieferant(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null) return;
        await ViewModel.AssignLieferant();
    }

    private async void AText_Bearbeiten(object sender, RoutedEventArgs e)
    {
        await ViewModel.AssignAuftragstext();
    }

    private async void ShowHistorie(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedRechnung == null) return;
        await ViewModel.ShowHistorie();
    }
}
