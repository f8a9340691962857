using CommunityToolkit.Mvvm.ComponentModel;
using SolmeRo.Common.Views;
using Microsoft.UI.Dispatching;
using Serilog;
using System;
using System.Threading.Tasks;
using Windows.UI.ViewManagement;

namespace SolmeRo.Common.ViewModels
{
    public class ViewModelBase
    {
        private readonly DispatcherQueue _dispatcherQueue;
        /// <summary>
        /// GetForCurrentThread returns the queue of the creating thread, so view models must be
        /// built on the UI thread for ToUiThread to work.
        /// </summary>
        public ViewModelBase()
        {
            _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
        }

        public virtual void NavigatedTo() { }
        public virtual void NavigatedFrom() { }

        /// <summary>
        /// Zeigt einen Bestätigungsdialog 
        /// </summary>
        /// <param name="title">Titel des Dialogs</param>
        /// <param name="message">Nachricht</param>
        /// <param name="yesButtonText">Text des Bestätigen-Buttons. Wird standardmäßig als "Ja" angezeigt</param>
        /// <param name="noButtonText">Text des Ablehnen-Buttons. Wird standardmäßig als "Nein" angezeigt</param>
        /// <param name="cancelButtonText">Text des Abbrechen-Buttons. Wird standardmäßig nicht angezeigt</param>
        /// <returns>Bool wenn Ablehnen oder Annehenen, null bei Abbrechen</returns>
        public async Task<bool?> ShowConfirmationDialog(string title, string message, string yesButtonText = "", string noButtonText = "", string cancelButtonText = "")
        {
            return await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, title, message, yesButtonText, noButtonText, cancelButtonText);
        }

        /// <summary>
        /// Zeigt einen normalen Message Dialog
        /// </summary>
        /// <param name="title">Titel</param>
        /// <param name="message">Nachricht</param>
        /// <param name="buttonText">Text des Buttons. Wird standardmäßig als "Schließen" angezeigt</param>
        public async Task ShowMessage(string title, string message, string buttonText = "Schließen")
        {
            await ModalView.MessageDialogAsync(AppCommon.MainRoot, title, message, buttonText);
        }

        /// <summary>
        /// TryEnqueue reports a failed enqueue through its return value, which is ignored here. The
        /// catch only logs exceptions and never rethrows them.
        /// </summary>
        public void ToUiThread(Action action)
        {
            try
            {
                _dispatcherQueue.TryEnqueue(new DispatcherQueueHandler(action));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Übergeben an den UI-Thread.");
            }
        }
    }
}
