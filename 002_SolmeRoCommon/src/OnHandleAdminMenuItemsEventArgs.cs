/*
 * Event data holding a single settable boolean, IsAdmin, for its handlers.
 */
using System;
using Microsoft.UI.Xaml.Controls;

namespace SolmeRo.Common;

public class OnHandleAdminMenuItemsEventArgs : EventArgs
{
    public bool IsAdmin { get; set; }
}
