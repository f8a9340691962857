/*
 * Two-way converter between a string flag and bool. The strings "true" in any letter case and "1"
 * become true. Every other string, null and every non-string become false. In the other direction,
 * only a boolean true gives "true", and everything else gives "false".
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
                return false;

            if (value is string)
            {
                var richtig = (string)value;
                // Only an exact match after lowering counts, so " 1" with spaces or "yes" converts
                // to false.
                if (richtig.ToLower().Equals("true"))
                    return true;
                if (richtig.ToLower().Equals("1"))
                    return true;

                return false;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (value is bool)
            {
                var richtig = (bool)value;
                if (richtig == true)
                    return "true";
            }

            // Null, false and non-bool values all end up here.
            return "false";
        }
    }
}
