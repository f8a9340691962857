/*
 * Shows the user master/detail page bound to UserMasterDetailViewModel and keeps the role list's
 * selection in step with the ViewModel in both directions. The ViewModel sends role selections
 * through its UserRolesSelectionChanged event, and user selections in the list are copied back
 * into ViewModel.SelectedUserRoles. The _fromViewModel flag stops the two paths from feeding each
 * other. Navigating to the page calls Init, and leaving it calls Reset.
 */
using System;
using SolmeRo.Common.ViewModels;

using CommonWinUI3;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Autofac;

#pragma warning disable CS1591 // Fehlendes XML-Kommentar für öffentlich sichtbaren Typ oder Member

namespace SolmeRo.Common.Views.User;

public sealed partial class UserPage : Page
{
    internal UserMasterDetailViewModel ViewModel;
    /// <summary>
    /// Set to true while selections come from the ViewModel, so UserRolesListView_SelectionChanged
    /// does not write the passing states back.
    /// </summary>
    private bool _fromViewModel;
    
    public UserPage()
    {
        InitializeComponent();
        ViewModel = AppCommon.Container.Resolve<UserMasterDetailViewModel>();
        this.DataContext = ViewModel;
        this.UserRolesListView.ItemsSource = ViewModel.UserRoles;
        ViewModel.UserRolesSelectionChanged += ViewModel_UserRolesSelectionChanged;
    }

    protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
      ViewModel.Reset();
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
      ViewModel.Init();
    }

    private void ViewModel_UserRolesSelectionChanged(object? sender, UserRolesSelectionChangedEventArgs e)
    {
      _fromViewModel = true;
      
      var range = Convert.ToUInt16(UserRolesListView.Items.Count);
      // Clears every selection first, then selects each role it finds; roles not in the list
      // (index -1) are skipped.
      UserRolesListView.DeselectRange(new ItemIndexRange(0, range));
      foreach (string role in e.SelectedUserRoles)
      {
        var index = UserRolesListView.Items.IndexOf(role);
        if (index >= 0)
          UserRolesListView.SelectRange(new ItemIndexRange(index, 1));
      }
      _fromViewModel = false;
    }

    ~UserPage()
  {
    }

    private void UserRolesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_fromViewModel)
        return;
      
      // Rebuilds the ViewModel's list from all the list's current selected items.
      ViewModel.SelectedUserRoles.Clear();
      foreach (string role in UserRolesListView.SelectedItems)
        ViewModel.SelectedUserRoles.Add(role);
    }
}
