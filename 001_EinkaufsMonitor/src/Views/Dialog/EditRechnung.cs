using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitor.Views.Dialog
{
    /// <summary>
    /// Shows the EditRechnungDialog for an invoice; "Übernehmen" writes the boxes back into it.
    /// </summary>
    public static class EditRechnung
    {
        public static async Task<bool> EditRechnungDialogAsync(this FrameworkElement element, BelegData belegData)
        {
            var dialog = new EditRechnungDialog
            {
                XamlRoot = element.XamlRoot,
                RequestedTheme = element.ActualTheme
            };
            dialog.BelegData = belegData;

            var result = await dialog.ShowAsync();
            // Only the primary button ("Übernehmen") counts as confirmed.
            return result == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary;
        }
    }
}
