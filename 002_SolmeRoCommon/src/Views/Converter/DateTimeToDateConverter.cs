/*
 * Formats a DateTime or DateTimeOffset as short date text for a XAML binding, showing an empty
 * string for null, for other types and for years before 1980; ConvertBack returns null.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SolmeRo.Common.Views.Converter
{
    public class DateTimeToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value is DateTime)
            {
                var dateTime = (DateTime)value;
                // A default DateTime has year 1, so this cutoff shows it as blank instead of a
                // meaningless date.
                if(dateTime.Year < 1980)
                {
                    return string.Empty;
                }

                return dateTime.ToShortDateString();
            }

            if (value is DateTimeOffset)
            {
                var dateTime = (DateTimeOffset)value;
                if (dateTime.Year < 1980)
                {
                    return string.Empty;
                }

                // The DateTime property keeps the value's own clock date without shifting to local
                // time, and ToShortDateString follows the current culture.
                return dateTime.DateTime.ToShortDateString();
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
