/*
 * Code-behind for a XAML user control that adds no logic of its own, so everything the control
 * shows comes from its markup.
 */
using Microsoft.UI.Xaml.Controls;

using SolmeRo.Common.ViewModels;

namespace SolmeRo.Common.Views.Settings.SettingEditors
{
    public sealed partial class ActionSettingsEditor : UserControl
    {
        #region Initialization

        public ActionSettingsEditor()
        {
            // InitializeComponent loads the paired XAML and must run first.
            this.InitializeComponent();
        }

        #endregion
    }
}
