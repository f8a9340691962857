/*
 * Shows a login dialog that checks a user name and password through IUserService and can also set
 * a new password. When the user name box loses focus, the user is loaded, and a user who must set
 * a new password or has no hash or salt is put into the forced mode. The _state field decides
 * which enable check the password boxes use and whether LoginClick sets a password before logging
 * in. A successful login stores the save-password choice, the user name and, if chosen, the
 * password in local settings. In normal mode with the new-password box checked, the dialog stays
 * open after login and asks for a new password.
 */
using System;


using SolmeRo.CommonBL.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Autofac;
using Windows.System;


#pragma warning disable CS1591 // Fehlendes XML-Kommentar für öffentlich sichtbaren Typ oder Member

namespace SolmeRo.Common.Views.User;

public sealed partial class LoginDialog : ContentDialog
{
  private readonly IUserService _userService;
  private readonly ILocalSettingsService _localSettingsService;
  /// <summary>
  /// Decides which enable check PasswordChanged runs and whether LoginClick sets a password first;
  /// only the three Set...Mode methods change it.
  /// </summary>
  private State _state;
  /// <summary>
  /// Set by UserNameTextBox_OnLostFocus; it stays null for an unknown name, which keeps the primary
  /// button disabled in every mode.
  /// </summary>
  private SolmeRo.CommonBL.Data.Types.User? _user;
  /// <summary>
  /// Passwords shorter than this disable the primary button: "a" disables it, "ab" enables it.
  /// </summary>
  private const int MIN_PASSWORD_LENGTH = 2;

  /// <summary>
  /// Current state of the dialog.
  /// </summary>
  private enum State
  {
    /// <summary>
    /// Normal is a plain login, NewPassword follows a successful login with the new-password box
    /// checked, and ForceNewPassword is entered when the loaded user has to set a password before
    /// logging in.
    /// </summary>
    Normal,
    NewPassword,
    ForceNewPassword
  };

  public LoginDialog()
  {
    _userService = AppCommon.Container.Resolve<IUserService>();
    _localSettingsService = AppCommon.Container.Resolve<ILocalSettingsService>();
    // Read before InitializeComponent and applied to the check box once the controls exist.
    var save = _localSettingsService.GetBoolValue("LoginDlg_savePassword");
    this.InitializeComponent();
    userNameTextBox.TextChanged += UserNameTextChanged;
    userNameTextBox.LostFocus += UserNameTextBox_OnLostFocus;
    userNameTextBox.KeyDown += UserNameTextBox_OnKeyDown;
    passwordTextBox.PasswordChanged += PasswordChanged;
    passwordTextBox2.PasswordChanged += PasswordChanged;
    savePasswordCheckBox.IsChecked = save;
    // Starts in Normal mode, which also sets the title, the button text and the hidden second
    // password box.
    SetNormalPasswordMode();
  }


  /// <summary>
  /// Setzt den Namen in die Textbox.
  /// </summary>
  public void SetUserName(string userName, string? lastPw)
  {
    userNameTextBox.Text = userName;
    // Runs the same loading as leaving the name box, so _user and the mode are set before the
    // stored password is filled in.
    if (!string.IsNullOrEmpty(userName))
      UserNameTextBox_OnLostFocus(null, null);
    // A stored password is filled in only when one exists, and the button state is then recomputed
    // against the loaded user.
    if (!string.IsNullOrEmpty(lastPw))
    {
      passwordTextBox.Password = lastPw;
      HandleLoginButtonEnabled();
    }
  }

  private void PasswordChanged(object sender, RoutedEventArgs e)
  {
    // Both password boxes share this handler, and in both new-password modes each box must reach
    // the minimum length.
    if (_state == State.NewPassword || _state == State.ForceNewPassword)
    {
      HandleNewPasswordLoginButtonEnabled();
    }
    else
    {
      HandleLoginButtonEnabled();
    }
  }

  private void UserNameTextChanged(object sender, TextChangedEventArgs e)
  {
    errorTextBlock.Text = string.Empty;
  }

  /// <summary>
  /// Setzt den Login-Button enable oder disable und
  /// löscht die Fehleranzeige, Modus normaler Login.
  /// </summary>
  /// <returns></returns>
  private void HandleLoginButtonEnabled()
  {
    // Fehler löschen.
    errorTextBlock.Text = string.Empty;
    // The button is enabled only for a loaded user and a password of at least MIN_PASSWORD_LENGTH
    // characters.
    if (_user is null || passwordTextBox.Password.Length < MIN_PASSWORD_LENGTH)
      IsPrimaryButtonEnabled = false;
    else
      IsPrimaryButtonEnabled = true;
  }

  /// <summary>
  /// Setzt den Login-Button enable oder disable ,
  /// löscht die Fehleranzeige , Modus neuer Passwort.
  /// </summary>
  /// <returns></returns>
  private void HandleNewPasswordLoginButtonEnabled()
  {
    // Fehler löschen.
    errorTextBlock.Text = string.Empty;
    if (_user is null)
    {
      IsPrimaryButtonEnabled = false;
      return;
    }
    
    if (passwordTextBox.Password.Length < MIN_PASSWORD_LENGTH)
    {
      IsPrimaryButtonEnabled = false;
      return;
    }
    
    // The second box is shown only in the new-password modes; here only its length is checked, and
    // whether the two entries match is checked on click.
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
      // Wenn neues Passwort angefordert wird, das neue Passwort setzen.
      if (_state == State.ForceNewPassword || _state == State.NewPassword)
      {
        // Wenn die Passworte nicht gleich sind, Eingabe bestätigen lassen.
        if (!passwordTextBox.Password.Equals(passwordTextBox2.Password))
        {
          // Cancel keeps the dialog open so the repeated password can be corrected.
          args.Cancel = true;
          errorTextBlock.Text = "Die Passwörter sind nicht gleich!";
          return;
        }
        // Flag zum Vergeben eines Neuen Passwortes muss zurückgesetzt werden
        _user!.ForceNewPassword = false;
        // The new password is saved first, and the login below then uses this same new password
        // from passwordTextBox.
        _userService.SetPassword(_user, passwordTextBox.Password, true);
        newPasswordCheckBox.IsChecked = false;
      }
      var user = userNameTextBox.Text;
      var plainPassword = passwordTextBox.Password;

      if (!_userService.Login(user, plainPassword, out var fault))
      {
        args.Cancel = true;
        errorTextBlock.Text = fault;
        return;
      }

      // A null IsChecked counts as not saving.
      var isSave = savePasswordCheckBox.IsChecked is not null && savePasswordCheckBox.IsChecked.Value;
      _localSettingsService.SetBoolValue("LoginDlg_savePassword", isSave);

      // If saving is off, the stored value is overwritten with an empty string, so no earlier
      // password remains.
      if (isSave)
        _localSettingsService.SetScambledValue("login_last_hash", plainPassword);
      else
        _localSettingsService.SetScambledValue("login_last_hash", string.Empty);
      
      _localSettingsService.SetValue("login_last_user", user);

      // Wenn in Normal-Mode der Schalter: neues Passowrt, ist .
      if (_state != State.Normal || newPasswordCheckBox.IsChecked is null || !newPasswordCheckBox.IsChecked.Value)
        return;
     
      // Mode neuen Passwort setzen. und Login-Dialog offen lassen.
      SetNewPasswordMode();
      // Cancelling after a successful login keeps the dialog open; pressing "Speichern" then runs
      // the new-password branch above and logs in again.
      args.Cancel = true;
    }
    catch (Exception e)
    {
      // Any exception is shown in the error text, and the dialog stays open.
      args.Cancel = true;
      errorTextBlock.Text = $"Unerwarteter Fehler:{e.Message}";
    }
  }

  private void SetNewPasswordMode()
  {
    _state = State.NewPassword;
    // The name box is locked because the new password is for the user who has just logged in.
    userNameTextBox.IsEnabled = false;
    passwordTextBox.Header = "Neues Passwort";
    passwordTextBox.Password = string.Empty;
    passwordTextBox2.Header =  "Neues Passwort wiederholen";
    passwordTextBox2.Visibility = Visibility.Visible;
    newPasswordCheckBox.Visibility = Visibility.Collapsed;
    infoTextBlock.Text = "Bitte ein neues Passwort festlegen.";
    errorTextBlock.Text = string.Empty;
    Title = "Neues Passwort vergeben";
    PrimaryButtonText = "Speichern";
  }

  private void SetForceNewPasswordMode()
  {
    _state = State.ForceNewPassword;
    // Unlike NewPassword, the name stays editable, and the button keeps the text "Login" because a
    // login follows the password change.
    userNameTextBox.IsEnabled = true;
    passwordTextBox.Header = "Neues Passwort";
    passwordTextBox.Password = string.Empty;
    passwordTextBox2.Header =  "Neues Passwort wiederholen";
    passwordTextBox2.Visibility = Visibility.Visible;
    newPasswordCheckBox.Visibility = Visibility.Collapsed;
    Title = "Neues Passwort vergeben";
    infoTextBlock.Text = "Sie müssen für ihren Benutzernamen ein neues Passwort festlegen.";
    errorTextBlock.Text = string.Empty;
    PrimaryButtonText = "Login";
  }

  private void SetNormalPasswordMode()
  {
    _state = State.Normal;
    userNameTextBox.IsEnabled = true;
    passwordTextBox.Header = "Passwort";
    passwordTextBox2.Visibility = Visibility.Collapsed;
    newPasswordCheckBox.Visibility = Visibility.Visible;
    // Unchecking it here stops a return from NewPassword from going back into that mode on the
    // next login.
    newPasswordCheckBox.IsChecked = false;
    infoTextBlock.Text = string.Empty;
    errorTextBlock.Text = string.Empty;
    Title = "Benutzeranmeldung";
    PrimaryButtonText = "Login";
  }

  /// <summary>
  /// Only in NewPassword mode does Cancel go back to normal mode and keep the dialog open; in the
  /// other modes the dialog closes.
  /// </summary>
  private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
  {
    // Wenn im Sonderfall, das Passwort neue gesetzt wird,
    // wird der Dialog nicht geschlossen then wird der Normal Mode gesetzt.
    if (_state != State.NewPassword)
      return;
    SetNormalPasswordMode();
    args.Cancel = true;
  }

  private void UserNameTextBox_OnLostFocus(object? sender, RoutedEventArgs? e)
  {
    // Lade "User" mit dem vorgegebenen Namen aus der Datenbank
    // und handhabe das Erfordernis, ein neueres PW festzulegen.
    var user = userNameTextBox.Text;
    if (string.IsNullOrEmpty(user))
      return;

    // If Load returns null, the mode is not changed and the button stays disabled.
    _user = _userService.Load(user);

    if (_user is not null)
    {
      // A missing hash or salt is treated the same as the ForceNewPassword flag.
      if ((_user.ForceNewPassword) || string.IsNullOrEmpty(_user.PasswordHash)||
          string.IsNullOrEmpty(_user.PasswordSalt))
      {
        SetForceNewPasswordMode();
        // SetForceNewPasswordMode has just cleared the password, so the button stays disabled
        // until typing runs the new-password check.
        HandleLoginButtonEnabled();
        return;
      }
      SetNormalPasswordMode();
    }
    HandleLoginButtonEnabled();
  }

  private void UserNameTextBox_OnKeyDown(object sender, KeyRoutedEventArgs e)
  {
    // Wenn user fertig ist, den Cursor im UI-Thread ins Passwordfeld setzen
    if (e.Key != VirtualKey.Enter || !string.IsNullOrEmpty(passwordTextBox.Password))
      return;
    passwordTextBox.Focus(FocusState.Programmatic);
    e.Handled = true;
  }
}
