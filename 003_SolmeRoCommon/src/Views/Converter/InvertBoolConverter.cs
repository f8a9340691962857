using Microsoft.UI.Xaml.Data;
using System;


namespace SolmeRo.Common.Views.Converter
{
    /// <summary>
    /// Gives the opposite of a bool; a non-bool value counts as false, so it gives true.
    /// </summary>
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return !(value is bool b && b);
        }
    }
}
