/*
 * Event data carrying an Autofac ContainerBuilder, which stays null until a caller assigns it.
 */
using Autofac;
using System;
using Microsoft.UI.Xaml.Controls;

namespace SolmeRo.Common;

public class OnSetupContainerEventArgs : EventArgs
{
    public ContainerBuilder? Builder { get; set; }

    public OnSetupContainerEventArgs()
    {

    }
}
