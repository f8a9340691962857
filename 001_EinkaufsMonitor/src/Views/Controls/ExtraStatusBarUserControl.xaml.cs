/*
 * User control whose constructor resolves an ExtraStatusBarViewModel from the shared AppCommon
 * container and makes it the DataContext for its markup bindings.
 */
using Autofac;
using EinkaufsMonitor.ViewModels;
using SolmeRo.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace EinkaufsMonitor.Views.Controls
{
    public sealed partial class ExtraStatusBarUserControl : UserControl
    {
        public ExtraStatusBarUserControl()
        {
            this.InitializeComponent();
            // Whether instances share one view model or each get a new one depends on how the
            // container registers it.
            ViewModel = AppCommon.Container.Resolve<ExtraStatusBarViewModel>();
            this.DataContext = ViewModel;

        }

        public ExtraStatusBarViewModel ViewModel { get; set; }

    }
}
