using Microsoft.UI.Xaml.Controls;
using SolmeRo.Common.Views.User;

namespace SolmeRo.Common.Views;

/// <summary>
/// The part of ModalView that needs a XAML page; it is built together with the pages.
/// </summary>
public static partial class ModalView
{
    static partial void CreateLoginDialog(string userName, string lastPw, ref ContentDialog? dialog)
    {
        var loginDialog = new LoginDialog();
        loginDialog.SetUserName(userName, lastPw);
        dialog = loginDialog;
    }
}
