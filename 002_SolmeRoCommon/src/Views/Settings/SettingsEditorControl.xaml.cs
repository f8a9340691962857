/*
 * Hosts the editor for one settings group. Init resolves a view model from the shared container,
 * loads the group into it and makes it the data context.
 */
using Autofac;

using SolmeRo.Common.Data.Types.Setting;
using SolmeRo.Common.ViewModels;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SolmeRo.Common.Views.Settings
{
    public sealed partial class SettingsEditorControl : UserControl
    {
        public SettingsEditorControl()
        {
            InitializeComponent();
        }

        public SettingsEditorViewModel ViewModel { get; set; }

        public void Init(string settingsGroup)
        {
            ViewModel = AppCommon.Container.Resolve<SettingsEditorViewModel>();
            ViewModel.Init(settingsGroup);
            // Set last, so bindings see a view model already loaded with the group.
            DataContext = ViewModel;
        }
    }
}
