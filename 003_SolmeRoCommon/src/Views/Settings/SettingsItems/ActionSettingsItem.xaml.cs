/*
 * Code-behind for an action settings item; it only loads its markup.
 */
using Microsoft.UI.Xaml.Controls;


namespace SolmeRo.Common.Views.Settings.SettingsItems;

public sealed partial class ActionSettingsItem : UserControl
{
    public ActionSettingsItem()
    {
        this.InitializeComponent();
    }
}
