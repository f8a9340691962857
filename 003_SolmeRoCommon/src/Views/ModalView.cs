using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SolmeRo.Common.Views.User;

namespace SolmeRo.Common.Views;

/// <summary>
/// Modal dialogs over the element's window (XamlRoot). The dialogs are built here in code; only
/// the login dialog is a page of its own (Views/User/LoginDialog).
/// </summary>
public static class ModalView
{
    /// <summary>
    /// Shows a message with one button that closes it.
    /// </summary>
    public static async Task MessageDialogAsync(FrameworkElement element, string title, string message, string buttonText = "Schließen")
    {
        var dialog = CreateDialog(element, title);
        dialog.Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap };
        dialog.CloseButtonText = buttonText;
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Like MessageDialogAsync, for long texts: the message scrolls and can be selected.
    /// </summary>
    public static async Task MessageScrollDialogAsync(FrameworkElement element, string title, string message, string buttonText)
    {
        var dialog = CreateDialog(element, title);
        dialog.Content = new ScrollViewer
        {
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true }
        };
        dialog.CloseButtonText = buttonText;
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Asks a question. closeButtonText is the confirming button (true), secondaryButtonText the
    /// refusing one (false), cancelButtonText the cancelling one (null, as is closing the dialog).
    /// An empty text leaves its button out. Without any button text the dialog offers "Ja" and
    /// "Nein", and "Nein" answers null like closing: the callers of that short form test HasValue.
    /// </summary>
    public static async Task<bool?> ConfirmationDialogAsync(FrameworkElement element, string title, string message = "", string closeButtonText = "", string secondaryButtonText = "", string cancelButtonText = "")
    {
        if (string.IsNullOrEmpty(closeButtonText))
        {
            closeButtonText = "Ja";
        }
        if (string.IsNullOrEmpty(secondaryButtonText) && string.IsNullOrEmpty(cancelButtonText))
        {
            cancelButtonText = "Nein";
        }

        var dialog = CreateDialog(element, title);
        dialog.Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap };
        dialog.PrimaryButtonText = closeButtonText;
        dialog.SecondaryButtonText = secondaryButtonText;
        dialog.CloseButtonText = cancelButtonText;
        dialog.DefaultButton = ContentDialogButton.Primary;

        var result = await dialog.ShowAsync();
        if (result == ContentDialogResult.Primary)
        {
            return true;
        }
        if (result == ContentDialogResult.Secondary)
        {
            return false;
        }
        return null;
    }

    /// <summary>
    /// Asks for one line of text, prefilled with defaultText. Returns null when cancelled.
    /// </summary>
    public static Task<string?> InputStringDialogAsync(FrameworkElement element, string title, string defaultText = "", string primaryButtonText = "OK", string closeButtonText = "Abbrechen")
    {
        return InputStringDialogAsync(element, title, string.Empty, defaultText, primaryButtonText, closeButtonText);
    }

    /// <summary>
    /// Asks for one line of text, with a hint above the input. Returns null when cancelled.
    /// </summary>
    public static async Task<string?> InputStringDialogAsync(FrameworkElement element, string title, string message, string defaultText, string primaryButtonText, string closeButtonText)
    {
        var textBox = new TextBox { Text = defaultText ?? string.Empty };
        var panel = new StackPanel { Spacing = 8 };
        if (!string.IsNullOrEmpty(message))
        {
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
        }
        panel.Children.Add(textBox);

        var dialog = CreateDialog(element, title);
        dialog.Content = panel;
        dialog.PrimaryButtonText = primaryButtonText;
        dialog.CloseButtonText = closeButtonText;
        dialog.DefaultButton = ContentDialogButton.Primary;

        var result = await dialog.ShowAsync();
        return result == ContentDialogResult.Primary ? textBox.Text : null;
    }

    /// <summary>
    /// Asks for a text of several lines. Returns null when cancelled.
    /// </summary>
    public static async Task<string?> InputTextDialogAsync(FrameworkElement element, string title)
    {
        var textBox = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 120 };

        var dialog = CreateDialog(element, title);
        dialog.Content = textBox;
        dialog.PrimaryButtonText = "OK";
        dialog.CloseButtonText = "Abbrechen";

        var result = await dialog.ShowAsync();
        return result == ContentDialogResult.Primary ? textBox.Text : null;
    }

    /// <summary>
    /// Tells the user that the licence is invalid or runs out soon.
    /// </summary>
    public static async Task LicenseExpireDialogAsync(FrameworkElement element, string message)
    {
        var dialog = CreateDialog(element, "Lizenz");
        dialog.Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap };
        dialog.CloseButtonText = "OK";
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Shows the login dialog with the user name (and a remembered password) filled in. Returns
    /// true when a user has logged in; the dialog stays open on a failed login.
    /// </summary>
    public static async Task<bool> LoginDialogAsync(FrameworkElement element, string userName, string lastPw = "")
    {
        var dialog = new LoginDialog();
        dialog.SetUserName(userName, lastPw);
        dialog.XamlRoot = element.XamlRoot;
        dialog.RequestedTheme = element.ActualTheme;

        var result = await dialog.ShowAsync();
        return result == ContentDialogResult.Primary;
    }

    /// <summary>
    /// XamlRoot must come from an element already in the visual tree, or ShowAsync fails.
    /// </summary>
    private static ContentDialog CreateDialog(FrameworkElement element, string title)
    {
        return new ContentDialog
        {
            XamlRoot = element.XamlRoot,
            RequestedTheme = element.ActualTheme,
            Title = title
        };
    }
}
