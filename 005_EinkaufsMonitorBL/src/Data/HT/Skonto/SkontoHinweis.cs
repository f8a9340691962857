namespace EinkaufsMonitorBL.Data.HT.Skonto;

/// <summary>Hinweis zu Skonto oder Fälligkeit eines Belegs: Code (<see cref="SkontoHinweisCodes"/>), Text, das
/// betroffene Feld und, wo bekannt, die Sicherheit des Werts (0 bis 1).</summary>
internal sealed record SkontoHinweis(string Code, string Text, string Feld, decimal? Sicherheit = null);
