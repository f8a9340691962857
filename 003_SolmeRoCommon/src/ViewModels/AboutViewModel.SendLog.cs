using CommunityToolkit.Mvvm.Input;
using SolmeRo.Common.Views.Dialogs;
using SolmeRo.CommonBL.Services;
using Serilog;
using System;
using System.Threading.Tasks;

namespace SolmeRo.Common.ViewModels
{
    /// <summary>
    /// SendLog shows the SendLogDialog page (through SendLogFilesDialog), so this file is built with
    /// the XAML pages; the page binds SendLogCommand. Moved here unchanged from AboutViewModel.cs.
    /// </summary>
    public partial class AboutViewModel
    {
        [RelayCommand]
        private async Task SendLog()
        {
            try
            {
                var eMail1 = _settingsService.GetValue(SettingDefinitions.SupportMail, "");
                var eMail2 = _settingsService.GetValue(SettingDefinitions.SupportMail2, "");

                // Selections are stored as strings. By default the first address is selected and
                // the second is not; the comparison below ignores case.
                var eMail1Selected = _localSettingsService.GetValue(SendLogEmail1Setting, "true");
                var eMail2Selected = _localSettingsService.GetValue(SendLogEmail2Setting, "false");

                SendLogFilesDialog.EMail1 = eMail1;
                SendLogFilesDialog.EMail2 = eMail2;
                SendLogFilesDialog.EMail1Selected = eMail1Selected.ToLower() == "true";
                SendLogFilesDialog.EMail2Selected = eMail2Selected.ToLower() == "true";
                SendLogFilesDialog.Betreff = $"Log-Dateien {AppName} {LicenseCompany} {DateTime.Now:yyyy_MM_dd}";

                if (!await SendLogFilesDialog.ShowSendLogFilesDialog(AppCommon.MainRoot))
                {
                    return;
                }

                // The choices are saved before sending, so they are kept even if sending fails.
                _localSettingsService.SetBoolValue(SendLogEmail1Setting, SendLogFilesDialog.EMail1Selected);
                _localSettingsService.SetBoolValue(SendLogEmail2Setting, SendLogFilesDialog.EMail2Selected);

                // A blanked address makes SendServiceMail skip that receiver and report success.
                if (!SendLogFilesDialog.EMail1Selected)
                {
                    eMail1 = string.Empty;
                }

                if (!SendLogFilesDialog.EMail2Selected)
                {
                    eMail2 = string.Empty;
                }

                Log.Information("Aktuelle Log-Dateien werden per E-Mail verschickt!");

                // On failure this returns an empty list, so the mails are then sent without
                // attachments.
                var zipFilePathes = GetZipFilesPathes();
                var success = true;

                if (!SendServiceMail(zipFilePathes.ToArray(), eMail1, SendLogFilesDialog.Betreff, SendLogFilesDialog.Text))
                {
                    await ShowMessage("Fehler", "Die aktuellen Log-Dateien konnten nicht an " + eMail1 + " versendet werden!", "Schließen");
                    success = false;
                }

                if (!SendServiceMail(zipFilePathes.ToArray(), eMail2, SendLogFilesDialog.Betreff, SendLogFilesDialog.Text))
                {
                    await ShowMessage("Fehler", "Die aktuellen Log-Dateien konnten nicht an " + eMail2 + " versendet werden!", "Schließen");
                    success = false;
                }

                // The success message appears only if neither send failed.
                if (success)
                {
                    await ShowMessage("Versendet", "Die aktuellen Log-Dateien wurden erfolgreich versendet.", "Schließen");
                }

                // The zips are deleted only after both sends. An exception before this point
                // leaves them in the temp folder.
                DeleteZipFiles(zipFilePathes);
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler beim Versenden der Log-Dateien.");
            }
        }
    }
}
