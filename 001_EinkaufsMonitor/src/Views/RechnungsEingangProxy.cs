/*
 * Wraps any object in a registered dependency property named Data, so XAML can set and bind it; it
 * defaults to null.
 */
using Microsoft.UI.Xaml;

namespace EinkaufsMonitor.Views;

public class RechnungsEingangProxy : DependencyObject
{
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(object), typeof(RechnungsEingangProxy), new PropertyMetadata(null));

    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }
}
