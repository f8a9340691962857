/*
 * Chooses the editor template for a CurrentSettingViewModel from the Type string of its
 * CurrentSetting. The eight template properties are assigned from outside, often in XAML
 * resources, and each is returned for one Type value. A null item or null setting yields no
 * template, and any unlisted Type falls back to the text template.
 */
using SolmeRo.Common.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SolmeRo.Common.Views.Settings.SettingEditors
{
    internal class SettingsDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A template left unset makes the selector return null for its Type.
        /// </summary>
        public DataTemplate SelectTextSettingTemplate { set; get; }
        public DataTemplate SelectMultilineSettingTemplate { set; get; }
        public DataTemplate SelectBoolSettingTemplate { set; get; }
        public DataTemplate SelectNumericSettingTemplate { set; get; }
        public DataTemplate SelectPasswordSettingTemplate { set; get; }
        public DataTemplate SelectFolderSettingTemplate { set; get; }
        public DataTemplate SelectOptionsSettingTemplate { set; get; }
        public DataTemplate SelectActionSettingTemplate { set; get; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            // A non-null item of any other type makes this cast throw InvalidCastException.
            CurrentSettingViewModel viewModel = (CurrentSettingViewModel)item;
            if (viewModel == null) {
                return null;
            }
            var setting = viewModel.CurrentSetting;
            if (setting == null)
            {
                return null;
            }

            // Matching is exact and case-sensitive, so "Bool" takes the default branch and gets
            // the text editor.
            switch (setting.Type)
            {
                case "text": return SelectTextSettingTemplate;
                case "multiline": return SelectMultilineSettingTemplate;
                case "bool": return SelectBoolSettingTemplate;
                case "numeric": return SelectNumericSettingTemplate;
                case "password": return SelectPasswordSettingTemplate;
                case "folder": return SelectFolderSettingTemplate;
                case "options": return SelectOptionsSettingTemplate;
                case "action": return SelectActionSettingTemplate;
                default: return SelectTextSettingTemplate;
            }
        }

        /// <summary>
        /// The container-less overload forwards with a null container, which the selection never
        /// reads.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item)
        {
            return SelectTemplateCore(item, null);
        }
    }
}
