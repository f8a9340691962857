/*
 * Code-behind for a settings row control whose content comes from its markup.
 */
using SolmeRo.Common.Data.Types.Setting;

using Microsoft.UI.Xaml.Controls;

namespace SolmeRo.Common.Views.Settings.SettingsItems;

public sealed partial class ActionSettingsItem : UserControl
{
    public ActionSettingsItem()
    {
        InitializeComponent();
    }
}
