/*
 * Turns binding text into a bool: "true" in any letter case or "1" give true, everything else
 * gives false; ConvertBack writes a bool back as "true" or "false".
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SolmeRo.Common.Views.Converter
{
    public class TextToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                return false;
            }

            if (value is string)
            {
                var s = (string)value;
                if (s.ToLower().Equals("true"))
                    return true;
                if (s.ToLower().Equals("1"))
                    return true;

                return false;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // A null or non-bool value converts back to "false", as does false.
            if(value is bool)
            {
                var b = (bool)value;
                if (b)
                    return "true";
            }
            return "false";
        }
    }
}
