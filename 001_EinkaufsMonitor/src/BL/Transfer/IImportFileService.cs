/*
 * Imports files and assigns invoices that lack a supplier.
 */
namespace EinkaufsMonitor.BL.Transfer;

public interface IImportFileService
{
    void AssignRechnungWithoutLieferant();

    void ImportFiles();
}
