using System.Text;

namespace EinkaufsMonitor.Tests.Import;

internal static class UglSatz
{
    /// <summary>A fixed-width UGL record: the text of each field written at its 1-based column.</summary>
    public static string Satz(params (int Von, string Wert)[] felder)
    {
        var zeile = new StringBuilder(new string(' ', 200));
        foreach (var (von, wert) in felder)
        {
            zeile.Remove(von - 1, wert.Length).Insert(von - 1, wert);
        }
        return zeile.ToString();
    }
}
