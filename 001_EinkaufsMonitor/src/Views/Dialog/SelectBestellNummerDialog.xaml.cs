/*
 * Shows a modal picker of purchase orders read from the KWP data service, lets the user narrow the
 * list with one free-text filter, and passes the chosen row to callers through static properties.
 * The dialog loads its rows in the constructor and reloads them whenever the checkbox switches
 * between two queries. Every load re-applies the current filter text. A row is picked either by
 * the primary button, which stores it in SelectedBestellNummer, or by a double-tap, which stores
 * it in Tag and closes the dialog. SelectBestellNummerDialogAsync checks both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using CommunityToolkit.Mvvm.Messaging;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Types;
using SolmeRo.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace EinkaufsMonitor.Views.Dialog;


public sealed partial class SelectBestellNummerDialog : ContentDialog
{
    /// <summary>
    /// Holds the full result of the last load. The filter always works on this list, never on the
    /// grid's current rows.
    /// </summary>
    private List<BestellNummerInfo> _bestellInfos;
    /// <summary>
    /// False selects orders by their progress value and true selects orders created in the last 24
    /// months. Only the checkbox handlers set it, right before a reload.
    /// </summary>
    private bool _alle;
    public BestellNummerInfo SelectedBestellNummer { get; set; }

    public SelectBestellNummerDialog()
    {
        this.InitializeComponent();
        ContainerGrid.Width = 1200;
        ContainerGrid.Height = 1200;
        // Must come after InitializeComponent, because the load ends by reading FilterTextbox and
        // setting the grid's ItemsSource.
        GetBestellNummerInfos();

    }

    private void GetBestellNummerInfos()
    {
        List<BestellNummerInfo> bestellungen = new List<BestellNummerInfo>();
        IKwpDataService kwpService = AppCommon.Container.Resolve<IKwpDataService>();

        try
        {
            kwpService.Bestellungen.Connect();
            kwpService.Adressen.Connect();

            // All addresses are fetched once and then searched in memory for each order's supplier
            // name.
            var adrAdressen = kwpService.Adressen.AdrAdressenAccess.GetItems();

            List<Bestellung> kwpBestellungen;
            // Both queries sort by BestellNr descending, so the highest number is listed first.
            if (!_alle)
                kwpBestellungen = kwpService.Bestellungen.BestellungAccess.GetItemsWhere(b => b.BestellFortschritt < 7).OrderByDescending(b => b.BestellNr).ToList();
            else
                kwpBestellungen = kwpService.Bestellungen.BestellungAccess.GetItemsWhere(b => b.DateCreate > DateTime.Now.AddMonths(-24)).OrderByDescending(b => b.BestellNr).ToList();

            // Lieferant stays null when no address has an AdrNrGes equal to the order's
            // BestellAdr. FirstOrDefault scans the address list again for every order.
            bestellungen = kwpBestellungen.Select(b => new BestellNummerInfo
            {
                BestellNr = b.BestellNr,
                ProjektNr = b.VorgangsNr,
                Kommission = b.KomName,
                Bezeichnung = b.Bezeichnung,
                Sachbearbeiter = b.SachBearb,
                Lieferant = adrAdressen.FirstOrDefault(a => a.AdrNrGes == b.BestellAdr)?.Name
                
            }).ToList();

            
        }
        finally
        {
            // Runs even when a query throws, so both connections are closed. The exception still
            // propagates and _bestellInfos keeps its previous list.
            kwpService.Bestellungen.Disconnect();
            kwpService.Adressen.Disconnect();
        }

        _bestellInfos = bestellungen;
        // Re-applies the text already in the filter box to the new list. The handler ignores its
        // arguments, so passing nulls works.
        FilterTextbox_OnTextChanged(null,null);
    }

    private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        
    }

    /// <summary>
    /// Primary-button handler. SelectBestellNummerDialogAsync reads the stored value once ShowAsync
    /// returns Primary.
    /// </summary>
    private void SelectBestellNummerClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        BestellNummerInfo bestellung = BestellDataGrid.SelectedItem as BestellNummerInfo;
        SelectedBestellNummer = bestellung;
    }

    private void FilterTextbox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(FilterTextbox.Text))
        {
            BestellDataGrid.ItemsSource = _bestellInfos;
            return;
        }

        // Matches a case-insensitive substring on six fields, using the lowercased, trimmed filter
        // text. For example, ' 4711 ' matches a ProjektNr of 'P-4711'. A null field never matches,
        // and text of only spaces trims to empty, which every non-null field contains.
        var filteredItems = _bestellInfos.Where(b =>
            (b.ProjektNr != null && b.ProjektNr.ToLower().Contains(FilterTextbox.Text.ToLower().Trim())) ||
            (b.BestellNr != null && b.BestellNr.ToLower().Contains(FilterTextbox.Text.ToLower().Trim())) ||
            (b.Bezeichnung != null && b.Bezeichnung.ToLower().Contains(FilterTextbox.Text.ToLower().Trim())) ||
            (b.Kommission != null && b.Kommission.ToLower().Contains(FilterTextbox.Text.ToLower().Trim())) ||
            (b.Lieferant != null && b.Lieferant.ToLower().Contains(FilterTextbox.Text.ToLower().Trim())) ||
            (b.Sachbearbeiter != null && b.Sachbearbeiter.ToLower().Contains(FilterTextbox.Text.ToLower().Trim()))
            ).ToList();
        BestellDataGrid.ItemsSource = filteredItems;
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        BestellNummerInfo bestellung = BestellDataGrid.SelectedItem as BestellNummerInfo;
        // Keeps the primary button usable only while a row is selected.
        IsPrimaryButtonEnabled = bestellung != null;
    }

    private void OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (BestellDataGrid.SelectedItem == null) return;
        // Tag carries the pick because Hide makes ShowAsync return None rather than Primary.
        Tag = BestellDataGrid.SelectedItem;
        Hide();
    }

    private void AlleCheckbox_OnChecked(object sender, RoutedEventArgs e)
    {
        _alle = true;
        GetBestellNummerInfos();
    }

    private void AlleCheckbox_OnUnchecked(object sender, RoutedEventArgs e)
    {
         _alle = false;
        GetBestellNummerInfos();
    }
}

/// <summary>
/// One grid row, holding the order fields that are shown and searched by the filter.
/// </summary>
public class BestellNummerInfo
{
    public string BestellNr { get; set; }
    public string ProjektNr { get; set; }
    public string Kommission { get; set; }
    public string Bezeichnung { get; set; }
    public string Sachbearbeiter { get; set; }
    public string Lieferant { get; set; }
    
}

/// <summary>
/// Passes the last pick to the rest of the app through static properties. They keep their old
/// values when nothing is picked.
/// </summary>
public static class SelectBestellNummer
{
    public static string ProjektNummer { get; set; }
    public static string BestellNummer { get; set; }
    public static string Sachbearbeiter { get; set; }


    public static async Task<bool> SelectBestellNummerDialogAsync(this FrameworkElement element)
    {
        SelectBestellNummerDialog dialog = new SelectBestellNummerDialog();
        // A ContentDialog needs the XamlRoot of an element that is already shown before it can
        // open. The theme is copied so the dialog matches its caller.
        dialog.XamlRoot = element.XamlRoot;
        dialog.RequestedTheme = element.ActualTheme;

        ContentDialogResult result = await dialog.ShowAsync();

        // The double-tap path is checked first, because it ends with the result None.
        BestellNummerInfo bestellung = dialog.Tag as BestellNummerInfo;

        if (bestellung != null)
        {
            SelectBestellNummer.ProjektNummer = bestellung.ProjektNr;
            SelectBestellNummer.BestellNummer = bestellung.BestellNr;
            SelectBestellNummer.Sachbearbeiter = bestellung.Sachbearbeiter;

            return true;
        }

        if (result == ContentDialogResult.Primary)
        {
            SelectBestellNummer.ProjektNummer = dialog.SelectedBestellNummer.ProjektNr;
            SelectBestellNummer.BestellNummer = dialog.SelectedBestellNummer.BestellNr;
            SelectBestellNummer.Sachbearbeiter = dialog.SelectedBestellNummer.Sachbearbeiter;
            
            return true;
        }
        return false;
    }
}
