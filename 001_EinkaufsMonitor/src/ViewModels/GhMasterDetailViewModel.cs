/*
 * Drives a master-detail screen for `Grosshaendler` records: it loads all records from the GH
 * service, wraps each in a view model and sorts them by `AdrKuerzel`. It adds records by
 * converting a supplier picked in the KWP selection dialog. It also tests the FTP or SFTP access
 * data of the selected record and shows the result in a dialog. `DataViewModels` and
 * `CurrentViewModel` come from the base class and are rebuilt or reset after each import.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.ViewModels.DataViewModels;
using EinkaufsMonitor.Views.Dialog;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using SolmeRo.Common.ViewModels;
using SolmeRo.Common.Views;
using Serilog;
using EinkaufsMonitorBL.Transfer.FTP;
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Helper;

namespace EinkaufsMonitor.ViewModels
{
    public partial class GhMasterDetailViewModel : MasterDetailViewModel<Grosshaendler, GhDataViewModel>
    {
        private readonly IGHService _ghService;
        private readonly IFTPService _ftpService;
        private readonly IKwpDataService _kwpDataService;

        public GhMasterDetailViewModel(IDataStorage dataStorage, IGHService ghService, IFTPService ftpService, IKwpDataService kwpDataService) : base(dataStorage)
        {
            _ghService = ghService;
            _ftpService = ftpService;
            _kwpDataService = kwpDataService;

            // The create and copy commands are hidden, so on this screen records are added through
            // the KWP import.
            CreateCommandVisible = false;
            CopyCommandVisible = false;
        }

        protected override bool AfterSave()
        {
            // Raises the service's change notification after every save so that listeners can
            // react to the new data; the method returns true whatever happens.
            _ghService.InvokeGHsChanged();
            return true;
        }

        protected override void GetFullItemsVMList()
        {
            // Replaces the whole collection with a new instance instead of changing the old one.
            // Sorting happens after mapping, so the order follows the view models' `AdrKuerzel`
            // values.
            DataViewModels = new ObservableCollection<GhDataViewModel>(_ghService.GetAllGhs().Select(GetVMFromModel).OrderBy(g => g.AdrKuerzel).ToList());
        }

        [RelayCommand]
        private async Task KWPImport()
        {
            try
            {
                // Auswahl-Dialog für die Lieferanten anzeigen.
                var kwpLieferant = await SelectLieferanten.SelectKwpLieferantDialogAsync(AppCommon.MainRoot);
                // A null result means the dialog produced no supplier, so nothing is imported.
                if (kwpLieferant == null)
                    return;

                // Rejects duplicates by exact, case-sensitive equality of `AdrKuerzel` against the
                // currently loaded list.
                if (DataViewModels.Any(l => l.AdrKuerzel == kwpLieferant.AdrKuerzel))
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", $"Der Lieferant {kwpLieferant.AdrKuerzel} ist bereits vorhanden.");
                    return;    
                }

                var gh = LieferantInfos.GetGhFromLieferantenInfo(kwpLieferant);
                _ghService.SaveGh(gh);

                // The selection is cleared before reloading, so it cannot keep pointing at a view
                // model from the replaced collection.
                CurrentViewModel = null;
                GetFullItemsVMList();
            }
            catch (Exception e)
            {
                // Failures are only logged; the user sees no message for them.
                Log.Error(e, "Fehler beim KWP-Lieferanten-Import.");
            }
        }

        [RelayCommand]
        private async Task TestFtp()
        {
            try
            {
                // The checks run in this order: selection, server, user, password. The first one
                // that fails shows its message and stops the test; an empty string counts as
                // missing.
                if (CurrentViewModel == null)
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Es ist kein Lieferant ausgewählt!");
                    return;
                }
                if (string.IsNullOrEmpty(CurrentViewModel.FTPServer))
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Es ist kein FTP-Server eingetragen!");
                    return;
                }
                if (string.IsNullOrEmpty(CurrentViewModel.FTPUser))
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Es ist kein FTP-User eingetragen!");
                    return;
                }
                if (string.IsNullOrEmpty(CurrentViewModel.FTPPassword))
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", "Es ist kein FTP-Passwort eingetragen!");
                    return;
                }

                // The selected record's model is passed as it is. The call reports success and
                // fills either the directory list or the error text and exception.
                var successfull = _ftpService.GetDirectories(CurrentViewModel.Model, out var errText, out var directories, out var exception);

                string title;
                string content;

                // With `SFTP` true, a successful test is titled "SFTP Verbindung OK" and a failed
                // one "Fehler bei SFTP Verbindung".
                var protocol = CurrentViewModel.SFTP ? "SFTP Verbindung" : "FTP Verbindung";
                if (successfull)
                {
                    title = protocol + " OK";
                    content = "Vorhandene Verzeichnisse:";
                    foreach (var directory in directories)
                    {
                        content = content + Environment.NewLine + directory;
                    }
                    content = content + Environment.NewLine + Environment.NewLine + "Bei geänderten Einstellungen bitte Speichern.";

                }
                else
                {
                    title = "Fehler bei " + protocol;
                    // An exception's extended message takes precedence over the plain error text.
                    if (exception != null)
                    {
                        content = ExHelper.GetExtendedMessage("", exception);
                    }
                    else
                    {
                        content = errText;
                    }
                }

                // A scrollable dialog is used because the content holds one line per directory.
                await ModalView.MessageScrollDialogAsync(AppCommon.MainRoot, title, content, "OK");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unerwarteter Fehler beim Testen einer FTP-Verbindung.");
            }
        }
    }
}
