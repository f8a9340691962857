namespace EinkaufsMonitor.Setting.BelegErfassung;

/// <summary>
/// Setting keys of the capture pages (Beleg- and Lieferschein-Erfassung) and the invoice editor.
/// </summary>
public static class BelegErfassungKeys
{
    public static readonly string DefaultTaxPercent = "DefaultTaxPercent";
    public static readonly string MoveProcessedDoksToArchive = "MoveProcessedDoksToArchive";
    public static readonly string SelectAllPagesInitially = "SelectAllPagesInitially";
}
