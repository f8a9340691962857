namespace EinkaufsMonitorBL.Data.HT.Skonto;

/// <summary>Ein Befund beim Lesen einer Skonto-Angabe (Code aus <see cref="SkontoHinweisCodes"/>); wird
/// zur Stufe als <see cref="SkontoHinweis"/> gemeldet.</summary>
internal sealed record SkontoBefund
{
    internal SkontoBefund(string code, string text, bool sicher)
    {
        Code = code;
        Text = text;
        Sicher = sicher;
    }

    internal string Code { get; }
    internal string Text { get; }

    /// <summary>Der Befund ist gewiss, nicht nur ein Verdacht.</summary>
    internal bool Sicher { get; }
}
