/*
 * Maps reconciliation status values of two enum types to solid brushes for binding, so order-level
 * and position-level statuses share one colour scheme. Convert tests the value against each enum
 * type in turn and builds a new brush on every call. Any other value, including null, falls
 * through to black.
 */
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
                // Each of the four order statuses gets its own colour, and an enum value outside
                // those cases yields black.
                return bestellStatus switch
                {
                    BestellungAbgleichStatus.NichtAbgeglichen => new SolidColorBrush(Colors.Gray),
                    BestellungAbgleichStatus.OK => new SolidColorBrush(Colors.LightGreen),
                    BestellungAbgleichStatus.Unvollstaendig => new SolidColorBrush(Colors.Yellow),
                    BestellungAbgleichStatus.Fehlerhaft => new SolidColorBrush(Colors.Red),
                    _ => new SolidColorBrush(Colors.Black)
                };
            }

            // Handle PositionAbgleichStatus
            if (value is PositionAbgleichStatus positionStatus)
            {
                // Two position statuses share green and two share yellow, so the colour alone does
                // not tell them apart; DodgerBlue appears only in this enum's mapping.
                return positionStatus switch
                {
                    PositionAbgleichStatus.NurBestellung => new SolidColorBrush(Colors.Gray),
                    PositionAbgleichStatus.Uebereinstimmung or PositionAbgleichStatus.ManuellOk => new SolidColorBrush(Colors.LightGreen),
                    PositionAbgleichStatus.Teillieferung or PositionAbgleichStatus.MengenDifferenz => new SolidColorBrush(Colors.Yellow),
                    PositionAbgleichStatus.Ueberlieferung => new SolidColorBrush(Colors.DodgerBlue),
                    PositionAbgleichStatus.NurLieferschein => new SolidColorBrush(Colors.Red),
                    _ => new SolidColorBrush(Colors.Black)
                };
            }

            return new SolidColorBrush(Colors.Black);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only one-way bindings are supported, because a binding that writes back lands here
            // and throws.
            throw new NotImplementedException();
        }
    }
}
