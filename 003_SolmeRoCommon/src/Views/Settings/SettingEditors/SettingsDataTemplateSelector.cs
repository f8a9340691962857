/*
 * Picks one of eight DataTemplates for a CurrentSettingViewModel by reading the Type string of its
 * CurrentSetting. The templates are assigned from outside, typically in XAML, and any template
 * left unset makes that case return null.
 */
namespace SolmeRo.Common.Views.Settings.SettingEditors
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;


    using SolmeRo.Common.ViewModels;

    class SettingsDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectTextSettingTemplate { get; set; }
        public DataTemplate SelectMultilineSettingTemplate { get; set; }

        public DataTemplate SelectBoolSettingTemplate { get; set; }

        public DataTemplate SelectNumericSettingTemplate { get; set; }
        public DataTemplate SelectPasswordSettingTemplate { get; set; }
        public DataTemplate SelectFolderSettingTemplate { get; set; }
        public DataTemplate SelectOptionsSettingTemplate { get; set; }
        public DataTemplate SelectActionSettingTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item == null) return null;
            // A direct cast, so a non-null item of any other type throws an InvalidCastException
            // instead of returning null.
            var setting = (CurrentSettingViewModel)item;
            if( setting == null) return null;
            var newsetting = setting.CurrentSetting;
            if (newsetting == null) return null;
            // Matching is exact and case-sensitive, so a Type of "Bool" matches none of these
            // checks and gets the text template.
            if(newsetting.Type == "text") return SelectTextSettingTemplate;
            if(newsetting.Type == "multiline") return SelectMultilineSettingTemplate;
            if(newsetting.Type == "bool") return SelectBoolSettingTemplate;
            if(newsetting.Type == "numeric") return SelectNumericSettingTemplate;
            if (newsetting.Type == "password") return SelectPasswordSettingTemplate;
            if (newsetting.Type == "folder") return SelectFolderSettingTemplate;
            if (newsetting.Type == "options") return SelectOptionsSettingTemplate;
            if (newsetting.Type == "action") return SelectActionSettingTemplate;
            // Any unlisted Type, including null, falls back to the text template. A null item or a
            // missing CurrentSetting yields no template at all.
            return SelectTextSettingTemplate;
        }

        protected override DataTemplate SelectTemplateCore(object item)
        {
            // The container is never read, so both overloads give the same result.
            return SelectTemplateCore(item, null);
        }
    }
}
