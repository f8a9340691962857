/*
 * Code-behind for a XAML user control that adds no logic of its own, so all its content comes from
 * markup.
 */
using Microsoft.UI.Xaml.Controls;

namespace SolmeRo.Common.Views.Settings.SettingEditors
{
    public sealed partial class OptionsSettingsEditor : UserControl
    {
        #region Initialization

        public OptionsSettingsEditor()
        {
            // InitializeComponent loads the paired XAML and must run first.
            this.InitializeComponent();
        }

        #endregion
    }
}
