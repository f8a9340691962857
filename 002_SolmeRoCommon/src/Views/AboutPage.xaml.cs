/*
 * Shows an about page whose bindings come from an AboutViewModel taken from the shared container,
 * and refreshes a log whenever the user or a caller moves to one of its log tabs.
 */
using System;
using Autofac;
using SolmeRo.Common.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using CommunityToolkit.WinUI.UI.Controls;

namespace SolmeRo.Common.Views;

public sealed partial class AboutPage : Page
{
    internal AboutViewModel? ViewModel;

    public AboutPage()
    {
        InitializeComponent();
        // The view model is resolved after InitializeComponent and then set as DataContext, so the
        // XAML bindings resolve against it.
        ViewModel = AppCommon.Container.Resolve<AboutViewModel>();
        DataContext = ViewModel;
        
    }

    /// <summary>
    /// When the index changes, this also raises TabView_OnSelectionChanged, so passing 1 or 2
    /// reloads that log.
    /// </summary>
    public void OnSetTabIndex(int index)
    {
        try
        {
            TabView.SelectedIndex = index;
        }
        catch (Exception)
        {
        }
    }
    
    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        
    }

    

   

    /// <summary>
    /// Index 1 reloads the local log and index 2 the system log; any other tab triggers nothing.
    /// </summary>
    private void TabView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (TabView.SelectedIndex == 1)
        {
            ViewModel.ReloadLocalLogCommand.Execute(null);
        }
        if (TabView.SelectedIndex == 2)
        {
            ViewModel.ReloadSystemLogCommand.Execute(null);
        }

    }

    private void DataGrid_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        
    }
}
