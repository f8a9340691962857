using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.ViewModels.Data;
using SolmeRo.Common.Data.Types;
using SolmeRo.Common.Miscellaneous;
using EinkaufsMonitor.ViewModels.Dialog;

namespace EinkaufsMonitor.Views.Dialog
{
    /// <summary>
    /// The flags are static, so they hold the outcome of the most recent dialog only and are shared
    /// by all callers.
    /// </summary>
    public static class SetRechnungStatus
    {
        public static bool FachlichStatusChanged { get; set; }
        public static bool SachlichStatusChanged { get; set; }


        public static async Task<bool> SetRechnungStatusDialogAsync(this FrameworkElement element, BelegData belegData,
              User user)
        {
            // Reset before showing, so a caller never reads flags left from an earlier invoice.
            FachlichStatusChanged = false;
            SachlichStatusChanged = false;
            var dialog = new SetRechnungStatusDialog
            {
                XamlRoot = element.XamlRoot,
                RequestedTheme = element.ActualTheme,
                User = user
            };
            dialog.BelegData = belegData;

            var result = await dialog.ShowAsync();
            FachlichStatusChanged = dialog.FachlichStatusChanged;
            SachlichStatusChanged = dialog.SachlichStatusChanged;
            // Only the primary button counts as confirmed; the flags are copied whatever button
            // closed the dialog.
            return result == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary;

        }





    }
}
