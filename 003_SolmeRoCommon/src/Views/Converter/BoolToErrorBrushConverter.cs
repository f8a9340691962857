using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;


namespace SolmeRo.Common.Views.Converter
{
    /// <summary>
    /// Frames a field with an error in red: true = Red, false (and any non-bool value) = Transparent.
    /// </summary>
    public class BoolToErrorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool hasError && hasError)
                return new SolidColorBrush(Colors.Red);

            return new SolidColorBrush(Colors.Transparent);
        }

        public object? ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
