/*
 * Resolves its view model from the shared Autofac container, binds the page to it, and calls Init
 * each time the page is navigated to and Reset each time it is left.
 */
using Autofac;
using EinkaufsMonitor.ViewModels;
using SolmeRo.Common;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace EinkaufsMonitor.Views
{
    public sealed partial class GhMasterDetailPage : Page
    {
        public GhMasterDetailViewModel ViewModel { get; }

        public GhMasterDetailPage()
        {
            InitializeComponent();
            // Resolved in the constructor, so ViewModel is set before OnNavigatedTo or
            // OnNavigatedFrom use it.
            ViewModel = AppCommon.Container.Resolve<GhMasterDetailViewModel>();
            DataContext = ViewModel;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ViewModel.Reset();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ViewModel.Init();
        }
    }
}
