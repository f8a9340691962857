using CommunityToolkit.Mvvm.ComponentModel;
using SolmeRo.CommonBL.Data.Types;
using System.ComponentModel;
using System.Reflection;
using System;
using System.Linq;

namespace SolmeRo.Common.ViewModels.Data;

#nullable disable warnings

/// <summary>
///     View model base class that serves as a shell around a data entity.
///     - Copies the public properties of the model into the view model properties of the same name and type
///     - Writes changed view model properties back to the model
///     - Validation via <see cref="ObservableValidator" />
/// </summary>
/// <typeparam name="T">Model Class that is being wrapped by the view model</typeparam>
public abstract partial class DataViewModelBase<T> : ObservableValidator where T : Base, new()
{
    /// <summary>
    ///     Underlying data model
    /// </summary>
    [ObservableProperty] private T model;

    PropertyInfo[] _vmProperties;
    PropertyInfo[] _modelProperties;

    /// <summary>
    /// Set while values are copied from the model, so the resulting change notifications are not
    /// written back to the model.
    /// </summary>
    bool _initProperties = false;

    // handled in inheriting class, e.g. to raise property changed events for related viewmodel properties
    protected abstract void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e);

    public virtual string DisplayText { get; }
    public virtual string DisplayDetail { get; }

    protected DataViewModelBase(T model)
    {
        Model = model;
        ErrorsChanged += OnErrorsChanged;
    }

    protected DataViewModelBase()
    {
        ErrorsChanged += OnErrorsChanged;
    }

    /// <summary>
    ///     überprüft alle Properties
    /// </summary>
    public void Validate()
    {
        ValidateAllProperties();
    }

    partial void OnModelChanged(T value)
    {
        ModelChanged(value);
    }

    /// <summary>
    ///     Updates the view model properties with the data from the
    ///     data model.
    /// </summary>
    protected virtual void ModelChanged(T model)
    {
        // create a clone of the entity into the UI for editing
        // Essentially 'unwrapping' the data
        InitPropertiesFromModel(model);
    }

    protected virtual void InitPropertiesFromModel(T model)
    {
        if (model == null) return;
        _initProperties = true;
        try
        {
            // The property lists are refreshed on every model change; until a non-null model has
            // been assigned, nothing is written back.
            _modelProperties = model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            _vmProperties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var modelProperty in _modelProperties)
            {
                foreach (var vmProperty in _vmProperties)
                {
                    // Only properties that match by name and exact type and are writable on the
                    // view model are copied; nullable and non-nullable types do not match.
                    if (vmProperty.Name == modelProperty.Name && vmProperty.PropertyType == modelProperty.PropertyType && vmProperty.CanWrite)
                    {
                        vmProperty.SetValue(this, modelProperty.GetValue(model));
                    }
                }
            }
        }
        catch (Exception)
        {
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
            return;
        // Without a model the property caches are null, so changes stay in the view model.
        if (_modelProperties == null)
            return;
        if (_vmProperties == null)
            return;

        var property = _modelProperties.FirstOrDefault(p => p.Name == e.PropertyName);
        var vmProperty = _vmProperties.FirstOrDefault(p => p.Name == e.PropertyName);

        if (property == null || vmProperty == null)
            return;

        if (property.PropertyType != vmProperty.PropertyType)
            return;

        if (!property.CanWrite)
            return;

        object val = vmProperty.GetValue(this)!;
        // Each property change on the view model is written straight to the model, so the model
        // already holds unsaved edits.
        property.SetValue(Model, val);
    }

    ~DataViewModelBase()
    {
        // The finaliser runs only after the object is unreachable, so this unsubscription does not
        // affect its lifetime.
        ErrorsChanged -= OnErrorsChanged;
    }
}
