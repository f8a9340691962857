/*
 * Drives an editor for one group of settings: a list loaded from ISettingsService plus an editable
 * copy of the selected entry, wrapped in a CurrentSettingViewModel. Init must run first, because
 * it sets the group that every reload reads. Selecting a setting copies it and subscribes to the
 * wrapper's dirty and valid events, which then drive the save and cancel flags and lock the list
 * while edits are pending. Save writes the copy's value through the service, and both Save and
 * Cancel clear the dirty flag and reload the list.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.Data.Types.Setting;
using System.Collections.Generic;
using SolmeRo.Common.Views;

namespace SolmeRo.Common.ViewModels
{
    [ObservableObject]
    public partial class SettingsEditorViewModel : ViewModelBase
    {
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Save and Cancel set this flag while they run, so SettingChanged ignores service
        /// notifications raised during that time; both methods reload the list themselves.
        /// </summary>
        private bool _isSaving = false;

        [ObservableProperty]
        private bool settingsListViewIsEnabled = true;
        [ObservableProperty]
        private bool canSaveCurrentSetting;
        [ObservableProperty]
        private bool canCancelCurrentSetting;
        [ObservableProperty]
        private Settings currentSetting;
        [ObservableProperty]
        private CurrentSettingViewModel currentSettingViewModel;
        [ObservableProperty]
        private bool hasCurrentSetting;
        [ObservableProperty]
        private List<Settings> settings;
        [ObservableProperty]
        private string settingsGroup;
        private Settings _currentSettingCopy;

        public SettingsEditorViewModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
            _settingsService.SettingChanged += SettingChanged;
        }

        public void Init(string settingsGroup)
        {
            SettingsGroup = settingsGroup;
            GetSettings();
        }

        private void SettingChanged(object sender, SettingsChangedArgs e)
        {
            if (_isSaving)
            {
                return;
            }
            GetSettings();
        }

        private void GetSettings()
        {
            // Replacing the list resets both command flags but leaves CurrentSetting and its
            // wrapper as they are.
            Settings = _settingsService.GetSettingsForGroup(SettingsGroup);
            CanSaveCurrentSetting = false;
            CanCancelCurrentSetting = false;
        }

        private void IsValidChanged(object sender, BoolChangedEventArgs e)
        {
            // Save needs both conditions, so a dirty but invalid edit enables only Cancel.
            CanSaveCurrentSetting = CurrentSettingViewModel.IsDirty && CurrentSettingViewModel.IsValid;
            CanCancelCurrentSetting = CurrentSettingViewModel.IsDirty;
        }

        private void IsDirtyChanged(object sender, BoolChangedEventArgs e)
        {
            CanSaveCurrentSetting = CurrentSettingViewModel.IsDirty && CurrentSettingViewModel.IsValid;
            CanCancelCurrentSetting = CurrentSettingViewModel.IsDirty;
            // The list is locked while there are unsaved edits, so the selection cannot move away
            // from them.
            SettingsListViewIsEnabled = !CurrentSettingViewModel.IsDirty;
        }

        partial void OnCurrentSettingChanging(Settings value)
        {
            // Check for unsaved changes (should never be the case, because selection of another setting is disabled during editing)!
            if (CurrentSettingViewModel != null && CurrentSettingViewModel.IsDirty)
            {
                // This only shows a warning and does not stop the selection change; the dialog is
                // run through ToUiThread.
                ToUiThread(async () =>
                {
                    await ModalView.MessageDialogAsync(AppCommon.MainRoot,
                        "Achtung",
                        $"Die geänderte Einstellung wurde nicht gespeichert!");
                });
            }
        }

        partial void OnCurrentSettingChanged(Settings value)
        {
            HasCurrentSetting = value != null;
            CanSaveCurrentSetting = false;
            CanCancelCurrentSetting = false;

            // unregister changed event of previous current setting view model
            if (CurrentSettingViewModel != null)
            {
                // The old wrapper is detached before it is replaced, so its events stop updating
                // the flags for a setting that is no longer shown.
                CurrentSettingViewModel.IsDirtyChanged -= IsDirtyChanged;
                CurrentSettingViewModel.IsValidChanged -= IsValidChanged;
            }

            // set new current setting view model
            if (value != null)
            {
                // work with a copy of current setting for editing!
                _currentSettingCopy = new Settings();
                // Edits go to this copy, so the entry in Settings stays unchanged until Save
                // writes the value through the service.
                _currentSettingCopy.CopyProperties(value);

                CurrentSettingViewModel = new CurrentSettingViewModel()
                {
                    CurrentSetting = _currentSettingCopy
                };

                CurrentSettingViewModel.IsDirtyChanged += IsDirtyChanged;
                CurrentSettingViewModel.IsValidChanged += IsValidChanged;
            }
            else
            {
                CurrentSettingViewModel = null;
            }
        }

        [RelayCommand]
        private void Save()
        {
            _isSaving = true;
            try
            {
                // The key comes from the selected original and the value from the edited copy.
                _settingsService.SetValue(CurrentSetting.Key, _currentSettingCopy.Value, "Standard");
                CurrentSettingViewModel.IsDirty = false;
                // Clearing the list first means the reloaded list always counts as a new value,
                // even if the service returns the same list instance, so bound views refresh.
                Settings = null;
                GetSettings();
            }
            finally
            {
                _isSaving = false;
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            _isSaving = true;
            try
            {
                // Nothing is written to the service here; the edit is dropped only by clearing the
                // dirty flag and reloading the list.
                CurrentSettingViewModel.IsDirty = false;
                Settings = null;
                GetSettings();
            }
            finally
            {
                _isSaving = false;
            }
        }
    }
}
