/*
 * Builds the settings page at construction. It asks the settings service for all group names,
 * drops "Hidden" and adds one non-closable tab per remaining group, each holding an editor control
 * for that group.
 */
using System.Linq;

using Autofac;

using SolmeRo.Common.Interfaces;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace SolmeRo.Common.Views.Settings
{
    public sealed partial class SettingsPage : Page
    {
        public SettingsPage()
        {
            InitializeComponent();

            var settingGroups = AppCommon.Container.Resolve<ISettingsService>().GetSettingGroups().ToList();
            if (settingGroups.Contains("Hidden"))
            {
                settingGroups.Remove("Hidden");
            }

            foreach (var settingGroup in settingGroups)
            {
                var tabViewItem = new TabViewItem
                {
                    Header = settingGroup,
                    IsClosable = false
                };

                var settingsEditorControl = new SettingsEditorControl();
                // Init must run before the control is shown, since it supplies the view model and
                // data context the editor binds to.
                settingsEditorControl.Init(settingGroup);
                tabViewItem.Content = settingsEditorControl;

                // Tabs appear in the order the service returned the groups.
                SettingsTabView.TabItems.Add(tabViewItem);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }
}
