/*
 * Code-behind for a XAML user control that adds no logic of its own, so everything the control
 * shows comes from its markup.
 */
using Microsoft.UI.Xaml.Controls;

using SolmeRo.Common.ViewModels;

namespace SolmeRo.Common.Views.Settings.SettingsItems
{
    public sealed partial class BoolSettingsItem : UserControl
    {
        #region Constructors
        public BoolSettingsItem()
        {
            // InitializeComponent loads the paired XAML and must run first.
            this.InitializeComponent();
        }
        #endregion
    }
}
