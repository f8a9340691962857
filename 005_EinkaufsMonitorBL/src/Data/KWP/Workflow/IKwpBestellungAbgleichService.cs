using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitorBL.Data.KWP.Workflow;

/// <summary>
/// Führt den Bestell-/Lieferschein-Abgleich für eine Eingangsrechnung aus.
/// </summary>
public interface IKwpBestellungAbgleichService
{
    /// <summary>
    /// Runs the order and delivery-note matching and returns its result.
    /// </summary>
    BestellungAbgleichResult Abgleichen(Beleg beleg);

    /// <summary>
    /// Lädt den gespeicherten Abgleichszustand der Eingangsrechnung.
    /// </summary>
    BestellungAbgleichResult LadeAbgleichZustand(Beleg beleg);
}
