/*
 * Provides a generic master/detail screen that lists records of one model type and lets the user
 * view, create, copy, edit, save, cancel and delete them. A view model wrapper is built around
 * each record, and the list is loaded from the generic access layer obtained from the data
 * storage. The Mode property drives the screen: each command is enabled only in certain modes, and
 * changing Mode or the current selection makes all six commands re-check whether they can run.
 * Edit and Copy work on a fresh model instance while the untouched one is kept in _originalModel,
 * so Cancel can put it back. Subclasses hook in through the virtual Before/After/On methods.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolmeRo.Common.ViewModels.Data;
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.Types;
using Serilog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SolmeRo.Common.ViewModels
{
    [ObservableObject]
    public partial class MasterDetailViewModel<T, Tvm> : ViewModelBase where T : Base, new() where Tvm : DataViewModelBase<T>, new()
    {
        protected readonly IGenericAccess<T> Access;
        /// <summary>
        /// Model as it was before Edit or Copy began; Cancel uses it to restore an edit and to
        /// decide whether to ask before discarding. Create sets it to null.
        /// </summary>
        T? _originalModel;

        [ObservableProperty] private string? modeText;
        /// <summary>
        /// Every command's CanExecute depends on Mode, so each change makes all six re-evaluate.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CancelCommand)), NotifyCanExecuteChangedFor(nameof(SaveCommand)), NotifyCanExecuteChangedFor(nameof(CreateCommand)), NotifyCanExecuteChangedFor(nameof(DeleteCommand)), NotifyCanExecuteChangedFor(nameof(EditCommand)), NotifyCanExecuteChangedFor(nameof(CopyCommand))] private VMMode mode;
        [ObservableProperty] private bool isMasterActive;
        [ObservableProperty] private bool isDetailActive;
        [ObservableProperty] private bool isDetailVisible;
        /// <summary>
        /// The command checks also look at the selection and its Model, so changing the selection
        /// re-evaluates them too.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CancelCommand)), NotifyCanExecuteChangedFor(nameof(SaveCommand)), NotifyCanExecuteChangedFor(nameof(CreateCommand)), NotifyCanExecuteChangedFor(nameof(DeleteCommand)), NotifyCanExecuteChangedFor(nameof(EditCommand)), NotifyCanExecuteChangedFor(nameof(CopyCommand))] private Tvm? currentViewModel;
        [ObservableProperty] private bool createCommandVisible = true;
        [ObservableProperty] private bool copyCommandVisible = true;
        [ObservableProperty] private System.Collections.ObjectModel.ObservableCollection<Tvm> dataViewModels;

        public MasterDetailViewModel(IDataStorage dataStorage)
        {
            Access = dataStorage.GetGenericAccess<T>();
            // Set through the property so that the active flags and the mode text are derived from
            // View whenever this differs from the field's current value.
            Mode = VMMode.View;
        }

        public virtual void Init()
        {
            GetFullItemsVMList();
        }

        public virtual void Reset()
        {
            // Clearing the selection detaches its event handlers and hides the detail area through
            // OnCurrentViewModelChanged.
            CurrentViewModel = null;
            Mode = VMMode.View;
        }

        protected virtual bool CurrentViewModelDeleteAllowed => true;

        protected virtual async Task<bool> BeforeSave()
        {
            return true;
        }

        protected virtual bool AfterSave()
        {
            return true;
        }

        protected virtual void OnCreated()
        {
        }

        protected virtual void OnCopied()
        {
        }

        protected virtual void GetFullItemsVMList()
        {
            // Fetches every record (the predicate is always true) ordered by Created, wraps each
            // in a view model and replaces the whole collection.
            DataViewModels = new(Access.GetItemsWhereOrderBy(i => true, i => i.Created).Select(GetVMFromModel).ToList());
        }

        protected Tvm GetVMFromModel(T model)
        {
            // Requires Tvm to have a constructor taking a T; otherwise Activator throws.
            return (Tvm)Activator.CreateInstance(typeof(Tvm), model)!;
        }

        protected virtual void AfterOnCurrentViewModelChanging()
        {
        }

        protected virtual void AfterCurrentViewModelChanged(Tvm? value)
        {
        }

        protected virtual void OnEdit()
        {
        }

        protected virtual async Task<bool> BeforeCreateAsync()
        {
            return true;
        }

        protected virtual async Task<bool> BeforeCopyAsync()
        {
            return true;
        }

        private void CurrentViewModel_ErrorsChanged(object? sender, DataErrorsChangedEventArgs e)
        {
            // CanSave depends on HasErrors, so each validation change must re-check whether Save
            // is enabled.
            SaveCommand.NotifyCanExecuteChanged();
        }

        partial void OnCurrentViewModelChanging(Tvm? value)
        {
            // Detaches from the outgoing view model so it no longer refreshes this screen's
            // commands after it has been replaced.
            if (CurrentViewModel is not null)
            {
                CurrentViewModel.PropertyChanged -= CurrentViewModel_OnPropertyChanged;
                CurrentViewModel.ErrorsChanged -= CurrentViewModel_ErrorsChanged;
            }
            AfterOnCurrentViewModelChanging();
        }

        partial void OnCurrentViewModelChanged(Tvm? value)
        {
            if (CurrentViewModel is not null)
            {
                CurrentViewModel.PropertyChanged += CurrentViewModel_OnPropertyChanged;
                CurrentViewModel.ErrorsChanged += CurrentViewModel_ErrorsChanged;
            }

            // The detail area is shown exactly when something is selected.
            IsDetailVisible = CurrentViewModel is not null;

            AfterCurrentViewModelChanged(value);
        }

        private void CurrentViewModel_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
        }

        partial void OnModeChanged(VMMode value)
        {
            // The list can be used only while viewing; the detail form is editable in any of the
            // three editing modes.
            IsMasterActive = Mode == VMMode.View;
            IsDetailActive = Mode is VMMode.Copy or VMMode.Edit or VMMode.Create;
            SetModeText(value);
        }

        [RelayCommand(CanExecute = nameof(CanSave))]
        private async Task Save()
        {
            Log.Debug($"Speichern {nameof(T)} gestartet. ID " + CurrentViewModel?.Model!.ID);

            // A subclass can veto the save, and the screen then stays in its editing mode.
            if (!await BeforeSave())
            {
                Log.Debug("Speichern abgebrochen.");
                return;
            }

            try
            {
                Access.Save(CurrentViewModel!.Model!);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Speichern des Datensatzes.");
                await ShowMessage("Fehler", "Der Datensatz konnte nicht gespeichert werden! Bitte erneut versuchen oder abbrechen.", "Schließen");
                // Returning here keeps the editing mode, so the user can try again or cancel.
                return;
            }

            Mode = VMMode.View;

            // Only a created or copied record is missing from the list; an edited one is already
            // there as the same view model instance.
            if (!DataViewModels.Contains(CurrentViewModel))
            {
                DataViewModels.Insert(0, CurrentViewModel!);
                OnPropertyChanged(nameof(DataViewModels)); //im CommunityToolkit.UI.DataGrid stimmt neu hinzugefügte Zeile immer noch nicht vollständig überein mit Daten.

                var temp = CurrentViewModel;
                // Setting null and then the same instance again re-runs the changing and changed
                // handlers, which rewire the events and call AfterCurrentViewModelChanged again.
                CurrentViewModel = null;
                CurrentViewModel = temp;
            }

            Log.Debug("Speichern ausgeführt.");
            // The result of AfterSave is ignored.
            AfterSave();
        }

        private bool CanSave()
        {
            return Mode != VMMode.View && CurrentViewModel is not null && !CurrentViewModel.HasErrors;
        }

        [RelayCommand(CanExecute = nameof(CanCancel))]
        private async Task Cancel()
        {
            Log.Debug("Verwerfen gestartet.");

            // Confirmation is skipped only when an original exists and either nothing is selected
            // or CheckProperties accepts the current model against it. In Create mode
            // _originalModel is null, so the dialog always appears.
            if (!(_originalModel is not null && (CurrentViewModel is null || _originalModel.CheckProperties(CurrentViewModel!.Model!))))
            {
                bool? result = await ShowConfirmationDialog("Verwerfen - Achtung", "Änderungen werden nicht gespeichert! Sind Sie sicher?", "OK", "Bearbeiten fortsetzen");
                // A dismissed dialog (null) counts the same as declining.
                if (!result.HasValue || !result.Value)
                {
                    return;
                }
            }

            switch (Mode)
            {
                case VMMode.Edit:
                    if (_originalModel is not null)
                    {
                        // Puts the untouched instance back, discarding the working copy that Edit
                        // created.
                        CurrentViewModel!.Model = _originalModel;
                    }
                    break;
                case VMMode.Copy:
                case VMMode.Create:
                    // A new or copied record was never added to the list, so it is simply dropped
                    // and the detail area is hidden.
                    CurrentViewModel!.Model = default;
                    CurrentViewModel = null;
                    break;
            }

            Mode = VMMode.View;
            Log.Debug("Verwerfen ausgeführt.");
        }

        private bool CanCancel() => Mode != VMMode.View;

        [RelayCommand(CanExecute = nameof(CanDelete))]
        private async Task Delete()
        {
            bool? confirm = await ShowConfirmationDialog("Löschen", "Sind Sie absolut sicher? Diese Aktion kann nicht rückgängig gemacht werden!");
            if (!confirm.HasValue || !confirm.Value)
            {
                return;
            }

            Access.Delete(CurrentViewModel!.Model!);

            // The selection is cleared before reloading so that it does not point at a removed
            // record.
            CurrentViewModel = null;
            Mode = VMMode.View;

            // Reloading the list from storage is what makes the deleted record disappear.
            GetFullItemsVMList();
        }

        /// <summary>
        /// The null-conditional turns a missing selection into false instead of throwing.
        /// </summary>
        private bool CanDelete() => Mode == VMMode.View && CurrentViewModel?.Model != null && CurrentViewModelDeleteAllowed;

        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            Mode = VMMode.Edit;

            // The stored instance is kept aside, and the form edits a copy. For example, a record
            // with ID 5 is copied into a new T that also gets ID 5, so saving it updates the same
            // record.
            _originalModel = CurrentViewModel!.Model;
            T temp = new T();
            if (_originalModel is not null)
            {
                temp.CopyProperties(_originalModel);
                temp.ID = _originalModel.ID;
            }
            CurrentViewModel!.Model = temp;

            // Runs after the swap, so the hook sees the working copy.
            OnEdit();
        }

        private bool CanEdit() => Mode == VMMode.View && CurrentViewModel?.Model != null;

        [RelayCommand(CanExecute = nameof(CanCreate))]
        private async Task Create()
        {
            if (!await BeforeCreateAsync())
            {
                return;
            }

            Mode = VMMode.Create;
            _originalModel = null;
            // The view model is built around a blank T through its constructor that takes a model.
            CurrentViewModel = (Tvm)Activator.CreateInstance(typeof(Tvm), new T())!;

            if (CurrentViewModel is not null)//sonst könnte ein "0" Wert oder ein leeres Feld gespeichert werden!
            {
                // Validating straight away fills HasErrors, so Save stays disabled until required
                // fields are valid.
                CurrentViewModel.Validate();
            }

            OnCreated();
        }

        private bool CanCreate() => Mode == VMMode.View;

        [RelayCommand(CanExecute = nameof(CanCopy))]
        private async Task Copy()
        {
            if (!await BeforeCopyAsync())
            {
                return;
            }

            Mode = VMMode.Copy;
            // The source record stays aside, so Cancel can compare against it.
            _originalModel = CurrentViewModel!.Model;
            if (_originalModel is null)
            {
                return;
            }

            T temp = new T();
            temp.CopyProperties(_originalModel);
            // The copy gets a new ID, so saving inserts a new record instead of overwriting the
            // source.
            temp.ID = Guid.NewGuid();

            // Unlike Create, this uses Tvm's parameterless constructor and then assigns Model.
            DataViewModelBase<T> newVm = (DataViewModelBase<T>)Activator.CreateInstance(typeof(Tvm))!;
            newVm.Model = temp;
            // Replacing the selection with the copy detaches the source view model's handlers.
            CurrentViewModel = (Tvm)newVm;

            OnCopied();
        }

        private bool CanCopy() => Mode == VMMode.View && CurrentViewModel?.Model != null;

        private void SetModeText(VMMode value)
        {
            // Each mode maps to one label; View clears it.
            if (value == VMMode.Copy)
            {
                ModeText = "Kopie";
            }

            if (value == VMMode.Edit)
            {
                ModeText = "Bearbeiten";
            }

            if (value == VMMode.Create)
            {
                ModeText = "Neu";
            }

            if (value == VMMode.View)
            {
                ModeText = string.Empty;
            }
        }
    }
}
