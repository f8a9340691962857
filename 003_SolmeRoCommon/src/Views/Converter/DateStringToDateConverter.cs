/*
 * One-way binding converter that turns a compact string, read as four year digits, two month
 * digits and two day digits, into day.month.year text. Strings shorter than eight characters pass
 * through unchanged, and null or non-string values become empty text.
 */
using Microsoft.UI.Xaml.Data;
using System;


namespace SolmeRo.Common.Views.Converter
{
    public class DateStringToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
                return string.Empty;

            if (value is string)
            {
                string date = (string)value;
                if(date.Length < 8)
                    return date;
                // The digits are sliced without any check, so "12345678" gives y=1234, m=56, d=78
                // and returns "78.56.1234", and characters after the eighth are dropped.
                string y = date.Substring(0, 4);
                string m = date.Substring(4, 2);
                string d = date.Substring(6, 2);
                return $"{d}.{m}.{y}";
            }

            return string.Empty;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
