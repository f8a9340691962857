using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using SolmeRo.CommonBL.Services;
using Serilog;

namespace EinkaufsMonitorBL.Mandanten;

/// <summary>
/// UI-agnostic service for managing mandant selection and operations.
/// This service contains pure business logic without any platform-specific dependencies.
/// </summary>
public class MandantenService : IMandantenService
{
    private readonly ILocalSettingsService _localSettingsService;
    private readonly IUserNotificationService _userNotificationService;
    private string? _kwpDriveLetter;
    private Action? _killAppAction;
    private Func<string[], int, Task<int>>? _showMandantenDialogFunc;
    
    public MandantenService(
        ILocalSettingsService localSettingsService, 
        IUserNotificationService userNotificationService)
    {
        _localSettingsService = localSettingsService;
        _userNotificationService = userNotificationService;
    }
    
    /// <summary>
    /// Sets the application context required for mandant operations.
    /// </summary>
    /// <param name="kwpDriveLetter">Drive letter for KWP share</param>
    /// <param name="killAppAction">Action to kill the application</param>
    /// <param name="showMandantenDialogFunc">Function to display mandant selection dialog, takes mandant names array and current index, returns selected index</param>
    public void SetApplicationContext(string? kwpDriveLetter, Action killAppAction, Func<string[], int, Task<int>> showMandantenDialogFunc)
    {
        _kwpDriveLetter = kwpDriveLetter;
        _killAppAction = killAppAction;
        _showMandantenDialogFunc = showMandantenDialogFunc;
        
        // Also configure the static MandantenInfoService
        MandantenInfoService.SetKwpDriveLetter(kwpDriveLetter);
    }
    
    /// <inheritdoc/>
    public string GetMainDirectory()
    {
        return MandantenInfoService.GetMainDirectory();
    }
    
    /// <inheritdoc/>
    public string GetEmDatabaseName()
    {
        return MandantenInfoService.GetEmDatabaseName();
    }
    
    // Interface implementation with MandantenInfo type
    MandantenInfo IMandantenService.CurrentMandant 
    { 
        // The null-forgiving operator hides a null when no company is selected yet.
        get => MandantenInfoService.CurrentMandant!;
        set => MandantenInfoService.CurrentMandant = value;
    }
    
    /// <summary>
    /// Local property that returns MandantenInfo? for convenience (nullable)
    /// </summary>
    public MandantenInfo? CurrentMandant => MandantenInfoService.CurrentMandant;
    
    /// <inheritdoc/>
    public MandantenInfos? AllMandantenInfos => MandantenInfoService.AllMandantenInfos;
    
    /// <inheritdoc/>
    public async Task ShowMandantenDialog()
    {
        await SelectMandantDialog();
    }
    
    /// <inheritdoc/>
    public async Task<bool> MandantenDirectoryExists()
    {
        // A false result ends the application after notifying the user.
        if (!MandantenInfoService.InitMandantenInfos(_kwpDriveLetter))
        {
            var fileName = MandantenInfoService.MandantenPath;

            // If the file exists, reading or parsing failed; otherwise the directory exists
            // without mandanten.json.
            var msg = !string.IsNullOrEmpty(fileName) && System.IO.File.Exists(fileName)
                ? "Die mandanten.json Datei konnte nicht eingelesen werden!\r\n" +
                  "Die Anwendung wird beendet.\r\n" +
                  "Bitte kontaktieren Sie den zuständigen Administrator."
                : "Mandanten-Verzeichnis vorhanden, aber keine mandanten.json!\r\n" +
                  "Die Anwendung wird beendet.\r\n" +
                  "Bitte kontaktieren Sie den zuständigen Administrator.";

            await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", msg);
            _killAppAction?.Invoke();
            return false;
        }

        // True only when a configuration was loaded; a missing Mandanten directory returns false
        // without shutting down.
        return MandantenInfoService.AllMandantenInfos != null;
    }

    /// <summary>
    /// Requires SetApplicationContext and a loaded configuration; infos is dereferenced without a
    /// null check.
    /// </summary>
    private async Task SelectMandantDialog()
    {
        if (_showMandantenDialogFunc == null)
        {
            throw new InvalidOperationException("Application context not set. Call SetApplicationContext before using this service.");
        }
        
        var infos = MandantenInfoService.AllMandantenInfos;
        // The stored key name must stay spelled as is, or the saved selection is lost. An
        // unparseable or missing value falls back to the first entry.
        if (!int.TryParse(_localSettingsService.GetValue("LetzerMandantIndex", ""), NumberStyles.Any,
                CultureInfo.InvariantCulture, out var letzteMandantenNummer))
        {
            letzteMandantenNummer = 0;
        }

        // Clamps a stale index after entries were removed, e.g. stored 5 with 3 companies gives 2.
        // An empty list gives -1.
        letzteMandantenNummer = Math.Min(letzteMandantenNummer, infos!.Mandanten.Count - 1);

        var mandantNames = infos.Mandanten
            .Select(mi => mi.MandantenId + ": " + mi.MandantenName)
            .ToArray();

        // Use the injected function to show the dialog
        int selectedIndex = await _showMandantenDialogFunc(mandantNames, letzteMandantenNummer);

        // A cancelled or invalid choice leaves both the saved index and the current company
        // unchanged.
        if (selectedIndex < 0 || selectedIndex >= infos.Mandanten.Count)
        {
            Log.Error("Der Mandantendialog hat keine gültige Auswahl geliefert (Index {Index}).", selectedIndex);
            return;
        }

        _localSettingsService.SetValue("LetzerMandantIndex", selectedIndex.ToString());
        MandantenInfoService.CurrentMandant = infos.Mandanten[selectedIndex];
    }
}
