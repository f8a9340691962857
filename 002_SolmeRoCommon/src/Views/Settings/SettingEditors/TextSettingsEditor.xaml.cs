/*
 * Code-behind for the plain text setting editor, also used as the fallback template; the
 * constructor only loads its XAML.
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
    public sealed partial class TextSettingsEditor : UserControl
    {
        public TextSettingsEditor()
        {
            InitializeComponent();
        }
    }
}
