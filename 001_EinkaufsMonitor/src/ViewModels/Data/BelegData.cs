/*
 * Wraps a Beleg for display by copying every public Beleg property into the new object through
 * reflection. On top of that copy it exposes derived read-only values: due-date validity,
 * check-status tuples with combined text, KWP flags read through extension methods, and a text
 * label for the receipt status code.
 */
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.Types.HT;
using System;
using System.Reflection;

namespace EinkaufsMonitor.ViewModels.Data;

public class BelegData : Beleg
{
    public bool FaelligkeitsDatumInvalid
    {
        get
        {
            // A missing due date also counts as invalid, and so does any date before the fixed
            // cutoff built below.
            if (FaelligkeitsDatum.HasValue)
                return FaelligkeitsDatum.Value < new DateTime(2020, 1, 1);
            return true;
        }
    }
    public Tuple<PruefungStatus, string, string> StatusSachlich
    {
        get
        {
            // The tuple holds the status, the display text and the HTML info. Status X with info
            // "abc" gives "X: abc", and empty info leaves just "X".
            PruefungStatus stat = this.GetSachlichStatus(out string info, out string htmlInfo);
            string text = stat.ToString();
            if (!string.IsNullOrEmpty(info))
                text += ": " + info;
            return new Tuple<PruefungStatus, string, string>(stat, text, htmlInfo);
        }
    }
    public Tuple<PruefungStatus, string, string> StatusFachlich
    {
        get
        {
            PruefungStatus stat = this.GetFachlichStatus(out string info, out string htmlInfo);
            string text = stat.ToString();
            if (!string.IsNullOrEmpty(info))
                text += ": " + info;
            return new Tuple<PruefungStatus, string, string>(stat, text, htmlInfo);
        }
    }
    public bool KwpBstGebucht => this.GetKwpBstBooked();
    public bool KwpErbUebertragen => this.GetKwpErTransfered();
    public string KwpErNr => this.GetKwpErNummer();
    public string KwpSachbearbeiter { get => this.GetKwpSachbearb(); set => this.SetKwpSachbearb(value); }
    public string KwpAbtNr => this.GetKwpAbtNr();
    public bool KwpProjektValid => this.GetKwpProjektValid();
    /// <summary>
    /// Valid when KWP reports an order, or when no order number is set at all.
    /// </summary>
    public bool KwpBestellungValid => this.GetKwpIsBestellung() || string.IsNullOrEmpty(BestellNummer);
    public string EingangStatusText
    {
        get
        {
            // Only codes 0, 1 and 10 have labels; any other value shows "Unbekannt".
            if (EingangStatus == 0)
                return "Prüfung";
            if (EingangStatus == 1)
                return "Eingang";
            if (EingangStatus == 10)
                return "Fehlerhaft";
            return "Unbekannt";
        }
    }

    public bool IsGutschrift => this.BelegArt == BelegArtHandler.FromBelegArt(EinkaufsMonitor.BL.Data.Types.HT.BelegArt.Gutschrift);

    public BelegData(Beleg beleg)
    {
        // Inherit the properties of the Beleg class to the view model
        InheritPropertiesFromBase(beleg);
    }

   public void InheritPropertiesFromBase(Beleg beleg)
   {
       // Copies property values one to one, so reference-typed values end up shared between the
       // source Beleg and this object.
       foreach (PropertyInfo propertyInfo in typeof(Beleg).GetProperties())
       {
           object value = propertyInfo.GetValue(beleg);
           propertyInfo.SetValue(this,value);
       }
   }
}
