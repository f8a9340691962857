/*
 * Sends asynchronous user messages at four levels and shows confirmation prompts. The three-button
 * ConfirmAsync returns a nullable bool, giving a third outcome beyond true and false.
 */
using System.Threading.Tasks;

namespace SolmeRo.CommonBL.Services
{
    public enum NotificationLevel
    {
        Info,
        Success,
        Warning,
        Error
    }

    public interface IUserNotificationService
    {
        Task NotifyAsync(NotificationLevel level, string title, string message);

        Task<bool> ConfirmAsync(string title, string message);

        Task<bool?> ConfirmAsync(string title, string message, string yesButtonText, string noButtonText, string cancelButtonText);
    }
}
