/*
 * ZUGFeRD invoice states spaced by ten; Unknown is zero and default.
 */
namespace EinkaufsMonitor.BL.Data.Types.ZUGFeRD;

public enum InvoiceStatus
{
    Unknown,
    Imported = 10,
    MatchingOrder = 20,
    Checked = 30,
    Approved = 40,
    Accounted = 50
}
