using EinkaufsMonitor.BL.Data.Types.HT;

namespace EinkaufsMonitor.BL.Import;

/// <summary>
/// Reads project and cost-unit details out of free text in UGL or ZUGFeRD data. FoundData reports
/// whether the last analysis found anything.
/// </summary>
public interface IKostentraegerAnalyserService
{

    bool FoundData { get; }
    /// <summary>
    /// Auslesen der Projektinformationen aus den Texten in den UGL Daten
    /// </summary>
    /// <param name="beleg">Beleg</param>
    void AnalyzeUgl(Beleg beleg);

    /// <summary>
    /// Auslesen der Projektinformationen aus den Texten in den ZUGFeRD Daten
    /// </summary>
    /// <param name="beleg">Beleg</param>
    void AnalyzeZugferd(Beleg beleg);
}
