/*
 * Lets the user pick one User from a list the caller supplies through Users. The primary button
 * stores the pick in SelectedUser, while a double tap stores it in Tag and closes the dialog, so
 * callers have to check both. The primary button is enabled only while a row is selected.
 */
using SolmeRo.CommonBL.Data.Types;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;

namespace EinkaufsMonitor.Views.Dialog
{
    public sealed partial class SelectProjektleitungDialog : ContentDialog
    {
        private List<User> _users;

        public User SelectedUser { get; set; }

        public List<User> Users
        {
            get => _users;
            // Setting Users rebinds the grid at once, so the caller can assign it after
            // construction and before ShowAsync.
            set
            {
                _users = value;
                DataGrid.ItemsSource = _users;
            }
        }

        public SelectProjektleitungDialog()
        {
            this.InitializeComponent();
            ContainerGrid.Width = 600;
            ContainerGrid.Height = 800;
        }

        private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {

        }

        private void SelectLieferantClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            var user = DataGrid.SelectedItem as User;
            SelectedUser = user;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var user = DataGrid.SelectedItem as User;
            IsPrimaryButtonEnabled = user != null;
        }

        private void OnDoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
        {
            if (DataGrid.SelectedItem == null)
                return;

            Tag = DataGrid.SelectedItem;
            Hide();
        }
    }

}
