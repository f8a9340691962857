namespace EinkaufsMonitorBL.Transfer;

/// <summary>
/// Übernimmt die verschiedenen Belegarten in die EM DB.
/// </summary>
public interface IImportFileService
{
    /// <summary>
    /// Runs after import to link invoices that arrived without a recognised supplier.
    /// </summary>
    void AssignRechnungWithoutLieferant();

    void ImportFiles();
}
