/*
 * Code-behind for the folder setting editor, whose button asks AppCommon.GetDirectory for a
 * folder, starting from the text box's current value.
 */
using System;
using SolmeRo.Common.Data;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Windows.UI.Core;
using SolmeRo.Common.ViewModels;
using SolmeRo.Common.Views.Converter;
using Window = Microsoft.UI.Xaml.Window;
using Microsoft.UI.Xaml;

namespace SolmeRo.Common.Views.Settings.SettingEditors
{
    public sealed partial class FolderSettingsEditor : UserControl
    {
        public FolderSettingsEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Whatever GetDirectory returns replaces the text box content, so the value typed before
        /// the click is overwritten.
        /// </summary>
        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var folder = await AppCommon.GetDirectory(this.FolderTextBox.Text);
            this.FolderTextBox.Text = folder;
        }
    }
}
