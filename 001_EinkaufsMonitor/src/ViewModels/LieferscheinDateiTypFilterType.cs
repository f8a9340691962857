namespace EinkaufsMonitor.ViewModels;

/// <summary>
/// File-type filter of the delivery-note check; Alle = 0 is the default value.
/// </summary>
public enum LieferscheinDateiTypFilterType
{    Alle = 0,    PdfVorhanden = 1,    StrukturiertVorhanden = 2,    Kombiniert = 3}
