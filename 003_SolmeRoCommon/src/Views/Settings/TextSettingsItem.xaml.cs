/*
 * Code-behind for a text settings item; it only loads its markup.
 */
using Microsoft.UI.Xaml.Controls;


namespace SolmeRo.Common.Views.Settings;

public sealed partial class TextSettingsItem : UserControl
{
    public TextSettingsItem()
    {
        this.InitializeComponent();
    }
}
