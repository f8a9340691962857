/*
 * Generic base for a list-and-detail screen that loads every stored item of one model type, wraps
 * each in a view model and lets the user view, edit, create, copy, save, cancel and delete them.
 * The Mode property drives a small state machine: only View permits Edit, Create, Copy and Delete,
 * while only the other modes permit Save and Cancel. Each command switches Mode and
 * CurrentViewModel, and their change hooks update the panel flags and the command states. Edit and
 * Copy keep the record they started from in _originalModel so that Cancel can restore it or
 * compare against it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using SolmeRo.Common.ViewModels.Data;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SolmeRo.Common.ViewModels
{
    /// <summary>
    /// Screen state: View is browsing the list, while Edit, Create and Copy each mean the detail
    /// form holds unsaved data.
    /// </summary>
    public enum VMMode { View, Edit, Create, Copy }

    /// <summary>
    /// Basisklasse für Listen/Detail mit CRUD
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="Tvm"></typeparam>
    [ObservableObject]
    public partial class MasterDetailViewModel<T, Tvm> : ViewModelBase where T : Base, new() where Tvm : DataViewModelBase<T>, new()
    {
        /// <summary>
        /// Storage access for T, taken from the data storage once in the constructor and used for
        /// load, save and delete.
        /// </summary>
        protected readonly IGenericAccess<T> Access;

        [ObservableProperty] private string modeText;
        /// <summary>
        /// Every Mode change re-queries CanExecute on all six commands, because each CanX method
        /// depends on Mode.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CancelCommand))]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
        [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
        [NotifyCanExecuteChangedFor(nameof(EditCommand))]
        [NotifyCanExecuteChangedFor(nameof(CopyCommand))]
        private VMMode mode;
        [ObservableProperty] private bool isMasterActive;
        [ObservableProperty] private bool isDetailActive;
        [ObservableProperty] private bool isDetailVisible;
        /// <summary>
        /// Also re-queries every command, since their CanExecute checks depend on the selected
        /// item, its Model or its HasErrors.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CancelCommand))]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
        [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
        [NotifyCanExecuteChangedFor(nameof(EditCommand))]
        [NotifyCanExecuteChangedFor(nameof(CopyCommand))]
        private Tvm currentViewModel;
        /// <summary>
        /// Replaced as a whole on reload, so bindings see a new collection instead of single item
        /// changes.
        /// </summary>
        [ObservableProperty] private ObservableCollection<Tvm> dataViewModels;
        [ObservableProperty] private bool createCommandVisible = true;
        [ObservableProperty] private bool copyCommandVisible = true;
        /// <summary>
        /// In Edit this is the untouched model that Cancel puts back, and in Copy it is the source
        /// record; Create sets it to null, which makes Cancel always ask for confirmation.
        /// </summary>
        private T? _originalModel;

        /// <summary>
        /// Setting Mode here runs OnModeChanged, so IsMasterActive and ModeText start out matching
        /// View.
        /// </summary>
        public MasterDetailViewModel(IDataStorage dataStorage)
        {
            Access = dataStorage.GetGenericAccess<T>();
            Mode = VMMode.View;
        }

        /// <summary>
        /// Abstrakt virtuelle Validierung, ob der aktuelle Datensatz gelöscht werden kann (z.B. ob schon andere Datensätze von ihm abhängen).
        /// </summary>
        protected virtual bool CurrentViewModelDeleteAllowed { get { return true; } }

        #region virtual public Methods

        /// <summary>
        /// Fills the list; call it before the view is shown, or DataViewModels stays null.
        /// </summary>
        public virtual void Init()
        {
            GetFullItemsVMList();
        }
        /// <summary>
        /// Clears the selection and returns to browsing; any unsaved edits on the current model are
        /// not reverted.
        /// </summary>
        public virtual void Reset()
        {
            CurrentViewModel = default;
            Mode = VMMode.View;
        }

        #endregion virtual public Methods

        #region virtual protected Methods

        /// <summary>
        /// Methode zum abfangen von Änderungen vor dem Speichern.
        /// </summary>
        /// <returns>true wenn die Daten gespeichert werden sollen.</returns>
        protected virtual async Task<bool> BeforeSave()
        {
            // Returning false makes Save stop before anything is written and keeps the current
            // mode.
            return true;
        }

        /// <summary>
        /// Methode zum abfangen von Änderungen nach dem Speichern.
        /// </summary>
        /// <returns>true wenn der Datensatz erfolgreich in der Datenbank gespeichert wurde.</returns>
        protected virtual bool AfterSave()
        {
            return true;
        }

        /// <summary>
        /// Methode die nach dem Erstellen eines neuen Datensatzes aufgerufen wird.
        /// </summary>
        protected virtual void OnCreated()
        {
        }

        /// <summary>
        /// Methode die nach dem Kopieren eines Datensatzes aufgerufen wird.
        /// </summary>
        protected virtual void OnCopied()
        {
        }

        #endregion virtual protected Methods

        #region private Methods

        /// <summary>
        /// Loads every stored item (the filter always passes), sorted by Created, and wraps each
        /// one in a fresh view model through GetVMFromModel.
        /// </summary>
        protected virtual void GetFullItemsVMList()
        {
            var items = Access
                .GetItemsWhereOrderBy(i => true, i => i.Created)
                .Select(GetVMFromModel)
                .ToList();
            DataViewModels = new ObservableCollection<Tvm>(items);
        }

        /// <summary>
        /// Erzeugt ein neues Objekt der generischen VM-Klasse und speichert das Model in der Base
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        protected Tvm GetVMFromModel(T model) => (Tvm)Activator.CreateInstance(typeof(Tvm), new object[] { model })!;

        /// <summary>
        /// Runs after the old item's event handlers are removed and before the new value is stored.
        /// </summary>
        protected virtual void AfterOnCurrentViewModelChanging()
        { }

        /// <summary>
        /// Runs after the new item is wired up and IsDetailVisible is updated.
        /// </summary>
        protected virtual void AfterCurrentViewModelChanged(Tvm value)
        { }

        protected virtual void OnEdit()
        { }

        /// <summary>
        /// Validation changes on the selected item turn Save on or off through CanSave's HasErrors
        /// check.
        /// </summary>
        private void CurrentViewModel_ErrorsChanged(object? sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            SaveCommand.NotifyCanExecuteChanged();
        }

        private void CurrentViewModel_OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        #endregion private Methods

        #region commands

        [RelayCommand(CanExecute = nameof(CanSave))]
        private async Task Save()
        {
            Log.Debug($"Speichern {nameof(T)} gestartet. ID {CurrentViewModel?.Model.ID}");

            // If BeforeSave returns false, nothing is written and the mode stays as it was.
            if (!await BeforeSave()) { Log.Debug($"Speichern abgebrochen."); return; }

            try
            {
                // On failure the user sees a message and the method returns while still in Edit,
                // Create or Copy, so they can try again or cancel.
                Access.Save(CurrentViewModel.Model);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler beim Speichern des Datensatzes.");
                await ShowMessage("Fehler", "Der Datensatz konnte nicht gespeichert werden! Bitte erneut versuchen oder abbrechen.", "Schließen");
                return;
            }

            Mode = VMMode.View;

            // After Create or Copy the view model is not yet in the list, so it is added at the
            // top; after Edit it is already there and its model has been saved in place.
            if (!DataViewModels.Contains(CurrentViewModel))
            {
                DataViewModels.Insert(0, CurrentViewModel); // neu angelegte Revision in die Liste einfügen
                OnPropertyChanged(nameof(DataViewModels));
                var cvm = CurrentViewModel;
                // The setter ignores a value equal to the current one, so the property is set to
                // null first; setting it back then raises the change hooks and the list binding
                // can select the newly inserted item.
                CurrentViewModel = default;
                CurrentViewModel = cvm;
            }

            Log.Debug($"Speichern ausgeführt.");

            AfterSave();
            return;
        }
        /// <summary>
        /// Save is allowed only in a form mode and only once the current item reports no validation
        /// errors; a null item gives false.
        /// </summary>
        private bool CanSave()
        {
            return Mode != VMMode.View && CurrentViewModel?.HasErrors == false;
        }

        [RelayCommand(CanExecute = nameof(CanCancel))]
        private async Task Cancel()
        {
            Log.Debug($"Verwerfen gestartet.");

            // Asks for confirmation when there is no original, which covers Create, or when
            // CheckProperties finds that the original and the current model differ; a dismissed
            // dialog or a false answer keeps the user in the form.
            if ((_originalModel is null) || 
                CurrentViewModel is not null && !_originalModel.CheckProperties(CurrentViewModel.Model))
            {
                var popup = await ShowConfirmationDialog("Verwerfen - Achtung", "Änderungen werden nicht gespeichert! Sind Sie sicher?", "OK", "Bearbeiten fortsetzen");
                if(popup is null || !popup.Value) { return; }
            }

            // Edit puts the saved-aside original back, so the edited copy is dropped; Create and
            // Copy throw away both the model and the selection.
            switch (Mode)
            {
                case VMMode.View: break;
                case VMMode.Edit:
                    if (_originalModel is null) { break; }
                    CurrentViewModel.Model = _originalModel;
                    break;
                case VMMode.Create:
                case VMMode.Copy:
                    CurrentViewModel.Model = default;
                    CurrentViewModel = default;
                    break;
            }

            Mode = VMMode.View;

            Log.Debug($"Verwerfen ausgeführt.");
        }
        private bool CanCancel()
        {
            return Mode != VMMode.View;
        }

        [RelayCommand(CanExecute = (nameof(CanDelete)))]
        private async Task Delete()
        {
            // A null dialog result counts the same as the user declining.
            var popup = await ShowConfirmationDialog("Löschen", "Sind Sie absolut sicher? Diese Aktion kann nicht rückgängig gemacht werden!", "OK", "Abbrechen");
            if (popup is null || !popup.Value) { return; }

            // Once the item is deleted the selection is cleared and the whole list is reloaded
            // from storage, so the removed item disappears from the list.
            Access.Delete(CurrentViewModel.Model);

            CurrentViewModel = default;
            Mode = VMMode.View;
            GetFullItemsVMList();
        }
        /// <summary>
        /// Also asks the CurrentViewModelDeleteAllowed hook, which subclasses can override to block
        /// deleting a record that others depend on.
        /// </summary>
        private bool CanDelete()
        {
            return Mode == VMMode.View && CurrentViewModel?.Model != null && CurrentViewModelDeleteAllowed == true;
        }

        [RelayCommand(CanExecute = (nameof(CanEdit)))]
        private void Edit()
        {
            Mode = VMMode.Edit;
            // The stored instance is kept as the original, and the form gets a separate copy so
            // that Cancel can restore the unchanged record.
            _originalModel = CurrentViewModel.Model;

            var newT = new T();
            if (_originalModel != null)
            {
                newT.CopyProperties(_originalModel);
                // The ID is set explicitly so that Save overwrites the existing record rather than
                // creating a new one.
                newT.ID = _originalModel.ID;
            }

            CurrentViewModel.Model = newT;

            OnEdit();
        }
        private bool CanEdit()
        {
            return (Mode == VMMode.View && CurrentViewModel?.Model is not null);
        }

        [RelayCommand(CanExecute = (nameof(CanCreate)))]
        private async Task Create()
        {
            // A false from BeforeCreateAsync leaves the mode and the selection as they were.
            if (!await BeforeCreateAsync()) { return; }

            Mode = VMMode.Create;

            _originalModel = default;
            // A blank model in a new view model; Validate runs at once so that required-field
            // errors show up and Save stays disabled until they are fixed.
            CurrentViewModel = (Tvm)Activator.CreateInstance(typeof(Tvm), new object[] { new T() })!;
            CurrentViewModel?.Validate();

            OnCreated();
        }

        /// <summary>
        /// Methode die asynchron aufgerufen wird bevor ein neuer Datensatz erstellt und der Bearbeitungsmodus aktiviert wird.
        /// </summary>
        /// <returns>Die Anlage wird abgebrochen wenn <b>false</b> zurück gegeben wird</returns>
        protected virtual async Task<bool> BeforeCreateAsync()
        {
            return true;
        }

        /// <summary>
        /// Methode die asynchron aufgerufen wird bevor ein neuer Datensatz als Kopie erstellt und der Bearbeitungsmodus aktiviert wird.
        /// </summary>
        /// <returns>Die Anlage wird abgebrochen wenn <b>false</b> zurück gegeben wird</returns>
        protected virtual async Task<bool> BeforeCopyAsync()
        {
            return true;
        }

        private bool CanCreate()
        {
            return Mode == VMMode.View;
        }

        /// <summary>
        /// Benutzer kann eine komplette Kopie des gerade angezeigten Datensatzes erstellen. Der neue Datensatz muss anschließend noch durch den Benutzer angepasst und gespeichert werden.
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanCopy))]
        private async Task Copy()
        {
            if (!await BeforeCopyAsync()) { return; }

            Mode = VMMode.Copy;
            // The source record is kept in _originalModel, which Cancel compares against the copy
            // before discarding it.
            _originalModel = CurrentViewModel.Model;

            if (_originalModel is null) {  return; }

            T newT = new();
            newT.CopyProperties(_originalModel);
            // A fresh Guid makes Save store the copy as a new record instead of overwriting the
            // source.
            newT.ID = Guid.NewGuid();

            // This view model is not in DataViewModels, so Save will insert it at the top of the
            // list.
            var newVM = new Tvm();
            newVM.Model = newT;
            CurrentViewModel = newVM;
            OnCopied();
        }

        /// <summary>
        /// Copying needs a selected item with a model, and is only possible while browsing.
        /// </summary>
        private bool CanCopy()
        {
            return Mode == VMMode.View && CurrentViewModel?.Model != null;
        }

        #endregion commands

        #region partial void OnChanged
        /// <summary>
        /// Maps each mode to its German label; View clears the text.
        /// </summary>
        private void SetModeText(VMMode value)
        {
            if (value == VMMode.Copy) { ModeText = "Kopie"; }
            if (value == VMMode.Edit) { ModeText = "Bearbeiten"; }
            if (value == VMMode.Create) { ModeText = "Neu"; }
            if (value == VMMode.View) { ModeText = string.Empty; }
        }

        /// <summary>
        /// The list is active only in View, and the detail form is active in the other three modes,
        /// so the two flags are always opposite.
        /// </summary>
        partial void OnModeChanged(VMMode value)
        {
            IsMasterActive = Mode == VMMode.View;
            IsDetailActive = Mode is VMMode.Create or VMMode.Edit or VMMode.Copy;
            SetModeText(value);
        }

        /// <summary>
        /// The handlers are removed from the outgoing item before the swap, so items that are no
        /// longer selected stop triggering Save re-evaluation.
        /// </summary>
        partial void OnCurrentViewModelChanging(Tvm value)
        {
            if (CurrentViewModel is not null)
            {
                CurrentViewModel.PropertyChanged -= CurrentViewModel_OnPropertyChanged;
                CurrentViewModel.ErrorsChanged -= CurrentViewModel_ErrorsChanged;
            }
            AfterOnCurrentViewModelChanging();
        }
        /// <summary>
        /// Wires the new item's validation events to Save.
        /// </summary>
        partial void OnCurrentViewModelChanged(Tvm value)
        {
            if (CurrentViewModel is not null)
            {
                CurrentViewModel.PropertyChanged += CurrentViewModel_OnPropertyChanged;
                CurrentViewModel.ErrorsChanged += CurrentViewModel_ErrorsChanged;
            }
            // The detail panel is visible whenever an item is selected, in any mode.
            IsDetailVisible = CurrentViewModel is not null;
            AfterCurrentViewModelChanged(value);
        }
        #endregion partial void OnChanged
    }
}
