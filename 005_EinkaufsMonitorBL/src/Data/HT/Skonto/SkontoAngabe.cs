using System;
using System.Collections.Generic;

namespace EinkaufsMonitorBL.Data.HT.Skonto;

/// <summary>Eine gelesene Skonto-Angabe (eine Stufe) vor und nach der Vervollständigung durch den
/// <see cref="SkontoCalculator"/>: Rohwerte, Quelle und die Befunde beim Lesen.</summary>
internal sealed record SkontoAngabe(decimal? Prozent, decimal? Basis, decimal? Betrag, DateTime? Datum, SkontoSource Source)
{
    /// <summary>Ein Skonto nennt einen Prozentsatz oder einen Betrag; Basis oder Frist allein sind keines.</summary>
    internal bool IsSkonto => Prozent.HasValue || Betrag.HasValue;

    /// <summary>Index der Zahlungsbedingung, aus der die Angabe stammt.</summary>
    internal int Bedingung { get; init; }

    /// <summary>Das Datum ist aus dem Belegdatum gerechnet, nicht gelesen.</summary>
    internal bool DatumGerechnet { get; init; }

    /// <summary>Quelle des Prozentsatzes bzw. des Betrags, wenn Text und strukturierte Felder zusammengeführt wurden.</summary>
    internal SkontoSource ProzentSource { get; init; }
    internal SkontoSource BetragSource { get; init; }

    internal IReadOnlyList<SkontoBefund> Befunde { get; init; } = Array.Empty<SkontoBefund>();

    /// <summary>Wie widersprüchliche Werte aufgelöst wurden.</summary>
    internal SkontoConflict Conflict { get; init; }

    /// <summary>Die gelesene Basis war null oder hatte das falsche Vorzeichen; gerechnet wurde mit dem Brutto.</summary>
    internal bool BasisVerworfen { get; init; }
}
