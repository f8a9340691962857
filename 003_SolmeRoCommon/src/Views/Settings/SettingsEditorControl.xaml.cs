/*
 * Edits one settings group: Init resolves a view model from the shared container, initializes it
 * with the group name and binds it, and NavigatedFrom passes the page being left on to it.
 */
using Autofac;
using SolmeRo.Common.ViewModels;
using Microsoft.UI.Xaml.Controls;


namespace SolmeRo.Common.Views.Settings;

public sealed partial class SettingsEditorControl : UserControl
{
    public SettingsEditorViewModel ViewModel { get; set; }

    public SettingsEditorControl()
    {
        this.InitializeComponent();
    }

    public void Init(string settingsGroup)
    {
        ViewModel = AppCommon.Container.Resolve<SettingsEditorViewModel>();
        ViewModel.Init(settingsGroup);
        this.DataContext = ViewModel;
    }

    public void NavigatedFrom()
    {
        // ViewModel stays null until Init runs.
        if (ViewModel != null)
        {
            ViewModel.NavigatedFrom();
        }
    }
}
