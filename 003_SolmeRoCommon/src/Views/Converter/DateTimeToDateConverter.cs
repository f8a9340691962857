/*
 * Binding converter that shows DateTime or DateTimeOffset values as short date text in the current
 * culture's format. A year before 1980 shows as empty text, and so does a DateTimeOffset year
 * after 9000. Null and any other type also become empty text.
 */
using Microsoft.UI.Xaml.Data;
using System;


namespace SolmeRo.Common.Views.Converter
{
    public class DateTimeToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
                return string.Empty;

            if (value is System.DateTime)
            {
                System.DateTime date = (System.DateTime)value;
                // A year before 1980 counts as no date, so DateTime.MinValue (year 1) shows blank
                // instead of a real-looking date.
                if (date.Year < 1980)
                    return string.Empty;
                return date.ToShortDateString();
            }
            if (value is System.DateTimeOffset)
            {
                System.DateTimeOffset date = (System.DateTimeOffset)value;
                if (date.Year < 1980 || date.Year > 9000)
                    return string.Empty;
                // The offset's DateTime part is its own clock time, without conversion to this
                // machine's time zone.
                return date.DateTime.ToShortDateString();
            }

            return string.Empty;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
