/*
 * Code-behind for a WinUI page that shows Beleg records in a data grid, with an optional PDF web
 * view beside it. The constructor resolves the view model and a Beleg database service from the
 * shared container and hooks app window closing to release the PDF. Most row context-menu handlers
 * read the Beleg from the clicked item's DataContext and then do one of three things: copy a
 * number to the clipboard, switch the search mode and fill the search box, or change a field, save
 * it through the service and run the view model's refresh command. Right-tapping a row selects it,
 * and the PDF checkbox resizes the grid columns.
 */
using Autofac;
using CommunityToolkit.WinUI.UI.Controls;
using Windows.ApplicationModel.DataTransfer;
using SolmeRo.Common;
using SolmeRo.Common.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.ViewModels;

namespace EinkaufsMonitor.Views;

public sealed partial class BelegDataPage : Page
{
    /// <summary>
    /// Also assigned as the page's DataContext, so XAML bindings read from this same instance.
    /// </summary>
    public BelegDataViewModel ViewModel;
    private readonly IBelegDbService _belegDbService;

    public BelegDataPage()
    {
        InitializeComponent();

        // The subscription is to a static event on AppCommon, so this handler runs when the app
        // window closes.
        AppCommon.OnAppWindowClosing += OnAppWindowClosing;

        ViewModel = AppCommon.Container.Resolve<BelegDataViewModel>();
        _belegDbService = AppCommon.Container.Resolve<IBelegDbService>();

        this.DataContext = ViewModel;
        
        // Starts WebView2 core initialization without awaiting it, so the constructor goes on at
        // once.
        PdfWebView.EnsureCoreWebView2Async();

        // A view model source equal to about:blank leaves the web view's Source unassigned.
        if (!ViewModel.PdfWebViewSource.Equals(new Uri("about:blank")))
        {
            PdfWebView.Source = ViewModel.PdfWebViewSource;
        }
    }

    private void OnAppWindowClosing(object? sender, Microsoft.UI.Windowing.AppWindowClosingEventArgs e)
    {
        // The view model clears its PDF state before the page drops its reference to the web view.
        ViewModel.ResetPDF();
        PdfWebView = null;
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Runs on every navigation to this page and lets the view model do its own loading work.
        ViewModel.NavigatedTo();
    }

    private void CopyProjektNummer(object sender, RoutedEventArgs e)
    {
        // A DataContext that is null or not a Beleg makes the handler do nothing; the other row
        // handlers use the same guard.
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg)
            return;

        // The value is wrapped as plain text in a DataPackage before it goes to the system
        // clipboard.
        DataPackage dataPackage = new DataPackage();
        dataPackage.SetText(beleg.ProjektNummer);

        Clipboard.SetContent(dataPackage);
    }

    private void CopyVorgangsNummer(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg)
            return;

        DataPackage dataPackage = new DataPackage();
        dataPackage.SetText(beleg.VorgangsNummer);

        Clipboard.SetContent(dataPackage);
    }

    private void CopyBestellNummer(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg)
            return;

        DataPackage dataPackage = new DataPackage();
        dataPackage.SetText(beleg.BestellNummer);

        Clipboard.SetContent(dataPackage);
    }
    
    private async void BestellungErzeugen(object sender, RoutedEventArgs e)
    {
        // Only the type is checked; the Beleg is not passed on, and the view model works from its
        // own state.
        if (((MenuFlyoutItem)sender).DataContext is not Beleg)
            return;

        await ViewModel.BestellungErzeugen();
    }

    private void CopyBelegNummer(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg) 
            return;

        DataPackage dataPackage = new DataPackage();
        dataPackage.SetText(beleg.BelegNummer);

        Clipboard.SetContent(dataPackage);
    }

    private void SearchVorgangsNummer(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg) 
            return;

        // Switches which field the search uses, then puts the row's value for that field into the
        // search box.
        ViewModel.SetSearchMode(SearchType.Vorgangsnummer);
        SearchTextBox.Text = beleg.VorgangsNummer;
    }

    private void SearchProjektNummer(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg) 
            return;

        ViewModel.SetSearchMode(SearchType.Projektnummer);
        SearchTextBox.Text = beleg.ProjektNummer;
    }

    private void SearchBestellNummer(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg)
            return;

        ViewModel.SetSearchMode(SearchType.Bestellnummer);
        SearchTextBox.Text = beleg.BestellNummer;
    }

    private void SearchBelegNummer(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg) 
            return;

        ViewModel.SetSearchMode(SearchType.Belegnummer);
        SearchTextBox.Text = beleg.BelegNummer;
    }

    private void CheckBoxClick(object sender, RoutedEventArgs e)
    {
        // A null IsChecked (indeterminate) counts as unchecked. When checked, the PDF and data
        // columns split the star width 3 to 7; otherwise the PDF column gets 0 and the data column
        // gets all 10 parts.
        if (PdfCheckBox.IsChecked != null && PdfCheckBox.IsChecked.Value)
        {
            PdfColumn.Width = new GridLength(3, GridUnitType.Star);
            DataColumn.Width = new GridLength(7, GridUnitType.Star);
            SplitterColumn.Width = new GridLength(1, GridUnitType.Auto);
        }
        else
        {
            PdfColumn.Width = new GridLength(0, GridUnitType.Star);
            DataColumn.Width = new GridLength(10, GridUnitType.Star);
            SplitterColumn.Width = new GridLength(1, GridUnitType.Auto);
        }

        // Invalidates the arrangement and runs layout right away, so the new column widths take
        // effect immediately.
        MainGrid.InvalidateArrange();
        MainGrid.UpdateLayout();
    }

    private async void EditProjektNummer(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg)
            return;

        // The dialog opens prefilled with the current value; a null or empty result leaves the
        // Beleg unchanged.
        var member = await ModalView.InputStringDialogAsync(AppCommon.MainRoot, "Bitte Projekt-Nummer eingeben.",
            beleg.ProjektNummer);
        if (string.IsNullOrEmpty(member))
            return;
        
        beleg.ProjektNummer = member;
        // Saves the changed Beleg and then runs the refresh command, so the grid shows the stored
        // values.
        _belegDbService.SaveBelegToDB(beleg,false);
        ViewModel.RefreshDataCommand.Execute(null);
    }

    private async void EditBestellNummer(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg)
            return;

        var member = await ModalView.InputStringDialogAsync(AppCommon.MainRoot, "Bitte Bestell-Nummer eingeben.",
            beleg.BestellNummer);
        if (string.IsNullOrEmpty(member))
            return;
        
        beleg.BestellNummer = member;
        _belegDbService.SaveBelegToDB(beleg,false);
        ViewModel.RefreshDataCommand.Execute(null);
    }

    private void BelegArtPRP(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg)
            return;

        // Same save-and-refresh flow as the edit handlers, but with no prompt; the new type comes
        // from BelegArtHandler.
        beleg.BelegArt = BelegArtHandler.FromBelegArt(BelegArt.Preisreferenz_Projekt);
        _belegDbService.SaveBelegToDB(beleg, false);
        ViewModel.RefreshDataCommand.Execute(null);
    }

    private void BelegArtPRL(object sender, RoutedEventArgs e)
    {
        if (((MenuFlyoutItem)sender).DataContext is not Beleg beleg)
            return;

        beleg.BelegArt = BelegArtHandler.FromBelegArt(BelegArt.Preisreferenz_Lieferant);
        _belegDbService.SaveBelegToDB(beleg, false);
        ViewModel.RefreshDataCommand.Execute(null);
    }

    private void DataGrid_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // The event stays unhandled, so other handlers still receive it after the row is selected.
        e.Handled = false;

// Id the source of the context request is a row, select that row.

        var visual = VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), DataGridBelege)
            .FirstOrDefault(c => c.GetType() == typeof(DataGridRow));

        // The search uses window coordinates from GetPosition(null); if no DataGridRow is under
        // the pointer, for example over the header, the selection stays as it is.
        if (visual == null)
            return;

        // The grid selection then matches the row under the pointer.
        var index = ((DataGridRow)visual).GetIndex();
        DataGridBelege.SelectedIndex = index;
    }
}
