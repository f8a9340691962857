using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitor.Services;

/// <summary>
/// Creates KWP purchase orders, deliveries and order positions from documents (Rechnungs- and
/// Lieferschein-Prüfung), telling the user what was done.
/// </summary>
public interface IBestellungErzeugenService
{
    /// <summary>
    /// True when every document can get a new order: none has an order number yet, each has a
    /// project number and a supplier. Otherwise the user is told which ones cannot.
    /// </summary>
    Task<bool> CheckAlleBelegeValid(List<BelegData> belege);

    /// <summary>
    /// Creates one KWP order per document (with its delivery when bestellungMitLieferung) and
    /// saves the new order number on the document.
    /// </summary>
    Task ErzeugeBestellungen(List<BelegData> belege, bool bestellungMitLieferung = false);

    /// <summary>
    /// Creates the delivery for the document's existing KWP order.
    /// </summary>
    Task ErzeugeLieferung(BelegData beleg);

    /// <summary>
    /// Adds a new position for the delivery-note position to the document's KWP order.
    /// </summary>
    BestellPosErgebnis NeuanlageBestellPos(BelegData beleg, BelegPosition position, string mitarb);
}
