/*
 * Drives the user administration screen. It builds the sorted list of user view models, stops
 * create, copy and save when a user name is taken or the licensed number of active users is
 * reached, and keeps role selection and edit flags in step with the selected user. The base
 * master-detail class calls the Before, After and On hooks, and a before-hook stops the action by
 * returning false. SelectedUserRoles is the editable role list: it is loaded from the selected
 * user whenever the selection changes and written back into that user just before saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SolmeRo.Common.ViewModels.Data;
using SolmeRo.Common.Views;
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Services.License;

#nullable disable warnings
namespace SolmeRo.Common.ViewModels;

/// <summary>
///     Enthält die Logik für die Übersicht der Benutzerdaten und -Rechte.
/// </summary>
internal partial class UserMasterDetailViewModel : MasterDetailViewModel<User, UserViewModel>
{
    /// <summary>
    /// Recomputed on every selection change. It is false when nothing is selected or when the
    /// selected user is the only admin, so the last admin cannot be deleted.
    /// </summary>
    private bool _currentViewModelDeleteAllowed = true;
    /// <summary>
    /// Bound flag that is false only for the user named admin, in any casing, and is set in
    /// AfterCurrentViewModelChanged.
    /// </summary>
    [ObservableProperty] private bool _activeChangeable = true;
    private readonly IUserService _userService;
    private readonly ILicenseService _licenseService;

    /// <summary>
    /// Raised on each selection change with the selected user's roles, before SelectedUserRoles is
    /// replaced.
    /// </summary>
    public event EventHandler<UserRolesSelectionChangedEventArgs> UserRolesSelectionChanged;

    [ObservableProperty] private List<string> userRoles;
    [ObservableProperty] private List<string> selectedUserRoles;
    [ObservableProperty] private bool canChangeOneTimePasswordStatus;

    /// <summary>
    ///     Konstruktor
    /// </summary>
    /// <param name="dataStorage">Datenspeicher</param>
    /// <param name="userService"></param>
    /// <param name="licenseService"></param>
    public UserMasterDetailViewModel(IDataStorage dataStorage, IUserService userService, ILicenseService licenseService) : base(dataStorage)
    {
        _userService = userService;
        _licenseService = licenseService;
        UserRoles = _userService.GetUserRoles();
        SelectedUserRoles = new List<string>();
    }

    /// <summary>
    ///     Gibt zurück, ob die Lösch-Aktion für den aktuellen Eintrag erlaubt ist.
    /// </summary>
    protected override bool CurrentViewModelDeleteAllowed => _currentViewModelDeleteAllowed;

    /// <summary>
    ///     Initialisiert <see cref="MasterDetailViewModel{T,TVm}.ViewModels" />.
    /// </summary>
    protected override void GetFullItemsVMList()
    {
        // Sort order puts admins first, then active before inactive users, then last name
        // ascending. For example, an inactive admin still comes before an active non-admin.
        var userList = new ObservableCollection<UserViewModel>(
            _userService
                .GetAllUser()
                .OrderByDescending(u => u.IsAdmin)
                .ThenByDescending(u => u.Active)
                .ThenBy(u => u.LastName)
                .ToList()
                .Select(GetVMFromModel)
                .ToList());
        DataViewModels = userList;
    }

    /// <summary>
    /// Returns false to stop the save. The user name check runs in Create, Edit and Copy modes,
    /// because the three modes are grouped in the pattern before the &amp;&amp; is applied.
    /// </summary>
    protected override async Task<bool> BeforeSave()
    {
        // Uniqueness is checked in insert, edit and copy mode.
        if (Mode is VMMode.Create or VMMode.Edit or VMMode.Copy && !_userService.IsUniqueUserName(CurrentViewModel.Model.UserName))
        {
            await ShowMessage("Fehler", "Der Benutzername ist bereits vergeben.", "Schließen");
            return false;
        }

        // Trial licences skip the user limit. The count leaves out the built-in admin and the user
        // being saved, compared case-insensitively, so an already active user is not counted
        // twice. With a licence Count of 5 and 5 other active users, saving an active user is
        // refused; with 4 it passes. Saving an inactive user is not blocked here.
        if (_licenseService.Type != "Trial")
        {
            var activeUserCount = _userService
                .GetAllUser()
                .Where(u =>
                    u.Active &&
                    u.UserName.ToLower() != "admin" &&
                    u.UserName.ToLower() != CurrentViewModel.Model.UserName.ToLower()
                )
                .ToList()
                .Count;
            var userCount = _licenseService.Count;
            if (CurrentViewModel.Model.Active && activeUserCount >= userCount)
            {
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", $"Die maximale Benutzeranzahl für die Lizenz ({userCount}) ist bereits erreicht.\r\n" +
                                                                                 "Sie können keinen weiteren Benutzer aktivieren.\r\n" +
                                                                                 "Für eine erweiterte Lizenz kontaktieren Sie bitte Ihren zuständigen Vertriebspartner.");
                return false;
            }
        }

        // Copies the selected roles into the user's view model as a new list, and only after every
        // check has passed.
        CurrentViewModel.UserRoles = SelectedUserRoles.ToList();
        return true;
    }

    /// <summary>
    /// Reloads the logged-in user when they saved their own record, so their profile shows the
    /// saved values.
    /// </summary>
    protected override bool AfterSave()
    {
        // auch das Profil des aktuellen Users ändern.
        if (_userService.CurrentUser.ID == CurrentViewModel.Model.ID)
            _userService.ReloadCurrentUser();

        return true;
    }

    /// <summary>
    /// New users start active and must set a new password. The one-time password flag stays locked
    /// until the record is edited, and validation runs at once so missing fields show immediately.
    /// </summary>
    protected override void OnCreated()
    {
        CurrentViewModel.Model.Active = true;
        // Raises a change notification for the name Model on this master-detail view model itself.
        OnPropertyChanged("Model");
        CurrentViewModel.ForceNewPassword = true;
        CanChangeOneTimePasswordStatus = false;
        CurrentViewModel.Validate();
    }

    protected override void OnCopied()
    {
        CurrentViewModel.Model.Active = true;
        // A copy must not take over the source user's password, so hash and salt are cleared and a
        // new password is forced.
        CurrentViewModel.Model.PasswordHash = string.Empty;
        CurrentViewModel.Model.PasswordSalt = string.Empty;
        CurrentViewModel.ForceNewPassword = true;
        CanChangeOneTimePasswordStatus = false;
    }

    protected override void OnEdit()
    {
        CanChangeOneTimePasswordStatus = true;
    }

    /// <summary>
    /// Create and copy are both refused when the licence limit of active users has already been
    /// reached.
    /// </summary>
    protected override async Task<bool> BeforeCreateAsync()
    {
        return await CheckUserCount();
    }

    protected override async Task<bool> BeforeCopyAsync()
    {
        return await CheckUserCount();
    }

    protected override void AfterOnCurrentViewModelChanging()
    {
    }

    protected override void AfterCurrentViewModelChanged(UserViewModel value)
    {
        // Computed before the null check so that deletion is also disabled when nothing is
        // selected; the same value decides whether the user may be deactivated.
        _currentViewModelDeleteAllowed = value?.Model != null && !_userService.IsSingleAdmin(value.Model);
        if (value == null)
            return;
        value.CanDisableUser = _currentViewModelDeleteAllowed;

        UserRolesSelectionChanged?.Invoke(this, new UserRolesSelectionChangedEventArgs
        {
            SelectedUserRoles = value.UserRoles
        });
        SelectedUserRoles = value.UserRoles;

        ActiveChangeable = value?.Model?.UserName?.ToLower() != "admin";
    }

    /// <summary>
    /// Unlike the check in BeforeSave, this counts every active user except admin, because the new
    /// record does not exist yet. With a licence Count of 3, three active non-admin users lead to a
    /// refusal and two allow it.
    /// </summary>
    private async Task<bool> CheckUserCount()
    {
        if (_licenseService.Type != "Trial")
        {
            var activeUserCount = _userService
                .GetAllUser()
                .Where(u => u.Active && u.UserName.ToLower() != "admin")
                .ToList()
                .Count;
            var userCount = _licenseService.Count;
            if (activeUserCount >= userCount)
            {
                await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Benutzer anlegen", $"Die maximale Benutzeranzahl für die Lizenz ({userCount}) ist bereits erreicht.\r\n" +
                                                                                           "Sie können keinen weiteren Benutzer anlegen.\r\n" +
                                                                                           "Für eine erweiterte Lizenz kontaktieren Sie bitte Ihren zuständigen Vertriebspartner.");
                return false;
            }
        }

        return true;
    }
}

internal class UserRolesSelectionChangedEventArgs : EventArgs
{
    public List<string> SelectedUserRoles { get; set; }
}
