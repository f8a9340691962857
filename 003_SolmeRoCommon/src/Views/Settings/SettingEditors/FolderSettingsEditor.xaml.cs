/*
 * Code-behind for a XAML user control whose only logic is a button handler that replaces the text
 * box contents with a directory string.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI.Popups;

using System;

namespace SolmeRo.Common.Views.Settings.SettingEditors
{
    public sealed partial class FolderSettingsEditor : UserControl
    {
        #region Initialization

        public FolderSettingsEditor()
        {
            this.InitializeComponent();
        }

        #endregion

        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The current text is passed in, and whatever string AppCommon.GetDirectory returns
            // overwrites FolderTextBox, even if it is unchanged or empty.
            var folder = await AppCommon.GetDirectory(FolderTextBox.Text);
            FolderTextBox.Text = folder;

        }
    }
}
