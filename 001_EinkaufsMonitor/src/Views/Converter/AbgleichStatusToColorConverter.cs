using EinkaufsMonitorBL.Data.Types.HT;
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace EinkaufsMonitor.Views.Converter
{
    public class AbgleichStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Handle BestellungAbgleichStatus
            if (value is BestellungAbgleichStatus bestellStatus)
            {
                // Each call creates a new brush; any status not listed, including other types,
                // falls back to black.
                return bestellStatus switch
                {
                    BestellungAbgleichStatus.Zurückgewiesen => new SolidColorBrush(Colors.Gray),
                    BestellungAbgleichStatus.Vollständig => new SolidColorBrush(Colors.LightGreen),
                    BestellungAbgleichStatus.Teillieferung => new SolidColorBrush(Colors.Yellow),
                    BestellungAbgleichStatus.Fehlmengen => new SolidColorBrush(Colors.Red),
                    _ => new SolidColorBrush(Colors.Black)
                };
            }

            // Handle PositionAbgleichStatus
            if (value is PositionAbgleichStatus positionStatus)
            {
                // The Bestandgemindert states share the colour of their plain counterpart, so a
                // cell tells them apart only by its value, not its colour.
                return positionStatus switch
                {
                    PositionAbgleichStatus.NichtLieferungspflichtig => new SolidColorBrush(Colors.Gray),
                    PositionAbgleichStatus.Erfüllt or PositionAbgleichStatus.BestandgemindertErfüllt => new SolidColorBrush(Colors.LightGreen),
                    PositionAbgleichStatus.Teillieferung or PositionAbgleichStatus.BestandgemindertTeil => new SolidColorBrush(Colors.Yellow),
                    PositionAbgleichStatus.Überlieferung => new SolidColorBrush(Colors.DodgerBlue),
                    PositionAbgleichStatus.Fehlmenge or PositionAbgleichStatus.BestandgemindertNichtLf => new SolidColorBrush(Colors.Red),
                    _ => new SolidColorBrush(Colors.Black)
                };
            }

            return new SolidColorBrush(Colors.Black);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
