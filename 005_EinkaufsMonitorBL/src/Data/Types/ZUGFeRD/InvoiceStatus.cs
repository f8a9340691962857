/*
 * Invoice lifecycle stages whose values rise in steps of ten, with Unknown at zero.
 */
namespace EinkaufsMonitorBL.Data.Types.ZUGFeRD;

public enum InvoiceStatus
{
    Unknown = 0,
    Imported = 10,
    MatchingOrder = 20,
    Checked = 30,
    Approved = 40,
    Accounted = 50
}
