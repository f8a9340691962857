/*
 * Chooses the list-row template for a Settings item from its Type string: "bool", "password" and
 * "action" get their own templates, and every other type uses TextSettingTemplate. A null item
 * returns no template.
 */
using SolmeRo.CommonBL.Data.Types;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;

namespace SolmeRo.Common.Views.Settings.SettingsItems
{
    class SettingsListItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextSettingTemplate { set; get; }
        public DataTemplate BoolSettingTemplate { set; get; }
        public DataTemplate PasswordSettingTemplate { set; get; }
        public DataTemplate ActionSettingTemplate { set; get; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            // Any non-null item that is not a Settings makes this cast throw InvalidCastException.
            SolmeRo.CommonBL.Data.Types.Settings setting = (SolmeRo.CommonBL.Data.Types.Settings)item;
            if (setting == null)
            {
                return null;
            }

            // These are exact, case-sensitive string comparisons, so "Bool" falls through to the
            // text template.
            if (setting.Type == "bool")
            {
                return BoolSettingTemplate;
            }

            if (setting.Type == "password")
            {
                return PasswordSettingTemplate;
            }

            if (setting.Type == "action")
            {
                return ActionSettingTemplate;
            }

            return TextSettingTemplate;
        }

        /// <summary>
        /// Forwards with a null container, which the selection does not use.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item)
        {
            return SelectTemplateCore(item, null);
        }
    }
}
