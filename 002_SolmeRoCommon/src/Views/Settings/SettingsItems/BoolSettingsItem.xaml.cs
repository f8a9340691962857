/*
 * Code-behind for the list row of a bool setting; the constructor only runs InitializeComponent.
 */
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types.Setting;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Windows.UI.Core;
using SolmeRo.Common.ViewModels;

namespace SolmeRo.Common.Views.Settings.SettingsItems
{
    public sealed partial class BoolSettingsItem : UserControl
    {
        public BoolSettingsItem()
        {
            InitializeComponent();
        }
    }
}
