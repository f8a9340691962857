/*
 * Editable view model for a User, in which the CommunityToolkit source generator turns each
 * annotated field into a bindable property. UserName and Abbreviation are validated on every set,
 * and their first error is copied into plain properties for the view. UserRoles is kept in the
 * model as one ';'-separated string.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SolmeRo.CommonBL.Data.Types;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SolmeRo.Common.ViewModels.Data;

internal partial class UserViewModel : DataViewModelBase<User>
{

    #region Properties

    /// <summary>
    /// Together these attributes allow 2 to 20 characters made only of letters, digits and '-';
    /// Required also rejects empty or whitespace text.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required(ErrorMessage = "Benutzername erforderlich")]
    [MinLength(2, ErrorMessage = "Mindestens zwei Zeichen")]
    [StringLength(20, ErrorMessage = "Maximal 20 Zeichen")]
    [NoSpecialCharacters]
    [NotifyPropertyChangedFor(nameof(DisplayText))]
    string userName;

    [ObservableProperty]
    bool hasUserNameError;

    [ObservableProperty]
    string userNameError;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required(ErrorMessage = "Abkürzung erforderlich")]    
    [MinLength(2, ErrorMessage = "Mindestens zwei Zeichen")]
    [StringLength(20, ErrorMessage = "Maximal 20 Zeichen")]
    [NoSpecialCharacters]
    [NotifyPropertyChangedFor(nameof(DisplayText))]
    string abbreviation;

    [ObservableProperty]
    bool hasAbbreviationError;

    [ObservableProperty]
    string abbreviationError;

    [ObservableProperty]
    string email;

    [ObservableProperty]
    string substitutes;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayDetail))]
    string firstName;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayDetail))]
    string lastName;

    [ObservableProperty]
    bool active;

    [ObservableProperty]
    bool isAdmin;

    [ObservableProperty]
    bool forceNewPassword;

    [ObservableProperty]
    bool canDisableUser = true;

    [ObservableProperty]
    List<string> userRoles = new List<string>();

    #endregion

    public UserViewModel()
    {

    }
    public UserViewModel(User model) : base(model) { }

    public override string DisplayText => Model.UserName;

    public override string DisplayDetail => Model.FullName;

    /// <summary>
    /// Runs only when a different list is assigned; adding to or removing from the current list
    /// leaves Model.UserRoles unchanged.
    /// </summary>
    partial void OnUserRolesChanged(List<string> value)
    {
        Model.UserRoles = string.Join(';', value);
    }

    protected override void InitPropertiesFromModel(User model)
    {
        base.InitPropertiesFromModel(model);
        if (model == null) return;

        // Split keeps empty entries: an empty string gives one empty role, and "Admin;User" gives
        // two roles. Assigning the list writes it back to the model through OnUserRolesChanged.
        if (model.UserRoles == null)
            UserRoles = new List<string>();
        else
            UserRoles = model.UserRoles.Split(';', StringSplitOptions.None).ToList();

        // Validating right after loading shows errors in stored data immediately, not only after
        // the user edits a field.
        ValidateAllProperties();
    }

    protected override void OnErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
    {
        // Each errors change re-reads the first message per property, so the view shows one
        // message per field.
        UserNameError = GetErrors(nameof(UserName)).FirstOrDefault()?.ErrorMessage;
        HasUserNameError = !string.IsNullOrEmpty(UserNameError);

        AbbreviationError = GetErrors(nameof(Abbreviation)).FirstOrDefault()?.ErrorMessage;
        HasAbbreviationError = !string.IsNullOrEmpty(AbbreviationError);
    }


}
