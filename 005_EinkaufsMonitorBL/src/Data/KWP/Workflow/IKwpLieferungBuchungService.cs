/*
 * Books a delivery note from a Beleg, an order-match result and the current user name.
 */
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitorBL.Data.KWP.Workflow;

public interface IKwpLieferungBuchungService
{
    LieferungBuchungResult BucheLieferschein(Beleg beleg, BestellungAbgleichResult abgleich, string currentUser);
}
