/*
 * Turns a bound bool into a background brush. True gives light green, while false, null or any
 * non-bool value gives a transparent brush so the underlying background shows through.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace EinkaufsMonitor.Views.Converter
{
    /// <summary>
    /// Konvertiert einen bool-Wert in eine Hintergrundfarbe:
    /// true = LightGreen, false = Transparent
    /// </summary>
    public class BoolToBestellStatusColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            if (value == null)
                return new SolidColorBrush(Colors.Transparent);

            if (value is bool boolValue)
            {
                if (boolValue == true)
                    return new SolidColorBrush(Colors.LightGreen);
            }

            return new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// One-way only, because ConvertBack throws if a binding writes back.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
