/*
 * Shows a modal dialog with a combo box of `mandantenOptions` strings and returns the index the
 * user confirms. `ShowMandantenDialogAsync` builds the dialog and places it on the caller's
 * `XamlRoot` with the caller's theme. It then calls `Init` to fill and preselect the list, awaits
 * `ShowAsync` and reads `NewIndex`. Pressing Enter in the grid or the combo box confirms the same
 * way as the button.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;

namespace EinkaufsMonitor.Views.Dialog
{
    public sealed partial class MandantenDialog : ContentDialog
    {

        public MandantenDialog()
        {
            InitializeComponent();
            // Fixed size for the dialog content, independent of the number or length of the
            // options.
            ContainerGrid.Width  = 350;
            ContainerGrid.Height = 250;
        }

        /// <summary>
        /// Call this before `ShowAsync`. For example, `lastIndex` 2 preselects the third option, so
        /// Enter alone confirms the previous choice. Programmatic focus lets the combo box's Enter
        /// handler fire without a click.
        /// </summary>
        public void Init(string[] mandantenOptions, int lastIndex)
        {
            ComboBoxMandanten.ItemsSource   = mandantenOptions;
            ComboBoxMandanten.SelectedIndex = lastIndex;
            ComboBoxMandanten.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
        }


        /// <summary>
        /// Only this path writes NewIndex, so closing with the cancel button leaves it at -1.
        /// </summary>
        private void AuswahlButton_OnClick(object sender, RoutedEventArgs e)
        {
            NewIndex = ComboBoxMandanten.SelectedIndex;
            Hide();
        }

        public int NewIndex { get; private set; } = -1;

        private void ContainerGrid_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            if(e.Key == VirtualKey.Enter)
            {
                // Marking the key as handled stops this Enter from routing further up the element
                // tree.
                e.Handled = true;
                // Null arguments are harmless because the click handler reads neither `sender` nor
                // `e`.
                AuswahlButton_OnClick(null,null);
            }
        }

        private void ComboBoxMandanten_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == VirtualKey.Enter)
            {
                e.Handled = true;
                AuswahlButton_OnClick(null, null);
            }
        }
    }

    public static class MandantenDlg
    {

        /// <summary>
        /// Returns NewIndex: the confirmed index, or -1 when the dialog was cancelled.
        /// </summary>
        public static async Task<int> ShowMandantenDialogAsync(this FrameworkElement element, string[] mandantenOptions, int lastIndex)
        {
            var dlg = new MandantenDialog();
            // A WinUI 3 `ContentDialog` needs a `XamlRoot` before `ShowAsync`, so it borrows the
            // one from the calling element.
            dlg.XamlRoot = element.XamlRoot;
            dlg.RequestedTheme = element.ActualTheme;

            dlg.Init(mandantenOptions,lastIndex);
            await dlg.ShowAsync();
            return dlg.NewIndex;
        }

    }
}
