/*
 * Static extension helper that opens SendLogDialog in the calling element's XamlRoot with that
 * element's theme. The dialog is filled from static properties, and the user's edits are written
 * back to them only when the primary button closes it. Because the values live in statics, they
 * carry over from one call to the next for the whole process. EMail1 and EMail2 are passed in but
 * never written back.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;


namespace SolmeRo.Common.Views.Dialogs
{
    public static class SendLogFilesDialog
    {
        public static string? Text { get; set; }
        public static string? Betreff { get; set; }
        public static string? EMail1 { get; set; }
        public static string? EMail2 { get; set; }
        public static bool EMail1Selected { get; set; }
        public static bool EMail2Selected { get; set; }

        public static async Task<bool> ShowSendLogFilesDialog(this Microsoft.UI.Xaml.FrameworkElement element)
        {
            SendLogDialog dialog = new SendLogDialog
            {
                XamlRoot = element.XamlRoot,
                RequestedTheme = element.ActualTheme
            };
            dialog.Text = Text;
            dialog.Betreff = Betreff;
            dialog.EMail1 = EMail1;
            dialog.EMail2 = EMail2;
            dialog.EMail1Selected = EMail1Selected;
            dialog.EMail2Selected = EMail2Selected;

            ContentDialogResult result = await dialog.ShowAsync();
            // Cancel, or any other way of closing, leaves the stored values unchanged.
            if(result == ContentDialogResult.Primary)
            {
                Text = dialog.Text;
                Betreff = dialog.Betreff;
                EMail1Selected = dialog.EMail1Selected;
                EMail2Selected = dialog.EMail2Selected;
            }

            // True tells the caller that the stored values now hold the confirmed input.
            return result == ContentDialogResult.Primary;
        }
    }
}
