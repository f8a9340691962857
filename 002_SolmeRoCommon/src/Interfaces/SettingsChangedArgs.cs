/*
 * Event data carrying the Settings object that was changed.
 */
using SolmeRo.Common.Data.Types.Setting;

namespace SolmeRo.Common.Interfaces;

public class SettingsChangedArgs : EventArgs
{
    public Settings Setting { get; set; } = null!;
}
