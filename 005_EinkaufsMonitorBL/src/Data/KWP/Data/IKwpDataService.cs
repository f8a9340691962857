/*
 * Groups eight KWP table accessors, from addresses to the archive, behind one service, together
 * with an asynchronous connection check.
 */
namespace EinkaufsMonitorBL.Data.KWP.Data;

public interface IKwpDataService
{
    KwpDataAccessAdressen Adressen { get; }

    KwpDataAccessProjekte Projekte { get; }

    KwpDataAccessRegie Regie { get; }

    KwpDataAccessERB EingangsRechungsbuch { get; }

    KwpDataAccessBstLager BstLager { get; }

    KwpDataAccessBestellungen Bestellungen { get; }

    KwpDataAccessBenutzer Benutzer { get; }

    KwpDataAccessArchiv Archiv { get; }

    Task<bool> CheckConnections();
}
