/*
 * Chooses a list-item template directly from a Settings object's Type string, recognising only
 * three special types and defaulting to text.
 */
namespace SolmeRo.Common.Views.Settings.SettingsItems
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Documents;
    using Microsoft.UI.Xaml.Media;


    using SolmeRo.CommonBL.Data.Types;

    internal class SettingsListItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextSettingTemplate { get; set; }
        public DataTemplate BoolSettingTemplate { get; set; }
        public DataTemplate PasswordSettingTemplate { get; set; }
        public DataTemplate ActionSettingTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item == null) return null;
            // Unlike the editor selector, this expects the raw Settings object, not a view model;
            // any other type throws on the cast.
            var setting = (Settings) item;
            if (setting == null) return null;
            if( setting.Type == "bool") return BoolSettingTemplate;
            if( setting.Type == "password") return PasswordSettingTemplate;
            if (setting.Type == "action") return ActionSettingTemplate;
            // Exact, case-sensitive matches only, so for example "folder" or "numeric" are shown
            // with the text template here.
            return TextSettingTemplate;
        }

        protected override DataTemplate SelectTemplateCore(object item)
        {
            return SelectTemplateCore(item, null);
        }
    }
}
