namespace EinkaufsMonitor.BL.Data.KWP.Data;

/// <summary>
/// Groups the access objects for each KWP table used by the monitor. CheckConnections is
/// asynchronous and reports whether the tables needed for incoming invoices can be reached.
/// </summary>
public interface IKwpDataService
{
    /// <summary>
    /// Stammdaten: Adressen
    /// </summary>
    KwpDataAccessAdressen Adressen { get; }

    /// <summary>
    /// Stammdaten: Projekte
    /// </summary>
    KwpDataAccessProjekte Projekte { get; }

    /// <summary>
    /// Stammdaten: Regie
    /// </summary>
    KwpDataAccessRegie Regie { get; }

    /// <summary>
    /// Stammdaten: Eingangsrechnungsbuch
    /// </summary>
    KwpDataAccessERB EingangsRechungsbuch { get; }

    /// <summary>
    /// Stammdaten: Bestellungen
    /// </summary>
    KwpDataAccessBstLager BstLager { get; }

    /// <summary>
    /// Stammdaten: Bestellungen
    /// </summary>
    KwpDataAccessBestellungen Bestellungen { get; }

    /// <summary>
    /// Stammdaten: Benutzer
    /// </summary>
    KwpDataAccessBenutzer Benutzer { get; }

    /// <summary>
    /// Zum verarbeiten der erstellen Archiv Beleg-Dateien
    /// </summary>
    KwpDataAccessArchiv Archiv { get; }

    /// <summary>
    /// Stammdaten: Diese Methode testet ob die Datenbankverbindung vorhanden ist.
    /// True, wenn die Tabellen für das Erstellen/Bearbeiten der Eingangsbestellung vorhanden sind.
    /// </summary>
    Task<bool> CheckConnections();
}
