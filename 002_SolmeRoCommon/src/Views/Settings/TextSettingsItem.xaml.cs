/*
 * Code-behind for a text settings row whose content comes from its markup.
 */
using SolmeRo.Common.Data.Types.Setting;

using Microsoft.UI.Xaml.Controls;

namespace SolmeRo.Common.Views.Settings;

public sealed partial class TextSettingsItem : UserControl
{
    public TextSettingsItem()
    {
        InitializeComponent();
    }
}
