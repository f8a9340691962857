/*
 * Maps a bound bool to a font weight for emphasis. Only a boxed true gives Bold, while false, null
 * or a non-bool falls back to Normal without throwing.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Data;

namespace EinkaufsMonitor.Views.Converter
{
    /// <summary>
    /// Konvertiert einen bool-Wert in eine FontWeight:
    /// true = Bold, false = Normal
    /// </summary>
    public class BoolToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            if (value is bool boolValue && boolValue)
            {
                return FontWeights.Bold;
            }
            return FontWeights.Normal;
        }

        /// <summary>
        /// One-way only, because ConvertBack throws if called.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            throw new System.NotImplementedException();
        }
    }
}
