/*
 * Backs a WinUI page for booking material documents. It resolves its view model from the shared
 * container, binds it as data context, starts WebView2 setup without awaiting it, and shows the
 * view model's PDF URI unless that URI is blank. On app-window closing it resets the PDF and drops
 * the web view. Grid selection changes are copied into a list for the view model. The booking
 * button forwards to the view model only when a document is selected.
 */
using System;
using System.Collections.Generic;
using Autofac;
using EinkaufsMonitorBL.Services;
using SolmeRo.Common;
using  EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitor.ViewModels;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;


namespace EinkaufsMonitor.Views
{
    public sealed partial class MaterialbuchungPage : Page
    {
        public MaterialbuchungViewModel ViewModel;
        private readonly IBelegDbService _belegDbService;

        public MaterialbuchungPage()
        {
            InitializeComponent();
            AppCommon.OnAppWindowClosing += OnAppWindowClosing;

            ViewModel = AppCommon.Container.Resolve<MaterialbuchungViewModel>();
            DataContext = ViewModel;
            
            // WebView2 initialisieren
            _ = PdfWebView.EnsureCoreWebView2Async();
            
            // Falls bereits eine gültige URI gesetzt ist, laden
            if (!ViewModel.PdfWebViewSource.Equals(new Uri("about:blank")))
            {
                PdfWebView.Source = ViewModel.PdfWebViewSource;
            }
        }

        private void OnAppWindowClosing(object sender, AppWindowClosingEventArgs e)
        {
            ViewModel.ResetPDF();
            PdfWebView = null;
        }
        
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Hands each arrival at this page to the view model, so it can refresh its state.
            ViewModel.NavigatedTo();
        }

        private async void BookBstLager(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedBeleg == null) return;
            await ViewModel.BookBstLager();
        }

        private void DataGridBelegeList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (sender as CommunityToolkit.WinUI.UI.Controls.DataGrid).ScrollIntoView((sender as CommunityToolkit.WinUI.UI.Controls.DataGrid).SelectedItem, null);
            var dataGrid = sender as CommunityToolkit.WinUI.UI.Controls.DataGrid;
            // An item that isn't a BelegData becomes a null entry, because `as` yields null
            // instead of throwing.
            List<BelegData> list = new List<BelegData>();
            foreach (var item in dataGrid.SelectedItems)
            {
                list.Add(item as BelegData);
            }
            ViewModel.SelectedBelege = list;
        }
    }
}
