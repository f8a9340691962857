using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.Views.Dialog;
using Serilog;
using System;
using System.Linq;

namespace EinkaufsMonitor.BL.Data.HT;

/// <summary>
/// Berechnung der Skonto- und Fälligkeitstage aus dem Lieferantenstamm
/// </summary>
public static class Zahlungskonditionen
{

    /// <summary>
    /// schreibt die Konditionen aus dem Lieferantenstamm in den Beleg - und berechnet Datumsangaben und Prozentsätze/Absolutwerte
    /// </summary>
    /// <param name="beleg">Rechnungs-Objekt</param>
    public static void ZkAusLieferantenstamm(Beleg beleg)
    {
        try
        {
            // Without a supplier short code no master data can be matched, so the document keeps
            // its existing terms.
            if (string.IsNullOrEmpty(beleg.LieferantAdressKuerzel))
            {
                Log.Error($"Beleg {beleg.BelegNummer}: Fehler bei der Bestimmung der Zahlungskonditionen aus dem KWP-Lieferanten. Lieferantenkürzel ist leer.");
                return;
            }
            var lieferantenInfos = SelectLieferanten.GetLieferantenInfos()
                .FirstOrDefault(l => l.AdrKuerzel == beleg.LieferantAdressKuerzel);

            // If the supplier has no stored terms, nothing on the document is changed, including
            // any terms already read from the invoice.
            if (lieferantenInfos == null || lieferantenInfos.KwpKonditionenVorhanden == false)
            {
                // kein Kürzel, hier gibt es gar nichts zu tun
                return;
            }
            var skontoProzent = lieferantenInfos.Skonto;
            var skontoTage = lieferantenInfos.SkontoTage;
            var nettoTage = lieferantenInfos.NettoTage;
            DateTime faelligkeitsDatum;
            DateTime skontoDatum1;
            switch (lieferantenInfos.SkontoArt)
            {
                case 0: // Tage
                    faelligkeitsDatum = beleg.BelegDatum.AddDays(nettoTage);
                    skontoDatum1 = beleg.BelegDatum.AddDays(skontoTage);
                    break;
                case 1: // immer am x
                    // For case 1, skontoTage and nettoTage are days of the month, not day counts.
                    // A day number that does not exist in the target month, such as 31 in April,
                    // throws and is logged by the catch below.
                    faelligkeitsDatum = beleg.BelegDatum.DayInMonth(nettoTage);
                    skontoDatum1 = beleg.BelegDatum.DayInMonth(skontoTage);
                     break;
                case 2: // Arbeitstage
                    faelligkeitsDatum = beleg.BelegDatum.AddWorkinDays(nettoTage);
                    skontoDatum1 = beleg.BelegDatum.AddWorkinDays(skontoTage);
                    break;
                case 3: // Nächsten Monat
                    faelligkeitsDatum = beleg.BelegDatum.DayInNextMonth(nettoTage);
                    skontoDatum1 = beleg.BelegDatum.DayInNextMonth(skontoTage);
                    break;
                case 4: // übernächsten Monat
                    faelligkeitsDatum = beleg.BelegDatum.DayInNextNextMonth(nettoTage);
                    skontoDatum1 = beleg.BelegDatum.DayInNextNextMonth(skontoTage);
                    break;
                default:
                    faelligkeitsDatum = beleg.BelegDatum.AddDays(nettoTage);
                    skontoDatum1 = beleg.BelegDatum.AddDays(skontoTage);
                    break;
            };
            beleg.Abbuchung = lieferantenInfos.Abbuchung;
            // These master-data values replace the due date and discount 1 entirely. The discount
            // base is always the gross total.
            beleg.SkontoBasis = beleg.BruttoGesamtBetrag;
            beleg.SkontoProzent1 = skontoProzent;
            beleg.FaelligkeitsDatum = faelligkeitsDatum;
            beleg.SkontoDatum1 = skontoDatum1;
            // For example, 1190.00 at 3 % gives 35.70. Here the discount amount is always derived
            // from the percentage, never stored.
            var skontoBetrag = (beleg.SkontoBasis * beleg.SkontoProzent1) / 100m;
            skontoBetrag = Math.Round(skontoBetrag.Value, 2);
            beleg.SkontoBetrag1 = skontoBetrag;
        }
        catch (Exception e)
        {
            Log.Error(e, $"Rechnung {beleg.BelegNummer}: Fehler bei der Bestimmung der Zahlungskonditionen aus dem KWP-Lieferanten {beleg.LieferantAdressKuerzel}.");
        }

    }


    /// <summary>
    /// gibt das Datum days viele Arbeitstage zu Datum dateTime hinzugezählt aus, (*Montag) bis (*Freitag)
    /// </summary>
    /// <param name="dateTime">Grundtermin</param>
    /// <param name="days">anzahl von Tagen</param>
    /// <returns></returns>
    public static DateTime AddWorkinDays(this DateTime dateTime, int days)
    {
        var retDate = dateTime;
        // Only Monday to Friday are counted; public holidays are not considered. Zero or negative
        // days return the start date unchanged.
        while (days > 0)
        {
            retDate = retDate.AddDays(1);
            // Landing on a weekend only moves the date forward; days are counted down only on
            // weekdays.
            if (retDate.DayOfWeek != DayOfWeek.Saturday && retDate.DayOfWeek != DayOfWeek.Sunday)
            {
                days--;
            }
        }
        return retDate;
    }

    /// <summary>
    /// gibt das Datum day viele Tage dieses Monats aus, wenn nicht bereits vorbei: ansonsten wird der Tag im nächsten Monat zurückgegeben
    /// dienst der Bestimmung von Skonto-Tagen, die am X Tag eines Monats liegen würden
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="day">gewünschter Tag</param>
    /// <returns></returns>
    public static DateTime DayInMonth(this DateTime dateTime, int day)
    {
        var retDate = dateTime;
        // A day that is still to come or is today stays in this month. An earlier day moves to the
        // next month, so 15 with a start date of the 20th gives the 15th of next month.
        if (day < retDate.Day)
        {
            retDate = retDate.AddMonths(1);
        }
        // Throws ArgumentOutOfRangeException if the day does not exist in that month, such as 30
        // in February.
        retDate = new DateTime(retDate.Year, retDate.Month, day);
        return retDate;
    }

    /// <summary>
    /// gibt das Datum day viele Tage im nächsten Monat aus
    /// dienst der Bestimmung von Skonto-Tagen, die am X Tag eines Monats liegen würden
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="day">gewünschter Tag</param>
    /// <returns></returns>
    public static DateTime DayInNextMonth(this DateTime dateTime, int day)
    {
        var retDate = dateTime;
        // AddMonths keeps the year change right, so December goes to January of the next year; the
        // day of the month is then replaced with the given day.
        retDate = retDate.AddMonths(1);
        retDate = new DateTime(retDate.Year, retDate.Month, day);
        return retDate;
    }

    /// <summary>
    /// gibt das Datum day viele Tage im übernächsten Monat aus
    /// dienst der Bestimmung von Skonto-Tagen, die am X Tag eines Monats liegen würden
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="day">gewünschter Tag</param>
    /// <returns></returns>
    public static DateTime DayInNextNextMonth(this DateTime dateTime, int day)
    {
        var retDate = dateTime;
        // Two months ahead, for example from November to January of the next year, with the same
        // rule for impossible days as the other date helpers.
        retDate = retDate.AddMonths(2);
        retDate = new DateTime(retDate.Year, retDate.Month, day);
        return retDate;
    }


}
