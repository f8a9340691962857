using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;


namespace SolmeRo.Common.Views.Converter
{
    /// <summary>
    /// true shows the element, false (and any non-bool value) collapses it. A ConverterParameter
    /// that reads as true ("True") inverts the value first.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var visible = value is bool b && b;
            if (parameter != null && bool.TryParse(parameter.ToString(), out var invert) && invert)
                visible = !visible;

            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
