using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EinkaufsMonitorBL.Data.HT.Skonto;

/// <summary>
/// Liest die Skonto-Zeilen nach der KoSIT-Konvention (XRechnung) aus der Zahlungsbedingung, z.B.
/// "#SKONTO#TAGE=14#PROZENT=2.00#BASISBETRAG=1234.56#". Die Frist zählt in Tagen ab dem Belegdatum.
/// </summary>
internal static class KositTagReader
{
    private const string SkontoTag = "#SKONTO#";

    /// <summary>Die Skontostufen der lesbaren #SKONTO#-Zeilen mit einem Prozentsatz über 0.</summary>
    internal static IReadOnlyList<SkontoAngabe> Read(string? description, DateTime? belegDatum)
    {
        return Zeilen(description)
            .Where(zeile => zeile.Tage.HasValue && zeile.Prozent > 0m)
            .Select(zeile => new SkontoAngabe(zeile.Prozent, zeile.Basis, null, belegDatum?.AddDays(zeile.Tage!.Value), SkontoSource.KositTag)
            {
                DatumGerechnet = true
            })
            .ToList();
    }

    /// <summary>Nennt der Text eine #SKONTO#-Zeile ohne lesbare Frist oder ohne lesbaren Prozentsatz?</summary>
    internal static bool HatUnbrauchbareZeile(string? description)
    {
        return Zeilen(description).Any(zeile => zeile.Tage is null || zeile.Prozent is null);
    }

    /// <summary>Das späteste Zahlungsziel der #SKONTO#-Zeilen ohne Abzug (PROZENT=0); null, wenn es keine gibt.</summary>
    internal static DateTime? NettoFaelligkeit(string? description, DateTime belegDatum)
    {
        var termine = Zeilen(description)
            .Where(zeile => zeile.Tage.HasValue && zeile.Prozent == 0m)
            .Select(zeile => belegDatum.AddDays(zeile.Tage!.Value))
            .ToList();
        return termine.Count > 0 ? termine.Max() : null;
    }

    private sealed record Zeile(int? Tage, decimal? Prozent, decimal? Basis);

    private static IEnumerable<Zeile> Zeilen(string? description)
    {
        if (string.IsNullOrWhiteSpace(description))
            yield break;

        foreach (var line in description.Split('\n').Select(l => l.Trim()))
        {
            if (!line.StartsWith(SkontoTag, StringComparison.OrdinalIgnoreCase))
                continue;

            // Die Werte stehen als SCHLUESSEL=Wert zwischen den Rauten.
            var werte = line[SkontoTag.Length..]
                .Split('#', StringSplitOptions.RemoveEmptyEntries)
                .Select(teil => teil.Split('=', 2))
                .Where(teil => teil.Length == 2)
                .GroupBy(teil => teil[0].Trim().ToUpperInvariant())
                .ToDictionary(gruppe => gruppe.Key, gruppe => gruppe.First()[1].Trim());

            int? tage = werte.TryGetValue("TAGE", out var t)
                && int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out var zahl) ? zahl : null;
            decimal? prozent = werte.TryGetValue("PROZENT", out var p) ? Zahl.Lies(p) : null;
            decimal? basis = werte.TryGetValue("BASISBETRAG", out var b) ? Zahl.Lies(b, true) : null;

            yield return new Zeile(tage, prozent, basis);
        }
    }
}
