using Microsoft.UI.Xaml.Data;
using System;
using System.Globalization;


namespace SolmeRo.Common.Views.Converter
{
    /// <summary>
    /// Shows an amount as currency in the current culture (the app runs in de-DE: "1.234,56 €");
    /// null and non-decimal values show as empty.
    /// </summary>
    public class DecimalToCurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is decimal betrag)
                return betrag.ToString("C2", CultureInfo.CurrentCulture);

            return string.Empty;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
