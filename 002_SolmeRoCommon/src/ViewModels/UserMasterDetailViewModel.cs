/*
 * Master-detail view model for user accounts that loads users through the user service and wraps
 * each one in a UserViewModel. It gates create, copy and save on user name uniqueness and on the
 * license's user limit. The base class calls the Before, After and On hooks around its commands.
 * The create and copy hooks reset account state, and the save hook copies the role selection into
 * the edited user. Whenever the current user changes, the role selection, delete permission and
 * active-toggle permission are recomputed from it.
 */
using Autofac;
using CommunityToolkit.Mvvm.ComponentModel;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.License;
using SolmeRo.Common.ViewModels.Data;
using SolmeRo.Common.Views;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolmeRo.Common.ViewModels
{
    internal partial class UserMasterDetailViewModel : MasterDetailViewModel<User, UserViewModel>
    {
        private readonly IUserService _userService;
        private readonly ILicenseService _licenseService;

        [ObservableProperty] private List<string> userRoles;
        /// <summary>
        /// Roles ticked in the detail view; replaced by the current user's roles on each selection
        /// change and copied into that user on save.
        /// </summary>
        [ObservableProperty] private List<string> selectedUserRoles;
        [ObservableProperty] private bool canChangeOneTimePasswordStatus;
        /// <summary>
        /// Starts true and is recomputed in AfterCurrentViewModelChanged; the base class reads it
        /// through CurrentViewModelDeleteAllowed.
        /// </summary>
        private bool _currentViewModelDeleteAllowed = true;
        [ObservableProperty] bool _activeChangeable = true;

        protected override bool CurrentViewModelDeleteAllowed => _currentViewModelDeleteAllowed;


        public UserMasterDetailViewModel(IDataStorage dataStorage, IUserService userService, ILicenseService licenseService) : base(dataStorage)
        {
            _userService = userService;
            _licenseService = licenseService;

            UserRoles = _userService.GetUserRoles();      
            SelectedUserRoles = new List<string>();
        }

        protected override void GetFullItemsVMList()
        {
            // Sort order is admins first, then active before inactive, then last name ascending;
            // GetVMFromModel wraps each user.
            DataViewModels = new(_userService.GetAllUser().OrderByDescending(u => u.IsAdmin).ThenByDescending(u => u.Active).ThenBy(u => u.LastName).ToList().Select(GetVMFromModel));
        }


        public event EventHandler<UserRolesSelectionChangedEventArgs> UserRolesSelectionChanged;

        protected override async Task<bool> BeforeSave()
        {
            // Only edits, creations and copies require a unique user name; any other mode skips
            // this check.
            if ((Mode == VMMode.Edit || Mode == VMMode.Create || Mode == VMMode.Copy) && !_userService.IsUniqueUserName(CurrentViewModel.Model.UserName))
            {
                await ShowMessage("Fehler", "Der Benutzername ist bereits vergeben.", "Schließen");
                return false;
            }

            // Trial licenses skip the user limit entirely.
            if (_licenseService.Type != "Trial")
            {
                // Excludes the built-in admin and the user being saved, compared
                // case-insensitively, so re-saving an already active user is not counted twice.
                // Example: license Count 5 and five other active users gives 5 >= 5, so activating
                // this user is refused.
                var activeUsers = _userService.GetAllUser().Where(u => u.Active && u.UserName.ToLower() != "admin" && u.UserName.ToLower() != CurrentViewModel.Model.UserName.ToLower()).ToList().Count;
                var maxUsers = _licenseService.Count;

                // Saving an inactive user is not blocked by the limit.
                if (CurrentViewModel.Model.Active && activeUsers >= maxUsers)
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Fehler", $"Die maximale Benutzeranzahl für die Lizenz ({maxUsers}) ist bereits erreicht.\r\nSie können keinen weiteren Benutzer aktivieren.\r\nFür eine erweiterte Lizenz kontaktieren Sie bitte Ihren zuständigen Vertriebspartner.");
                    return false;
                }
            }

            // ToList stores a copy, so later changes to the selection list do not alter the roles
            // saved with the user.
            CurrentViewModel.UserRoles = SelectedUserRoles.ToList();
            return true;
        }

        protected override bool AfterSave()
        {
            // Refreshes the signed-in user's data when that account is the one just saved.
            if (_userService.CurrentUser.ID == CurrentViewModel.Model.ID)
            {
                _userService.ReloadCurrentUser();
            }

            return true;
        }

        protected override void OnCreated()
        {
            CurrentViewModel.Model.Active = true;
            // The Active flag was set on the model directly, which raises no notification, so a
            // change for Model is raised by name.
            OnPropertyChanged("Model");

            CurrentViewModel.ForceNewPassword = true;
            // New and copied accounts are forced to choose a new password, and the switch for that
            // is locked; OnEdit unlocks it again.
            CanChangeOneTimePasswordStatus = false;
            // Validates at once so that required fields left empty show errors on the new form.
            CurrentViewModel.Validate();
        }

        protected override void OnCopied()
        {
            CurrentViewModel.Model.Active = true;
            // Clears the copied credentials so the copy does not share the source user's password.
            CurrentViewModel.Model.PasswordHash = string.Empty;
            CurrentViewModel.Model.PasswordSalt = string.Empty;
            CurrentViewModel.ForceNewPassword = true;
            CanChangeOneTimePasswordStatus = false;
        }

        protected override void OnEdit()
        {
            CanChangeOneTimePasswordStatus = true;
        }

        protected override async Task<bool> BeforeCreateAsync()
        {
            return await CheckUserCount();
        }

        protected override async Task<bool> BeforeCopyAsync()
        {
            return await CheckUserCount();
        }

        private async Task<bool> CheckUserCount()
        {
            if (_licenseService.Type != "Trial")
            {
                // Unlike BeforeSave, this counts every active non-admin user, because the new
                // account is not stored yet. Example: Count 3 with three active users refuses
                // creating or copying.
                var activeUsers = _userService.GetAllUser().Where(u => u.Active && u.UserName.ToLower() != "admin").ToList().Count;
                var maxUsers = _licenseService.Count;

                if (activeUsers >= maxUsers)
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot, "Benutzer anlegen", $"Die maximale Benutzeranzahl für die Lizenz ({maxUsers}) ist bereits erreicht.\r\nSie können keinen weiteren Benutzer anlegen.\r\nFür eine erweiterte Lizenz kontaktieren Sie bitte Ihren zuständigen Vertriebspartner.");
                    return false;
                }
            }
            return true;
        }


        protected override void AfterOnCurrentViewModelChanging()
        {
        }

        protected override void AfterCurrentViewModelChanged(UserViewModel value)
        {
            // Deleting is allowed only for a loaded user who is not the single administrator
            // according to IsSingleAdmin; a null selection disables it.
            _currentViewModelDeleteAllowed = value?.Model != null && !_userService.IsSingleAdmin(value.Model);
            
            if (value == null)
            {
                return;
            }
            value.CanDisableUser = _currentViewModelDeleteAllowed;
            // Handlers receive the new user's roles before SelectedUserRoles is replaced.
            UserRolesSelectionChanged?.Invoke(this, new UserRolesSelectionChangedEventArgs {SelectedUserRoles = value.UserRoles});
            SelectedUserRoles = value.UserRoles;
            // The account named admin, compared case-insensitively, cannot have its Active flag
            // changed here.
            ActiveChangeable = value?.Model?.UserName?.ToLower() != "admin";
        }

    }

    /// <summary>
    /// Carries the roles of the newly selected user to UserRolesSelectionChanged handlers.
    /// </summary>
    internal class UserRolesSelectionChangedEventArgs : EventArgs
    {
        public List<string> SelectedUserRoles { get; set; }
    }
}
