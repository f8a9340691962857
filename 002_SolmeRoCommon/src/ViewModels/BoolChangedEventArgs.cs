/*
 * Event arguments that pass one boolean value to handlers.
 */
using System;

namespace SolmeRo.Common.ViewModels;
public class BoolChangedEventArgs : EventArgs
{
    /// <summary>
    /// Defaults to false unless set.
    /// </summary>
    public bool BoolValue { get; set; }
}
