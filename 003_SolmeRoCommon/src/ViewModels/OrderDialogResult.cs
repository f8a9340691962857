namespace SolmeRo.Common.ViewModels;

/// <summary>
/// What the licence order dialog returns to AboutViewModel.ShowOrderDialog; the order mail is
/// written from it.
/// </summary>
public class OrderDialogResult
{
    public string Firma { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string Strasse { get; set; }
    public string Ort { get; set; }
    public string Nachricht { get; set; }
    public int UserCount { get; set; }
    public string AppName { get; set; }
}
