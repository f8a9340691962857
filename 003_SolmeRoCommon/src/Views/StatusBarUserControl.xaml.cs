/*
 * Shows a status bar bound to a StatusBarViewModel resolved from AppCommon.Container. Clicking the
 * system info area looks up the menu item tagged with AboutPage's full name and opens it at tab
 * index 2, doing nothing if no such item is registered.
 */
using Autofac;
using SolmeRo.Common.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Linq;

namespace SolmeRo.Common.Views;
public sealed partial class StatusBarUserControl : UserControl
{
    public StatusBarViewModel ViewModel { get; set; }
    public StatusBarUserControl()
    {
        InitializeComponent();
        ViewModel = AppCommon.Container.Resolve<StatusBarViewModel>();
        this.DataContext = ViewModel;
    }

    private void SystemInfoClicked(object sender, PointerRoutedEventArgs e)
    {
        var item = AppCommon.Shell.GetNavigationViewItems().FirstOrDefault(i => i?.Tag?.ToString() == typeof(AboutPage).FullName);
        if (item == null) return;
        AppCommon.Shell.SetCurrentNavigationViewItemWithIndex(item, 2);
    }
}
