/*
 * Keeps the status bar's bound properties in step with four services: version, license, user and
 * system log. The constructor subscribes to each service's change event and fills in the current
 * values. Each handler then refreshes its own properties. The version, license and syslog handlers
 * do this through ToUiThread and log any exception rather than letting it escape. The finalizer
 * detaches the same four handlers.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolmeRo.CommonBL.Services.License;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Services.Version;
using SolmeRo.Common.Views;
using SolmeRo.Common.Interfaces;

namespace SolmeRo.Common.ViewModels;

[ObservableObject]
public partial class StatusBarViewModel : ViewModelBase
{
    private readonly ILicenseService _licenseService;
    private readonly IUserService _userService;
    private readonly ISysLogService _sysLogService;
    private readonly IVersionService _versionService;

    [ObservableProperty]
    private string currentUserInfo;

    [ObservableProperty]
    private string infoText;

    [ObservableProperty]
    private string licenseInfo;

    [ObservableProperty]
    private bool showUser;

    [ObservableProperty]
    private bool updateAvailable;

    /// <summary>
    /// Starts true, so the bar shows no error until the first SyslogErrorsChanged event reports a
    /// count.
    /// </summary>
    [ObservableProperty]
    private bool systemOk = true;

    [ObservableProperty]
    private string systemInfoTooltipText;

    private const string systemOkText = "Kein Fehler im System-Log.";
    private const string systemErrorText = "{0} Fehler im System-Log.";
    private const string systemLogClickText = "Hier klicken zur Anzeige des System-Log.";

    public StatusBarViewModel(IVersionService versionService, ILicenseService licenseService, IUserService userService, ISysLogService sysLogService)
    {
        _versionService = versionService;
        _versionService.UpdateAvailableChanged += UpdateAvailableChanged;
        UpdateAvailable = _versionService.IsUpdateAvailable;


        _licenseService = licenseService;
        _licenseService.LicenseChanged += LicenseChanged;
        // Reads the license state right away so the bar has a value before any LicenseChanged
        // event; this call runs on the constructing thread, not through ToUiThread.
        GetLicenseInfo();

        _userService = userService;
        _userService.CurrentUserChanged += CurrentUserChanged;

        _sysLogService = sysLogService;
        _sysLogService.SyslogErrorsChanged += SyslogErrorsChanged;

        // Must come after _userService is assigned, because GetCurrentUser reads that field.
        GetCurrentUser();

        SystemInfoTooltipText = systemOkText;
    }

    private void SyslogErrorsChanged(object sender, SyslogErrorsChangedArgs e)
    {
        ToUiThread(() =>
        {
            try
            {
                // A count of zero or less counts as OK. For example, ErrorCount 2 sets SystemOk
                // false, and the tooltip becomes the formatted count, a newline, then the click
                // hint.
                SystemOk = e.ErrorCount <= 0;

                if (SystemOk)
                {
                    SystemInfoTooltipText = systemOkText;
                }
                else
                {
                    SystemInfoTooltipText = string.Format(systemErrorText, e.ErrorCount) + Environment.NewLine + systemLogClickText;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler beim Anzeigen der System-Fehler-Info");
            }
        });
    }

    /// <summary>
    /// Unsubscribes all four handlers and swallows any exception, because a finalizer must not
    /// throw.
    /// </summary>
    ~StatusBarViewModel()
    {
        try
        {
            _versionService.UpdateAvailableChanged -= UpdateAvailableChanged;
            _licenseService.LicenseChanged -= LicenseChanged;
            _userService.CurrentUserChanged -= CurrentUserChanged;
            _sysLogService.SyslogErrorsChanged -= SyslogErrorsChanged;
        }
        catch (Exception)
        {        }
    }

    [RelayCommand]
    private async Task ChangeUser()
    {
        // Only awaits the login dialog; the displayed user is refreshed by the CurrentUserChanged
        // handler, not here.
        await ModalView.LoginDialogAsync(AppCommon.MainRoot, "");
    }

    /// <summary>
    /// Unlike the other handlers, this calls GetCurrentUser without ToUiThread or a try/catch, so
    /// it runs on whichever thread raises the event.
    /// </summary>
    private void CurrentUserChanged(object sender, UserLoginArgs e)
    {
        GetCurrentUser();
    }

    private void GetCurrentUser()
    {
        if (_userService.CurrentUser == null)
        {
            CurrentUserInfo = string.Empty;
        }
        else
            CurrentUserInfo = _userService.CurrentUser.UserName;

        // A null user and a user with an empty name both give an empty string, which sets ShowUser
        // false.
        ShowUser = !string.IsNullOrEmpty(CurrentUserInfo);
    }

    private void LicenseChanged(object sender, EventArgs e)
    {
        ToUiThread(() =>
        {
            try
            {
                GetLicenseInfo();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler beim Anzeigen der Lizenz-Info");
            }
        });
    }

    private void GetLicenseInfo()
    {
        // An invalid license returns early without reading Expiration; a valid one shows the
        // expiry in the current culture's short date format.
        if (!_licenseService.IsLicenseValid)
        {
            LicenseInfo = "ungültig";
            return;
        }

        LicenseInfo = "gültig bis " + _licenseService.Expiration.ToShortDateString();
    }

    private void UpdateAvailableChanged(object sender, EventArgs e)
    {
        ToUiThread(() =>
        {
            try
            {
                // Re-reads the flag from the service because the event carries only plain
                // EventArgs.
                UpdateAvailable = _versionService.IsUpdateAvailable;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler beim Anzeigen der Update-Info");
            }
        });
    }
}
