/*
 * Runs a login dialog that can also set a new password, switching between three modes held in
 * _state. The user is looked up when the name box loses focus (or through SetUserName), and that
 * lookup picks forced-new-password or normal mode; password edits then enable or disable the
 * primary button. On the primary click, the new-password modes first save the typed password
 * through the user service, and every mode then logs in. Setting args.Cancel keeps the dialog open
 * after a mismatch, a failed login or an exception, and also when a normal login was asked to
 * continue with a new password.
 */
using Autofac;
using SolmeRo.Common.Data.Types;
using SolmeRo.Common.Interfaces;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using Windows.System;

namespace SolmeRo.Common.Views.User
{
    public sealed partial class LoginDialog : ContentDialog
    {
        /// <summary>
        /// Normal asks for the current password. NewPassword follows a successful login with the
        /// checkbox ticked and locks the user name. ForceNewPassword is chosen when the loaded user
        /// is flagged for a change or has no stored hash or salt.
        /// </summary>
        private enum State
        {
            Normal,
            NewPassword,
            ForceNewPassword
        }

        private State _state;

        /// <summary>
        /// Each password box must hold at least this many characters before the primary button is
        /// enabled; a one-character entry leaves it disabled.
        /// </summary>
        private const int MIN_PASSWORD_LENGTH = 2;

        private readonly IUserService _userService;

        /// <summary>
        /// User record loaded for the typed name; it is null when the lookup found nothing, which
        /// keeps the primary button disabled.
        /// </summary>
        private Data.Types.User _user;

        public LoginDialog()
        {
            _userService = AppCommon.Container.Resolve<IUserService>();

            this.InitializeComponent();

            userNameTextBox.TextChanged += UserNameTextChanged;
            userNameTextBox.LostFocus += UserNameTextBox_OnLostFocus;
            userNameTextBox.KeyDown += UserNameTextBox_OnKeyDown;

            passwordTextBox.PasswordChanged += PasswordChanged;
            passwordTextBox2.PasswordChanged += PasswordChanged;

            // Sets the headers, visibility and checkbox to their normal-mode values before the
            // dialog is shown.
            SetNormalPasswordMode();
        }

        public void SetUserName(string userName)
        {
            userNameTextBox.Text = userName;
            if (!string.IsNullOrEmpty(userName))
            {
                // Runs the same lookup and mode choice as leaving the name box, so a prefilled
                // name already decides the mode; the handler does not read its arguments.
                UserNameTextBox_OnLostFocus(null, null);
            }
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The new-password modes need both boxes filled, while normal mode checks only the
            // first.
            if (_state == State.NewPassword || _state == State.ForceNewPassword)
            {
                HandleNewPasswordLoginButtonEnabled();
                return;
            }

            HandleLoginButtonEnabled();
        }

        private void UserNameTextChanged(object sender, TextChangedEventArgs e)
        {
            errorTextBlock.Text = string.Empty;
        }

        private void HandleLoginButtonEnabled()
        {
            errorTextBlock.Text = string.Empty;
            // Enabled only with a loaded user and a password of at least MIN_PASSWORD_LENGTH
            // characters.
            if (_user == null || passwordTextBox.Password.Length < MIN_PASSWORD_LENGTH)
            {
                IsPrimaryButtonEnabled = false;
                return;
            }

            IsPrimaryButtonEnabled = true;
        }

        private void HandleNewPasswordLoginButtonEnabled()
        {
            errorTextBlock.Text = string.Empty;
            if (_user == null)
            {
                IsPrimaryButtonEnabled = false;
                return;
            }

            if (passwordTextBox.Password.Length < MIN_PASSWORD_LENGTH)
            {
                IsPrimaryButtonEnabled = false;
                return;
            }

            if (passwordTextBox2.Password.Length < MIN_PASSWORD_LENGTH)
            {
                IsPrimaryButtonEnabled = false;
                return;
            }

            IsPrimaryButtonEnabled = true;
        }

        private void LoginClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            try
            {
                if (_state == State.ForceNewPassword || _state == State.NewPassword)
                {
                    // Mismatched entries keep the dialog open with an error, and nothing is saved.
                    if (!passwordTextBox.Password.Equals(passwordTextBox2.Password))
                    {
                        args.Cancel = true;
                        errorTextBlock.Text = "Die Passwörter sind nicht gleich!";
                        return;
                    }

                    // The force flag is cleared on the loaded user object before it is passed to
                    // SetPassword. The checkbox is unticked so the Normal branch below cannot
                    // switch modes again.
                    _user.ForceNewPassword = false;
                    _userService.SetPassword(_user, passwordTextBox.Password, true);
                    newPasswordCheckBox.IsChecked = false;
                }

                // In the new-password modes this logs in with the password just saved, since the
                // first box still holds it.
                var userName = userNameTextBox.Text;
                var password = passwordTextBox.Password;
                if (!_userService.Login(userName, password, out var message))
                {
                    args.Cancel = true;
                    errorTextBlock.Text = message;
                    return;
                }

                // After a successful normal login, a ticked checkbox switches to NewPassword mode
                // and cancels the close so the user can choose a new password. A null IsChecked
                // counts as unticked.
                if (_state == State.Normal)
                {
                    if (newPasswordCheckBox.IsChecked != null)
                    {
                        if (newPasswordCheckBox.IsChecked.Value)
                        {
                            SetNewPasswordMode();
                            args.Cancel = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception keeps the dialog open and shows its message instead of
                // propagating.
                args.Cancel = true;
                errorTextBlock.Text = "Unerwarteter Fehler:" + e.Message;
            }
        }

        /// <summary>
        /// Entered only after a successful login, so the name box is locked to the user who just
        /// logged in.
        /// </summary>
        private void SetNewPasswordMode()
        {
            _state = State.NewPassword;
            userNameTextBox.IsEnabled = false;

            passwordTextBox.Header = "Neues Passwort";
            passwordTextBox.Password = string.Empty;
            passwordTextBox2.Header = "Neues Passwort wiederholen";
            passwordTextBox2.Visibility = Visibility.Visible;
            newPasswordCheckBox.Visibility = Visibility.Collapsed;

            infoTextBlock.Text = "Bitte ein neues Passwort festlegen.";
            errorTextBlock.Text = string.Empty;

            Title = "Neues Passwort vergeben";
            PrimaryButtonText = "Speichern";
        }

        /// <summary>
        /// Unlike NewPassword, the name stays editable here, so a different user can still be
        /// typed.
        /// </summary>
        private void SetForceNewPasswordMode()
        {
            _state = State.ForceNewPassword;
            userNameTextBox.IsEnabled = true;

            passwordTextBox.Header = "Neues Passwort";
            passwordTextBox.Password = string.Empty;
            passwordTextBox2.Header = "Neues Passwort wiederholen";
            passwordTextBox2.Visibility = Visibility.Visible;
            newPasswordCheckBox.Visibility = Visibility.Collapsed;

            Title = "Neues Passwort vergeben";
            infoTextBlock.Text = "Sie müssen für ihren Benutzernamen ein neues Passwort festlegen.";
            errorTextBlock.Text = string.Empty;

            PrimaryButtonText = "Login";
        }

        /// <summary>
        /// Also empties the typed password, so a switch of mode never carries a password over.
        /// </summary>
        private void SetNormalPasswordMode()
        {
            _state = State.Normal;

            userNameTextBox.IsEnabled = true;

            passwordTextBox.Header = "Passwort";
            passwordTextBox.Password = string.Empty;
            passwordTextBox2.Visibility = Visibility.Collapsed;
            newPasswordCheckBox.Visibility = Visibility.Visible;

            newPasswordCheckBox.IsChecked = false;

            infoTextBlock.Text = string.Empty;
            errorTextBlock.Text = string.Empty;

            Title = "Benutzeranmeldung";
            PrimaryButtonText = "Login";
        }

        private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Cancelling in NewPassword returns to normal mode and keeps the dialog open; in the
            // other two modes the dialog closes.
            if (_state == State.NewPassword)
            {
                SetNormalPasswordMode();
                args.Cancel = true;
            }
        }

        private void UserNameTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var userName = userNameTextBox.Text;
            // The user is reloaded on every focus loss. An unknown name leaves the mode unchanged
            // and _user null, so the button is disabled.
            _user = _userService.Load(userName);
            if (_user != null)
            {
                if (_user.ForceNewPassword ||
                    string.IsNullOrEmpty(_user.PasswordHash) ||
                    string.IsNullOrEmpty(_user.PasswordSalt))
                {
                    SetForceNewPasswordMode();
                    // The mode setter has just emptied the first password box, so this check
                    // leaves the button disabled until a password is typed.
                    HandleLoginButtonEnabled();
                    return;
                }

                SetNormalPasswordMode();
            }

            HandleLoginButtonEnabled();
        }

        private void UserNameTextBox_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Enter moves focus to the password box, and marking the key handled stops it from
            // being processed further.
            if (e.Key == VirtualKey.Enter)
            {
                e.Handled = true;
                passwordTextBox.Focus(FocusState.Programmatic);
            }
        }
    }
}
