/*
 * Code-behind for the editor control of action settings; the constructor only loads the control's
 * XAML markup through InitializeComponent.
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
    public sealed partial class ActionSettingsEditor : UserControl
    {
        public ActionSettingsEditor()
        {
            InitializeComponent();
        }
    }
}
