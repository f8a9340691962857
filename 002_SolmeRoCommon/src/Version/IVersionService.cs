/*
 * Declares application update handling: current version and name, an online check for a newer
 * version, the available version, update state flags, download progress and change events, and the
 * update itself.
 */
namespace SolmeRo.CommonBL.Services.Version;

public interface IVersionService
{
    System.Version CurrentAppVersion { get; set; }
    string ApplicationName { get; set; }
    Info.VersionInfo? AvailableVersion { get; }

    event EventHandler? UpdateAvailableChanged;

    event VersionService.DownloadProgressEventHandler? UpdateDownloadProgressChanged;

    Task<bool> CheckForOnlineAvailableVersionAsync();

    bool IsUpdateAvailable { get; }

    bool IsUpdateActive { get; set; }

    void SetAvaliableVersion(Info.VersionInfo? versionInfo);

    Task UpdateToAvailableVersionAsync();
}
