using SolmeRo.Common;
using SolmeRo.Common.Views;
using SolmeRo.CommonBL.Services;

namespace SolmeRo.CommonWinUI3.Services;

/// <summary>
/// Shows the business logic's notifications and questions as modal dialogs over the main window.
/// </summary>
public class WinUI3UserNotificationService : IUserNotificationService
{
    public async Task NotifyAsync(NotificationLevel level, string title, string message)
    {
        await ModalView.MessageDialogAsync(AppCommon.MainRoot, title, message);
    }

    /// <summary>
    /// Closing the dialog without an answer counts as no.
    /// </summary>
    public async Task<bool> ConfirmAsync(string title, string message)
    {
        return await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, title, message) ?? false;
    }

    public async Task<bool?> ConfirmAsync(string title, string message, string yesButtonText, string noButtonText, string cancelButtonText)
    {
        return await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, title, message, yesButtonText, noButtonText, cancelButtonText);
    }
}
