namespace EinkaufsMonitor.Mandanten;

/// <summary>
/// Gives access to the current client (Mandant), its main directory and the name of its database.
/// </summary>
public interface IMandantenService
{
    Task<bool> MandantenDirectoryExists();
    string GetMainDirectory();
    string GetEmDatabaseName();

    MandantenInfo CurrentMandant { get; }

    /// <summary>
    /// opens the Mandaten-management-cs dialog
    /// </summary>
    /// <returns></returns>
    Task ShowMandantenDialog();
}
