/*
 * Shows a dialog for choosing a from/to date range over any element, then returns whether the
 * primary button closed it. Setting either date property also writes the picker, so the dialog
 * opens showing the dates passed in. The accept handler keeps the dialog open while the start date
 * lies after the end date. The extension method then copies the dialog's dates into static
 * properties for callers to read.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Interop;

namespace EinkaufsMonitor.Views.Dialog;

public sealed partial class AktualisierenDialog : ContentDialog
{
    public AktualisierenDialog()
    {
        InitializeComponent();
    }

    private DateTimeOffset _vonDatum;

    public DateTimeOffset VonDatum
    {
        get => _vonDatum;
        set
        {
            _vonDatum = value;
            // Keeps the picker in step, so the dialog opens on the passed date rather than the
            // picker's default.
            VonDatePicker.Date = value;
        }
    }

    private DateTimeOffset _bisDatum;

    public DateTimeOffset BisDatum
    {
        get => _bisDatum;
        set
        {
            _bisDatum = value;
            BisDatePicker.Date = value;
        }
    }

    private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
    }

    private void UebernehmenClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Example: from the 10th to the 5th sets Cancel, so the dialog stays open and neither date
        // is stored.
        if (VonDatePicker.Date > BisDatePicker.Date)
        {
            args.Cancel = true;
            return;
        }

        VonDatum = VonDatePicker.Date;
        BisDatum = BisDatePicker.Date;
    }
}

public static class RefreshDialog
{
    public static DateTimeOffset VonDatum { get; set; }

    public static DateTimeOffset BisDatum { get; set; }

    public static async Task<bool> RefreshDialogAsync(
        this FrameworkElement element, DateTimeOffset vonDatum, DateTimeOffset bisDatum)
    {
        var dialog = new AktualisierenDialog();
        dialog.XamlRoot = element.XamlRoot;
        dialog.RequestedTheme = element.ActualTheme;
        dialog.VonDatum = vonDatum;
        dialog.BisDatum = bisDatum;
        var result = await dialog.ShowAsync();
        // After a cancel the dialog still holds the dates passed in, so the statics receive those
        // unchanged.
        VonDatum = dialog.VonDatum;
        BisDatum = dialog.BisDatum;
        // Only the primary button counts as confirmation; cancelling or closing returns false.
        return result == ContentDialogResult.Primary;
    }
}
