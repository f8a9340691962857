using System;
using System.Collections.Generic;

namespace EinkaufsMonitorBL.Data.HT.Skonto;

/// <summary>Eine einzelne Skonto-Stufe nach der Normalisierung. Jede der drei Zahlen (Basis, Betrag oder Prozent) darf
/// fehlen; Datum ist optional.</summary>
internal sealed record SkontoStufe(decimal? Basis, decimal? Betrag, decimal? Prozent, DateTime? Datum);

/// <summary>Ergebnis der Skonto-Normalisierung: je Zeile eine optionale Stufe plus die Hinweise.</summary>
internal sealed record SkontoResult(SkontoStufe? Skonto1, SkontoStufe? Skonto2, IReadOnlyList<SkontoHinweis> Hinweise);

/// <summary>Eingabe für die Skonto-Normalisierung: Dokumentwerte plus Beleg-Tag, Zahlbetrag, Anzahlung und Notizen.</summary>
internal sealed record SkontoBeleg(
    DateTime? Datum,
    decimal? Brutto,
    decimal? Zahlbetrag = null,
    decimal? Anzahlung = null,
    bool Gutschrift = false,
    IReadOnlyList<string>? Notizen = null);
