/*
 * Shows a modal picker over a supplier list that the caller supplies through Lieferanten, with
 * three filter boxes that each match one field. Setting Lieferanten fills the grid, and the
 * constructor loads nothing, so the list must be set before the user types. Each filter handler
 * raises the shared setFilterAktive flag while it runs, clears the other two boxes and shows the
 * rows whose field contains its text. The primary button leaves the pick in SelectedLieferant,
 * while a double-tap leaves it in Tag and closes the dialog.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.WinUI.UI.Controls;
using EinkaufsMonitorBL.Data.Types;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;


namespace EinkaufsMonitor.Views.Dialog
{
    
    public sealed partial class SelectLieferantDialog : ContentDialog
    {
        /// <summary>
        /// Holds the full list from the caller. Every filter runs against it, not against the
        /// grid's current rows.
        /// </summary>
        private List<LieferantInfos> _lieferanten;
        private LieferantInfos _selectedLieferant;

        /// <summary>
        /// Only the primary-button handler writes this. A double-tap pick goes to Tag instead.
        /// </summary>
        public LieferantInfos SelectedLieferant
        {
            get => _selectedLieferant;
            set => _selectedLieferant = value;
        }

        public List<LieferantInfos> Lieferanten
        {
            get => _lieferanten;
            set {
                _lieferanten = value;
                // Replacing the list shows it unfiltered, whatever text the filter boxes hold.
                LieferantenDataGrid.ItemsSource = Lieferanten;
            }
        }

        public SelectLieferantDialog()
        {
            InitializeComponent();
            ContainerGrid.Width = 800;
            ContainerGrid.Height = 1200;

        }

        private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {   
        }

        private void SelectLieferantClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            LieferantInfos lieferant = LieferantenDataGrid.SelectedItem as LieferantInfos;
            SelectedLieferant = lieferant;
        }

        private void LieferantenDataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LieferantInfos lieferant = LieferantenDataGrid.SelectedItem as LieferantInfos;
            // Enables the primary button only while a grid row is selected.
            IsPrimaryButtonEnabled = lieferant != null;
        }

        private void LieferantenDataGrid_OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            if (LieferantenDataGrid.SelectedItem == null) return;
            // Tag carries the pick because Hide makes ShowAsync return None, not Primary. A caller
            // therefore has to check Tag as well as SelectedLieferant.
            Tag = LieferantenDataGrid.SelectedItem;
            Hide();
        }

        /// <summary>
        /// Only one filter box is active at a time. Typing in one box clears the other two; their
        /// handlers leave the grid alone while another box still holds text.
        /// </summary>
        private bool setFilterAktive; // immer wenn der Filter geändert wird 

        private void FilterTextbox_OnKuerzelTextChanged(object sender, TextChangedEventArgs e)
        {
            // Changes made while another handler holds the flag are ignored. This stops the box
            // clearing below from re-filtering in the middle of this handler.
            if (setFilterAktive) return;
            try
            {
                setFilterAktive = true;
                // An empty box shows the full list once the other two boxes are empty as well.
                if (string.IsNullOrEmpty(FilterKuerzelTextbox.Text))
                {
                    if (string.IsNullOrEmpty(FilterNameTextbox.Text) && string.IsNullOrEmpty(FilterKreditorenNrTextbox.Text))
                        LieferantenDataGrid.ItemsSource = _lieferanten;
                    return;
                }
                // Clears the other two boxes so that only this box's text decides which rows show.
                FilterKreditorenNrTextbox.Text = string.Empty;
                FilterNameTextbox.Text = string.Empty;

                // Matches a case-insensitive substring on AdrKuerzel only, using the trimmed text,
                // and skips null values. For example, 'ab ' matches 'XAB1'.
                var filteredItems = _lieferanten.Where(l =>
                    (l.AdrKuerzel != null && l.AdrKuerzel.ToLower().Contains(FilterKuerzelTextbox.Text.ToLower().Trim()))).ToList();

                LieferantenDataGrid.ItemsSource = filteredItems;
            }
            finally
            {
                // Always resets the flag, even if filtering throws, so later typing is not ignored
                // for good.
                setFilterAktive = false;
            }
        }

        private void FilterTextbox_OnNameTextChanged(object sender, TextChangedEventArgs e)
        {
            if (setFilterAktive) return;
            try
            {
                setFilterAktive = true;
                // Follows the same empty-box rule as the Kuerzel handler: the full list returns
                // only when all three boxes are empty.
                if (string.IsNullOrEmpty(FilterNameTextbox.Text))
                {
                    if (string.IsNullOrEmpty(FilterKuerzelTextbox.Text) && string.IsNullOrEmpty(FilterKreditorenNrTextbox.Text))
                        LieferantenDataGrid.ItemsSource = _lieferanten;
                    return;
                }
                FilterKreditorenNrTextbox.Text = string.Empty;
                FilterKuerzelTextbox.Text = string.Empty;

                // Uses the same match as the Kuerzel box, applied to Name.
                var filteredItems = _lieferanten.Where(l =>
                        (l.Name != null && l.Name.ToLower().Contains(FilterNameTextbox.Text.ToLower().Trim()))).ToList();

                LieferantenDataGrid.ItemsSource = filteredItems;
            }
            finally
            {
                setFilterAktive = false;
            }
        }

        private void FilterTextbox_OnKreditorenNrTextChanged(object sender, TextChangedEventArgs e)
        {
            if (setFilterAktive) return; 
            try
            {
                setFilterAktive = true;
                if (string.IsNullOrEmpty(FilterKreditorenNrTextbox.Text))
                {
                    if (string.IsNullOrEmpty(FilterKuerzelTextbox.Text) && string.IsNullOrEmpty(FilterNameTextbox.Text))
                        LieferantenDataGrid.ItemsSource = _lieferanten;
                    return;
                }
                // Clearing the other boxes raises their TextChanged handlers later; those leave
                // the grid alone while this box holds text.
                FilterKuerzelTextbox.Text = string.Empty;
                FilterNameTextbox.Text = string.Empty;

                // Uses the same match, applied to KreditorenNummer. For example, '100' matches
                // both '70100' and '10025'.
                var filteredItems = _lieferanten.Where(l =>
                         (l.KreditorenNummer != null && l.KreditorenNummer.ToLower().Contains(FilterKreditorenNrTextbox.Text.ToLower().Trim()))).ToList();

                LieferantenDataGrid.ItemsSource = filteredItems;
            }
            finally
            {
                setFilterAktive = false;
            }
        }
    }
}
