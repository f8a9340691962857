/*
 * Extension method that shows SetRechnungStatusDialog for one Beleg and user, then reports through
 * static flags which statuses the dialog changed. Callers await the call and read
 * FachlichStatusChanged and SachlichStatusChanged afterwards. Because the flags are static and
 * shared, a second call made before they are read overwrites them.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.CommonBL.Data.Types;

namespace EinkaufsMonitor.Views.Dialog
{
    public static class SetRechnungStatus
    {
        public static bool FachlichStatusChanged { get; set; }
        public static bool SachlichStatusChanged { get; set; }
        /// <summary>
        /// Set by the caller when the ERB Info1-5 texts may be edited (KTR_Option7); the dialog has
        /// no Info1-5 fields yet, so Info1_5_Changed stays false.
        /// </summary>
        public static bool Info1_5_Active { get; set; }
        public static bool Info1_5_Changed { get; set; }


        public static async Task<bool> SetRechnungStatusDialogAsync(this FrameworkElement element, BelegData belegData,
              User user)
        {
            // Reset first so that values from an earlier call do not remain if showing the dialog
            // throws.
            FachlichStatusChanged = false;
            SachlichStatusChanged = false;
            Info1_5_Changed = false;
            var dialog = new SetRechnungStatusDialog
            {
                XamlRoot = element.XamlRoot,
                RequestedTheme = element.ActualTheme,
                User = user
            };
            dialog.BelegData = belegData;

            var result = await dialog.ShowAsync();
            // Copied whichever button closed the dialog, so a flag can be true while the method
            // returns false.
            FachlichStatusChanged = dialog.FachlichStatusChanged;
            SachlichStatusChanged = dialog.SachlichStatusChanged;
            // Returns true only for the primary button; the secondary or close button, or
            // dismissing with Escape, gives false.
            return result == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary;

        }





    }
}
