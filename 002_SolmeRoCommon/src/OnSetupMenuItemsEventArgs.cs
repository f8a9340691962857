/*
 * Event data with no members of its own, so raising it only signals handlers.
 */
using System;

namespace SolmeRo.Common;

public class OnSetupMenuItemsEventArgs : EventArgs
{
    public OnSetupMenuItemsEventArgs()
    {

    }
}
