/*
 * Builds the settings page with one non-closable tab per settings group that the settings service
 * reports, each holding an editor control set up for that group, and tells every editor when the
 * page is left.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using SolmeRo.CommonBL.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace SolmeRo.Common.Views.Settings;

public sealed partial class SettingsPage : Page
{
    public SettingsPage()
    {
        this.InitializeComponent();

        List<string> settingsGroups = AppCommon.Container.Resolve<ISettingsService>()
                                               .GetSettingGroups().ToList();

        // A group named Hidden gets no tab.
        if (settingsGroups.Contains("Hidden"))
        {
            settingsGroups.Remove("Hidden");
        }

        foreach (string settingsGroup in settingsGroups)
        {
            TabViewItem addedTabViewItem = new TabViewItem();
            addedTabViewItem.Header = settingsGroup;
            addedTabViewItem.IsClosable = false;

            SettingsEditorControl settingsEditorControl =
                new SettingsEditorControl();

            // The editor is initialized with the same group name that serves as the tab header.
            settingsEditorControl.Init(settingsGroup);
            addedTabViewItem.Content = settingsEditorControl;

            this.SettingsTabView.TabItems.Add(addedTabViewItem);
        }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        // OfType skips tab items that are not TabViewItem objects, and tabs whose content is not
        // an editor control are passed over.
        foreach (TabViewItem tabViewItem in SettingsTabView.TabItems.OfType<TabViewItem>())
        {
            if ((tabViewItem.Content is SettingsEditorControl settingsEditorControl))
            {
                settingsEditorControl.NavigatedFrom();
            }
        }
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
    }
}
