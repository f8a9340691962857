/*
 * Base view model that mirrors a data object of type T into its own public properties and writes
 * edits back to it. Assigning Model copies model properties into same-named, same-typed, writable
 * view-model properties. After that, each property change notification is forwarded into the model
 * by name. Both directions share the cached PropertyInfo arrays, so write-back only starts once a
 * non-null model has been assigned. Validation error changes are routed to the subclass through
 * OnErrorsChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SolmeRo.Common.Data;
using SolmeRo.CommonBL.Data.Types;
using Serilog;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace SolmeRo.Common.ViewModels.Data
{
    public abstract partial class DataViewModelBase<T> : ObservableValidator where T : Base, new()
    {
        [ObservableProperty] private T model;

        #region Relection
        private PropertyInfo[] _vmProperties;
        private PropertyInfo[] _modelProperties;
        /// <summary>
        /// True while InitPropertiesFromModel copies values, so OnPropertyChanged does not write
        /// them straight back into the model being read.
        /// </summary>
        private bool _initProperties;
        #endregion Relection

        protected abstract void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e);

        public virtual string DisplayText { get; }
        public virtual string DisplayDetail { get; }

        protected DataViewModelBase(T model)
        {
            Model = model;
            // Both constructors subscribe, so a subclass receives validation error changes
            // whichever constructor it uses.
            ErrorsChanged += OnErrorsChanged;
        }

        protected DataViewModelBase() : base()
        {
            ErrorsChanged += OnErrorsChanged;
        }

        public void Validate()
        {
            // Runs the DataAnnotations attributes on the view-model properties; results arrive
            // through ErrorsChanged.
            ValidateAllProperties();
        }

        partial void OnModelChanged(T value)
        {
            ModelChanged(value);
        }
        protected virtual void ModelChanged(T model)
        {
            InitPropertiesFromModel(model);
        }

        protected virtual void InitPropertiesFromModel(T model)
        {
            if (model == null)
            {
                return;
            }

            _initProperties = true;
            try
            {
                _modelProperties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                _vmProperties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (var mprop in _modelProperties)
                {
                    foreach (var vmprop in _vmProperties)
                    {
                        // Example: a model string Name matches a view-model string Name, but a
                        // view-model int Name or a getter-only Name is skipped.
                        if (vmprop.Name == mprop.Name && vmprop.PropertyType == mprop.PropertyType && vmprop.CanWrite)
                        {
                            vmprop.SetValue(this, mprop.GetValue(model));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends the copy: properties not yet reached keep their previous
                // values, and the finally block still clears the flag.
                return;
            }
            finally
            {
                _initProperties = false;
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (_initProperties)
            {
                return;
            }

            // Both arrays stay null until a non-null model has been initialized, so changes raised
            // before that are not forwarded.
            if (_modelProperties == null)
            {
                return;
            }
            if (_vmProperties == null)
            {
                return;
            }

            var mprop = _modelProperties.FirstOrDefault(p => p.Name == e.PropertyName);
            var vmprop = _vmProperties.FirstOrDefault(p => p.Name == e.PropertyName);

            // A property present on only one side, or a notification with another name, is
            // ignored.
            if (mprop == null || vmprop == null)
            {
                return;
            }

            if (mprop.PropertyType != vmprop.PropertyType)
            {
                return;
            }

            if (!mprop.CanWrite)
            {
                return;
            }

            var value = vmprop.GetValue(this);
            // The value is written into the current Model, so the data object changes as soon as a
            // bound view-model property does.
            mprop.SetValue(Model, value);
        }

        ~DataViewModelBase()
        {
            ErrorsChanged -= OnErrorsChanged;
        }
    }
}
