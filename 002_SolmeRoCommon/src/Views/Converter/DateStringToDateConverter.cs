/*
 * Reformats a date string laid out as four-digit year, two-digit month and two-digit day into
 * day.month.year text for a XAML binding; conversion back is not supported and returns null.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SolmeRo.Common.Views.Converter
{
    public class DateStringToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value is string)
            {
                var s = (string)value;
                // Strings under eight characters come back unchanged, so the substrings below
                // cannot run past the end; for "12345678" the result is "78.56.1234", and
                // characters after the eighth are dropped.
                if(s.Length < 8)
                {
                    return s;
                }

                var year = s.Substring(0, 4);
                var month = s.Substring(4, 2);
                var day = s.Substring(6, 2);

                return $"{day}.{month}.{year}";

            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
