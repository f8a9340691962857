/*
 * Shows a status bar bound to a StatusBarViewModel taken from the container. Clicking the user
 * name runs the view model's change-user command. Clicking the system info finds the menu item
 * whose Tag names the About page and opens that page through the shell with tab index 2.
 */
using System.Linq;
using Autofac;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SolmeRo.Common.ViewModels;

namespace SolmeRo.Common.Views;

public sealed partial class StatusBarUserControl : UserControl
{
    public StatusBarUserControl()
    {
        InitializeComponent();

        ViewModel = AppCommon.Container.Resolve<StatusBarViewModel>();
        DataContext = ViewModel;
    }

    public StatusBarViewModel ViewModel { get; set; }

    /// <summary>
    /// A click on the user name opens the login dialog to change the user.
    /// </summary>
    void UserInfoClicked(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        ViewModel.ChangeUserCommand.Execute(null);
    }

    void SystemInfoClicked(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        // Nothing happens when no menu item is tagged with the About page's type name.
        NavigationViewItem item = AppCommon.Shell.GetNavigationViewItems().FirstOrDefault(i => i.Tag.ToString() == "SolmeRo.Common.Views.AboutPage");
        if (item is null)
        {
            return;
        }
        AppCommon.Shell.SetCurrentNavigationViewItemWithIndex(item, 2);
    }
}
