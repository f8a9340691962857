/*
 * Shows a dialog in which the user picks a delivery-note check status and an info text for a
 * BelegData; the choice is written back only on the primary button and only if it differs from the
 * loaded values. The extension method creates the dialog with the caller's XamlRoot and theme and
 * sets User before BelegData. It then shows the dialog and copies the dialog's change flag into a
 * static property. The primary button stays disabled while Mangel is chosen without text.
 */
using EinkaufsMonitorBL.Data.Types.HT;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;

namespace EinkaufsMonitor.Views.Dialog
{
    public sealed partial class SetLieferscheinStatusDialog : ContentDialog
    {
        public bool StatusChanged { get; set; } = false;
        public string User { get; set; } = null;

        private BelegData _belegData = null;
        /// <summary>
        /// The setter loads the status into the controls and then resets StatusChanged, so every
        /// assignment starts as unchanged.
        /// </summary>
        public BelegData BelegData
        {
            get => _belegData;
            set
            {
                _belegData = value;
                SetStatusFromBeleg();
                StatusChanged = false;
            }
        }
        private LieferscheinPruefungStatus _orgStatus;
        private string _orgInfoText;

        public SetLieferscheinStatusDialog()
        {
            InitializeComponent();
        }

        private void SetStatusFromBeleg()
        {
            if (_belegData == null)
                return;

            // The out text may be null, so it is stored as an empty string and the comparison in
            // UebernehmenClick always has a string to compare with.
            var status = _belegData.GetLieferscheinStatus(out var infoText, out var pflege);
            _orgStatus = status;
            _orgInfoText = infoText ?? string.Empty;
            TextBoxInfoText.Text = _orgInfoText;

            UpdatePrimaryButtonState();

            // A status outside the three handled values leaves the radio buttons as they are.
            switch (status)
            {
                default:
                    break;
                case LieferscheinPruefungStatus.NichtGeprueft:
                    RbNichtGeprueft.IsChecked = true;
                    break;
                case LieferscheinPruefungStatus.Freigegeben:
                    RbFreigegeben.IsChecked = true;
                    break;
                case LieferscheinPruefungStatus.Mangel:
                    RbMangel.IsChecked = true;
                    break;
            }
        }

        private void UpdatePrimaryButtonState()
        {
            bool mangel = RbMangel.IsChecked == true;
            bool infoTextAvailable = !string.IsNullOrWhiteSpace(TextBoxInfoText.Text);
            // Blocks confirmation only for Mangel without non-whitespace text: Mangel with "  "
            // stays disabled, while Freigegeben with empty text is allowed.
            IsPrimaryButtonEnabled = !mangel || infoTextAvailable;
        }

        private void StatusChanged_Checked(object sender, RoutedEventArgs e)
        {
            UpdatePrimaryButtonState();
        }

        private void TextBoxInfoText_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePrimaryButtonState();
        }

        private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {

        }

        private void UebernehmenClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Falls back to NichtGeprueft when neither of the other two buttons is checked.
            LieferscheinPruefungStatus status = LieferscheinPruefungStatus.NichtGeprueft;
            string infoText;

            if (RbFreigegeben.IsChecked == true)
                status = LieferscheinPruefungStatus.Freigegeben;
            else if (RbMangel.IsChecked == true)
                status = LieferscheinPruefungStatus.Mangel;

            infoText = TextBoxInfoText.Text?.Trim() ?? string.Empty;

            // The trimmed text is compared with the loaded text, and SetLieferscheinStatus runs
            // only when status or text differs; otherwise nothing is written and StatusChanged
            // stays false.
            StatusChanged = (status != _orgStatus || infoText != _orgInfoText);

            if (StatusChanged)
            {
                _belegData.SetLieferscheinStatus(status, infoText, User);
            }
        }
    }

    public static class SetLieferscheinStatus
    {
        /// <summary>
        /// Because the property is static, it holds the result of the most recent call for every
        /// caller, and each call resets it first.
        /// </summary>
        public static bool StatusChanged { get; set; } = false;



        public static async Task<bool> SetLieferscheinStatusDialogAsync(this FrameworkElement element, BelegData belegData, string user)
        {
            // XamlRoot wird vom übergebenen Element (z.B. Page/Window Element) übernommen


            StatusChanged = false;
            SetLieferscheinStatusDialog dialog = new SetLieferscheinStatusDialog()
            {
                XamlRoot = element.XamlRoot,
                RequestedTheme = element.ActualTheme,
                User = user
            };
            dialog.BelegData = belegData;

            var result = await dialog.ShowAsync();
            StatusChanged = dialog.StatusChanged;

            // Returns true whenever the primary button closed the dialog, even without changes, so
            // callers read StatusChanged to know whether data was written.
            return result == ContentDialogResult.Primary;
        }
    }
}
