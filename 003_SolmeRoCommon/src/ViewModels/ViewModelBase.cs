/*
 * Base for view models that shows modal message and confirmation dialogs on the app's main root
 * and posts work to the dispatcher queue captured at construction. NavigatedTo and NavigatedFrom
 * are empty hooks for subclasses to override.
 */
using System;
using System.Threading.Tasks;
using SolmeRo.Common.Views;
using Microsoft.UI.Dispatching;
using Serilog;

namespace SolmeRo.Common.ViewModels;

/// <summary>
///     ViewModel Basisklasse.
/// </summary>
public class ViewModelBase
{
    private readonly DispatcherQueue _dispatcherQueue;

    public ViewModelBase()
    {
        // Takes the queue of the constructing thread, so instances must be created on the UI
        // thread for ToUiThread to reach it.
        _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    }

    public virtual void NavigatedFrom()
    {
    }

    public virtual void NavigatedTo()
    {
    }

    /// <summary>
    ///     Dialog zur Bestätigung. null -> Cancel
    /// </summary>
    public async Task<bool?> ShowConfirmationDialog(string title, string message, string yesButtonText = "", string noButtonText = "", string cancelButtonText = "")
    {
        return await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, title, message, yesButtonText, noButtonText, cancelButtonText);
    }

    /// <summary>
    ///     Dialog zur Anzeige einer Meldung
    /// </summary>
    public async Task ShowMessage(string title, string message, string buttonText = "Schließen")
    {
        await ModalView.MessageDialogAsync(AppCommon.MainRoot, title, message, buttonText);
    }

    /// <summary>
    ///     Die Action im UI-Thread ausführen.
    /// </summary>
    public void ToUiThread(Action action)
    {
        try
        {
            // Queues the action to run later and returns without waiting for it. An exception
            // while queuing is logged and not rethrown.
            _dispatcherQueue.TryEnqueue(action.Invoke);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Übergeben an den UI-Thread.");
        }
    }
}
