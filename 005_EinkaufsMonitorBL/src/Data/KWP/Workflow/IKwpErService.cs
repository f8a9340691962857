/*
 * Works with the KWP incoming-invoice book for a Beleg: archiving it, checking order and project
 * numbers, reading the booking status, filtering unbooked entries, and setting remarks, the
 * deleted flag and the status.
 */
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Data.Types;

namespace EinkaufsMonitorBL.Data.KWP.Workflow;

/// <summary>
/// Service-Methoden für Eingansrechnungsbuch
/// </summary>
public interface IKwpErService
{
    void BelegToArchiv(Beleg beleg);

    bool CheckProjektBestellNr(Beleg beleg);

    List<string> CheckValidKwpBestellungen(List<string> bestellNummern);

    List<string> CheckValidKwpProjekte(List<string> projektNummern);

    int GetERBBuchungsStatus(Beleg beleg);

    List<BelegData> GetFilteredListErUngebucht(List<BelegData> belege);

    /// <summary>
    /// gh is optional and defaults to null.
    /// </summary>
    bool HandleBeleg(Beleg beleg, Grosshaendler gh = null);

    bool UpdateErNachBestellung(Beleg beleg);

    void SetErBemerkung(Beleg beleg, int index, string text);

    void SetErRechnungDeleted(Beleg beleg);

    void SetErRechnungStatus(Beleg beleg);
}
