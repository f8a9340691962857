/*
 * Hosts the user master-detail view model and keeps the roles list's selection in step with the
 * view model's SelectedUserRoles in both directions. Selection changes raised by the view model
 * are copied into the list, while clicks in the list rebuild the view model's collection.
 * _fromViewModel suppresses the second path while the first one runs. Navigating to and from the
 * page initialises and resets the view model.
 */
using Autofac;
using SolmeRo.Common.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Linq;

namespace SolmeRo.Common.Views.User
{
    public sealed partial class UserPage
    {
        internal UserMasterDetailViewModel ViewModel;

        /// <summary>
        /// True only while the view-model selection is being applied to the list, so the
        /// SelectionChanged events this raises are not written back.
        /// </summary>
        private bool _fromViewModel;

        public UserPage()
        {
            InitializeComponent();
            ViewModel = AppCommon.Container.Resolve<UserMasterDetailViewModel>();
            DataContext = ViewModel;
            UserRolesListView.ItemsSource = ViewModel.UserRoles;
            ViewModel.UserRolesSelectionChanged += ViewModel_UserRolesSelectionChanged;
        }

        private void ViewModel_UserRolesSelectionChanged(object sender, UserRolesSelectionChangedEventArgs e)
        {
            _fromViewModel = true;
            // Convert.ToUInt16 throws OverflowException above 65535 items; the range starts at
            // index 0 and covers every item.
            var itemCount = Convert.ToUInt16(UserRolesListView.Items.Count);
            UserRolesListView.DeselectRange(new Microsoft.UI.Xaml.Data.ItemIndexRange(0, itemCount));
            foreach (var userRole in e.SelectedUserRoles)
            {
                // A role that is not in the list (index -1) is skipped; each role that is found is
                // selected as a range of length 1.
                var index = UserRolesListView.Items.IndexOf(userRole);
                if (index >= 0)
                {
                    UserRolesListView.SelectRange(new Microsoft.UI.Xaml.Data.ItemIndexRange(index, 1));
                }
            }

            _fromViewModel = false;
        }

        ~UserPage()
        {
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Paired with Init in OnNavigatedTo.
            ViewModel.Reset();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ViewModel.Init();
        }

        private void UserRolesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_fromViewModel)
            {
                return;
            }

            // Rebuilds the collection from the list's current selection. Each item is cast to
            // string, so the list must hold strings.
            ViewModel.SelectedUserRoles.Clear();
            foreach (var selectedUserRole in UserRolesListView.SelectedItems)
            {
                ViewModel.SelectedUserRoles.Add((string)selectedUserRole);
            }
        }
    }
}
