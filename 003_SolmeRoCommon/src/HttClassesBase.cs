/*
 * Declares event-argument classes for container setup, menu setup and admin menu handling, plus a
 * settable holder for an application's name, identifier and version.
 */
using Autofac;
using System;

namespace SolmeRo.Common;

public class OnSetupContainerEventArgs:EventArgs
{
    /// <summary>
    /// Nullable and publicly settable, so a handler may receive this unset.
    /// </summary>
    public ContainerBuilder? Builder { get; set; }
}

public class OnSetupMenuItemsEventArgs : EventArgs
{
}

public class OnHandleAdminMenuItemsEventArgs : EventArgs
{
    public bool IsAdmin { get; set; } 
}

public class AppInitParameter
{
    public string? AppName { get; set; }
    public Guid AppGuid { get; set; }
    public Version? AppVersion { get; set; }
    public string? AppBeta { get; set; }
}
