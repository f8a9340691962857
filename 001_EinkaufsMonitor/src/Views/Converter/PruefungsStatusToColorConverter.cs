/*
 * Maps a PruefungStatus to a brush for XAML bindings: blue for not checked, red for not released,
 * yellow for released with remark and light green for released. Null and unlisted enum values give
 * black, and the conversion is one-way.
 */
using EinkaufsMonitorBL.Data.Types.HT;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using Microsoft.UI;

namespace EinkaufsMonitor.Views.Converter
{
    public class PruefungsStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
        if (value == null) {
          return new SolidColorBrush(Colors.Black);
        }
        // A non-null value that is not a PruefungStatus skips the switch and gets green, not
        // black.
        if (value is PruefungStatus) {
        switch ((PruefungStatus)value)
        {
          case EinkaufsMonitorBL.Data.Types.HT.PruefungStatus.NichtGeprueft:
            return new SolidColorBrush(Colors.Blue);
          case EinkaufsMonitorBL.Data.Types.HT.PruefungStatus.NichtFreigegeben:
            return new SolidColorBrush(Colors.Red);
          case EinkaufsMonitorBL.Data.Types.HT.PruefungStatus.FreigegebenMitAnmerkung:
            return new SolidColorBrush(Colors.Yellow);
          case EinkaufsMonitorBL.Data.Types.HT.PruefungStatus.Freigegeben:
            return new SolidColorBrush(Colors.LightGreen);
          // Reached by enum values outside the four listed members, such as a cast integer.
          default:
            return new SolidColorBrush(Colors.Black);
        }
      }   else {
        return new SolidColorBrush(Colors.Green);
        
      }

        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Bindings that use this converter must be one-way, because any write-back throws
            // here.
            throw new NotSupportedException();
        }
    }
}
