/*
 * Code-behind for the bool setting editor control; its constructor does nothing beyond
 * InitializeComponent, which builds the control from its XAML.
 */
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types.Setting;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Windows.UI.Core;
using SolmeRo.Common.ViewModels;
using SolmeRo.Common.Views.Converter;
using Window = Microsoft.UI.Xaml.Window;

namespace SolmeRo.Common.Views.Settings.SettingEditors
{
    public sealed partial class BoolSettingsEditor : UserControl
    {
        public BoolSettingsEditor()
        {
            InitializeComponent();
        }
    }
}
