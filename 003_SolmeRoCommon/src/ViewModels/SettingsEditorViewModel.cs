/*
 * Lets the user edit one setting of a group at a time. The list comes from the settings service,
 * and selecting an entry wraps a copy of it in a CurrentSettingViewModel. That child's dirty and
 * valid events drive the save and cancel flags and lock the list while edits are pending. Save
 * writes the copy's value back through the service, and both Save and Cancel then reload the list.
 * The service's SettingChanged event also reloads the list on the UI thread, except while
 * _isSaving is set. Init picks the group, and NavigatedFrom discards unsaved edits and detaches
 * the handlers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolmeRo.Common.Views;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SolmeRo.Common.ViewModels;

[ObservableObject]
public partial class SettingsEditorViewModel : ViewModelBase
{
	readonly ISettingsService _settingsService;
	/// <summary>
	/// True only inside Save and Cancel, so any SettingChanged event arriving meanwhile is ignored
	/// and the reload is left to those commands.
	/// </summary>
	bool _isSaving = false;

	[ObservableProperty]
	bool settingsListViewIsEnabled = true;

	[ObservableProperty]
	bool canSaveCurrentSetting;

	[ObservableProperty]
	bool canCancelCurrentSetting;

	[ObservableProperty]
	Settings? currentSetting;

	[ObservableProperty]
	CurrentSettingViewModel? currentSettingViewModel;

	[ObservableProperty]
	bool hasCurrentSetting;

	[ObservableProperty]
	List<Settings>? settings;

	[ObservableProperty]
	string? settingsGroup;

	/// <summary>
	/// The object the child view model edits, so the selected entry in the list keeps its old value
	/// until a save and reload.
	/// </summary>
	Settings? _currentSettingCopy;

	public SettingsEditorViewModel(ISettingsService settingsService)
	{
		_settingsService = settingsService;
		_settingsService.SettingChanged += SettingChanged;
	}

	public void Init(string? settingsGroup)
	{
		SettingsGroup = settingsGroup;
		GetSettings();
	}

	public override void NavigatedFrom()
	{
		if (CurrentSettingViewModel is not null && CurrentSettingViewModel.IsDirty)
		{
			Cancel();
		}
		_settingsService.SettingChanged -= SettingChanged;
		if (CurrentSettingViewModel is not null)
		{
			CurrentSettingViewModel.IsDirtyChanged -= IsDirtyChanged;
			CurrentSettingViewModel.IsValidChanged -= IsValidChanged;
		}
	}

	void SettingChanged(object? sender, SettingsChangedArgs e)
	{
		if (_isSaving)
		{
			return;
		}
		ToUiThread(() =>
		{
			GetSettings();
		});
	}

	void GetSettings()
	{
		Settings = _settingsService.GetSettingsForGroup(SettingsGroup);
		CanSaveCurrentSetting = false;
		CanCancelCurrentSetting = false;
	}

	void IsValidChanged(object? sender, BoolChangedEventArgs e)
	{
		// Saving needs both flags: an edit that is dirty but invalid can be cancelled but not
		// saved.
		CanSaveCurrentSetting = CurrentSettingViewModel!.IsDirty && CurrentSettingViewModel.IsValid;
		CanCancelCurrentSetting = CurrentSettingViewModel!.IsDirty;
	}

	void IsDirtyChanged(object? sender, BoolChangedEventArgs e)
	{
		CanSaveCurrentSetting = CurrentSettingViewModel!.IsDirty && CurrentSettingViewModel.IsValid;
		CanCancelCurrentSetting = CurrentSettingViewModel!.IsDirty;
		// The list is locked while edits are pending, so the selection cannot move away from
		// unsaved changes.
		SettingsListViewIsEnabled = !CurrentSettingViewModel!.IsDirty;
	}

	[RelayCommand]
	void Save()
	{
		_isSaving = true;
		try
		{
			// ACHTUNG, mehr Settings auf einmal wird nicht gehen
			_settingsService.SetValue(CurrentSetting!.Key, _currentSettingCopy!.Value, "Standard");
			CurrentSettingViewModel!.IsDirty = false;
			// Setting null first makes the next assignment a real change, so the list is notified
			// even if the service returns the same instance.
			Settings = null; //wird ja gleich bei GetSettings neu gesetzt
			GetSettings();
		}
		finally
		{
			_isSaving = false;
		}
	}

	[RelayCommand]
	void Cancel()
	{
		_isSaving = true;
		try
		{
			CurrentSettingViewModel!.IsDirty = false;
			Settings = null; //wird ja gleich bei GetSettings neu gesetzt
			GetSettings();
		}
		finally
		{
			_isSaving = false;
		}
	}

	partial void OnCurrentSettingChanging(Settings? value)
	{
		if (CurrentSettingViewModel is not null && CurrentSettingViewModel.IsDirty)
		{
			// The dialog only warns, and the selection change still goes ahead.
			ToUiThread(async () =>
			{
				await ModalView.MessageDialogAsync(
					AppCommon.MainRoot!,
					"Achtung",
					"Die geänderte Einstellung wurde nicht gespeichert!");
			});
		}
	}

	partial void OnCurrentSettingChanged(Settings? value)
	{
		HasCurrentSetting = value is not null;
		CanSaveCurrentSetting = false;
		CanCancelCurrentSetting = false;
		if (CurrentSettingViewModel is not null)
		{
			// The old child is detached before being replaced, so its events no longer update the
			// flags.
			CurrentSettingViewModel.IsDirtyChanged -= IsDirtyChanged;
			CurrentSettingViewModel.IsValidChanged -= IsValidChanged;
		}
		if (value is not null)
		{
			_currentSettingCopy = new Settings();
			_currentSettingCopy.CopyProperties(value);
			CurrentSettingViewModel = new CurrentSettingViewModel()
			{
				CurrentSetting = _currentSettingCopy,
			};
			CurrentSettingViewModel.IsDirtyChanged += IsDirtyChanged;
			CurrentSettingViewModel.IsValidChanged += IsValidChanged;
		}
		else
		{
			CurrentSettingViewModel = null;
		}
	}
}
