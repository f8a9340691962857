/*
 * Manages tenants: the main directory, the EM database name, the current tenant, all tenants, and
 * a selection dialog.
 */
using System;
using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Mandanten;

public interface IMandantenService
{
    Task<bool> MandantenDirectoryExists();

    string GetMainDirectory();

    string GetEmDatabaseName();

    // runtime
    MandantenInfo CurrentMandant { get; set; }

    MandantenInfos AllMandantenInfos { get; }

    Task ShowMandantenDialog();

    /// <summary>
    /// Takes the drive letter plus callbacks that kill the app and show the dialog.
    /// </summary>
    void SetApplicationContext(
        string kwpDriveLetter,
        Action killAppAction,
        Func<string[], int, Task<int>> showMandantenDialogFunc);
}
