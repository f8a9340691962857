/*
 * Turns a bound bool into display text, returning "Gebucht" only for true. False, null or any
 * other type gives an empty string, so the bound cell stays blank.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace EinkaufsMonitor.Views.Converter
{
    /// <summary>
    /// Konvertiert einen bool-Wert in einen Text:
    /// true = "Gebucht", false = leer
    /// </summary>
    public class BoolToBstLagerConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            if (value == null)
                return string.Empty;

            if (value is bool boolValue)
            {
                if (boolValue == true)
                    return "Gebucht";
            }

            return string.Empty;
        }

        /// <summary>
        /// One-way only, because ConvertBack throws if called.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
