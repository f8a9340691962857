namespace EinkaufsMonitor.ViewModels;

/// <summary>
/// Status filter of the delivery-note check; Alle = 0 is the default value.
/// </summary>
public enum LieferscheinStatusFilterType
{    Alle = 0,    Ungeprueft = 1,    Freigegeben = 2,    Mangel = 3}
