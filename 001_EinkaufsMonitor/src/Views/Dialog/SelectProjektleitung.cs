/*
 * Shows a dialog of active users who hold the Projektleitung, Abteilungsleitung or
 * Geschäftsführung role, sorted by last name, and returns one of them. A user in the dialog's Tag
 * wins; otherwise the selection counts only if the primary button closed the dialog, else null is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using SolmeRo.Common;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using Microsoft.UI.Xaml;

namespace EinkaufsMonitor.Views.Dialog;

public static class SelectProjektleitung
{
    public static async Task<User> SelectProjektleitungDialogAsync(this FrameworkElement element)
    {
        SelectProjektleitungDialog d = new();
        // WinUI ContentDialog needs a XamlRoot to be shown, so it is taken from the calling
        // element.
        d.XamlRoot = element.XamlRoot;
        d.RequestedTheme = element.ActualTheme;
        
        // Users without roles are dropped here so the Contains checks below never run on a null
        // role list.
        List<User> users = AppCommon.Container.Resolve<IUserService>().GetAllUser().Where(u => u.UserRoles != null).ToList();

        d.Users = users.Where(u =>
                        ( u.Active && u.UserRoles.Contains("Projektleitung") ) 
                        || ( u.Active && u.UserRoles.Contains("Abteilungsleitung") ) 
                        || ( u.Active && u.UserRoles.Contains("Geschäftsführung") ))
            .OrderBy(u=>u.LastName).ToList();


        var result = await d.ShowAsync();

        // A null Tag casts to null, so the code falls through to the button result.
        var tag= (User)d.Tag;
        if (tag is not null)
        {
            return tag;
        }
        else if(result == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary)
        {
            return d.SelectedUser;
        }
        return null;



    }
}
