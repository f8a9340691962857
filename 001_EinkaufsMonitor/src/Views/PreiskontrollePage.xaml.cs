/*
 * WinUI page code-behind that resolves its view model from the Autofac container, binds it as the
 * data context and shows a PDF in a WebView2 control. On app window closing it resets the view
 * model's PDF and clears the web view field; arriving on the page forwards to the view model.
 */
using Autofac;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.ViewModels;
using SolmeRo.Common;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;


namespace EinkaufsMonitor.Views
{
    public sealed partial class PreiskontrollePage : Page
    {
        public PreiskontrolleViewModel ViewModel;
        private readonly IBelegDbService _belegDbService;

        public PreiskontrollePage()
        {
            this.InitializeComponent();
            AppCommon.OnAppWindowClosing += OnAppWindowClosing;

            // Daten im ViewModel

            ViewModel = AppCommon.Container.Resolve<PreiskontrolleViewModel>();
            this.DataContext = ViewModel;

            PdfWebView.EnsureCoreWebView2Async();

            // The source is assigned only when the view model holds a real document, so a blank
            // URI leaves the control untouched.
            if (!ViewModel.PdfWebViewSource.Equals(new Uri("about:blank")))
                PdfWebView.Source = ViewModel.PdfWebViewSource;
        }
        private void OnAppWindowClosing(object? sender, AppWindowClosingEventArgs e)
        {
            ViewModel.ResetPDF();
            PdfWebView = null;
        }


        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Runs on every navigation to the page.
            ViewModel.NavigatedTo();
        }

    }
}
