/*
 * Checks a web endpoint for a newer application build, then downloads and starts its installer.
 * CheckForOnlineAvailableVersionAsync posts instance, license, name and version as JSON. The first
 * returned VersionInfo becomes AvailableVersion through SetAvaliableVersion, which raises
 * UpdateAvailableChanged. IsUpdateAvailable compares that version with CurrentAppVersion, and
 * UpdateToAvailableVersionAsync streams the installer into the temp folder, reporting progress,
 * before starting it. ApplicationName and CurrentAppVersion need to be set before a check because
 * both go into the request.
 */
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using SolmeRo.CommonBL.Services.License;
using SolmeRo.CommonBL.Services.Version.Info;
using Newtonsoft.Json;

namespace SolmeRo.CommonBL.Services.Version;

/// <summary>
/// Thrown by UpdateToAvailableVersionAsync, carrying the original download or start failure as
/// inner exception.
/// </summary>
public class UpdateAppException : Exception
{
    public UpdateAppException(string msg, Exception exception)
        : base(msg, exception)
    {
    }
}

public class VersionService : IVersionService
{
    private const string OnlineUrl = "https://vendor.example/php/version.php";

    private readonly ILicenseService _licenseService;

    public VersionService(ILicenseService licenseService)
    {
        _licenseService = licenseService;
    }

    public static readonly string AppVersion = "0.0.0";

    public async Task<bool> CheckForOnlineAvailableVersionAsync()
    {
        // Under a debugger no request is sent and AvailableVersion is left unchanged, yet the
        // check reports success.
        if (Debugger.IsAttached) return true; // nicht im Entwicklungsmodus prüfen

        using var httpClient = new HttpClient();
        httpClient.BaseAddress = new Uri(OnlineUrl);
        // Guids use the "D" format (hyphenated digits) in upper case.
        var infoObj = new InfoObj { id = _licenseService.InstanceId.ToString("D").ToUpper(), 
            name = ApplicationName, 
            version = CurrentAppVersion.ToString(),
            lid = _licenseService.LicenseId.ToString("D").ToUpper() };

        var json = JsonConvert.SerializeObject(infoObj);
        // The empty relative URI posts to BaseAddress itself; network exceptions from here are not
        // caught and reach the caller.
        var cont = await httpClient.PostAsync("", new StringContent(json));

        // Requiring exactly 200 is stricter than IsSuccessStatusCode alone: for example, a 204
        // reply counts as a failure.
        if (cont.StatusCode != System.Net.HttpStatusCode.OK || !cont.IsSuccessStatusCode)
        {
            Log.Error($"Fehler beim Versionscheck. Http-Fehler:{cont.StatusCode}");
            return false;
        }

        var answer = await cont.Content.ReadAsStringAsync();
        Log.Information("Versionsüberprüfung beendet: "+answer);
        try
        {
            // A null or empty list still returns true without touching AvailableVersion; only
            // malformed JSON leads to the logged false.
            var resources = JsonConvert.DeserializeObject<System.Collections.Generic.List<VersionInfo>>(answer);
            if (resources != null && resources.Count >= 1) SetAvaliableVersion(resources[0]);

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Versionscheck.");
        }
        return false;
    }

    public async Task UpdateToAvailableVersionAsync()
    {
        IsUpdateActive = true;
        if (AvailableVersion == null) return;
        // Example: ApplicationName "App" and Version "1.2.3" give AppInstallerV1.2.3.exe in the
        // temp folder, overwritten on a repeat download.
        var filePath = Path.Combine(Path.GetTempPath(), ApplicationName+"InstallerV"+AvailableVersion.Version+".exe");
        try
        {
            Log.Information("Download der Updatedatei "+AvailableVersion.URL);
            await DownloadFileAsync(AvailableVersion.URL, filePath);
            Log.Information("Ausführen der Updatedatei "+filePath);
            Process.Start(filePath);
        }
        catch (Exception ex)
        {
            // The flag is reset only on failure; on success it stays true after the installer
            // starts.
            IsUpdateActive = false;
            const string msgError = "Fehler beim Update!";
            Log.Error(ex, msgError);
            throw new UpdateAppException(msgError, ex);
        }
    }

    public VersionInfo AvailableVersion { get; private set; }

    public string ApplicationName { get; set; }

    public bool IsUpdateAvailable
    {
        get
        {
            if (AvailableVersion == null) return false;

            // System.Version compares numerically per part and throws on text that is not dotted
            // numbers: "1.2.10" beats "1.2.9", and "1.2" ranks below "1.2.0".
            var serviceVersion = new System.Version(AvailableVersion.Version);
            if (serviceVersion.CompareTo(CurrentAppVersion) > 0) return true;

            return false;
        }
    }

    public bool IsUpdateActive { get; set; }
    public System.Version CurrentAppVersion { get; set; }
    /// <summary>
    /// Both events start with an empty handler, so Invoke needs no null check.
    /// </summary>
    public event EventHandler UpdateAvailableChanged = (_, _) => { };
    public event DownloadProgressEventHandler UpdateDownloadProgressChanged = (_, _) => { };

    public void SetAvaliableVersion(VersionInfo versionInfo)
    {
        AvailableVersion = versionInfo;
        UpdateAvailableChanged.Invoke(this, EventArgs.Empty);
    }

    private async Task DownloadFileAsync(string availableVersionUrl, string filePath)
    {
        var timeout = TimeSpan.FromMinutes(10);
        using HttpClient client = new HttpClient();
        client.Timeout = timeout;
        // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk
        // instead of being buffered in memory.
        using var response = await client.GetAsync(availableVersionUrl, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        var totalSize = response.Content.Headers.ContentLength;
        if (totalSize.HasValue)
            Log.Information($"Update-File size: {totalSize} bytes");
        else
            Log.Information("Unable to determine Update-File size.");

        using var contentStream = await response.Content.ReadAsStreamAsync();
        await DownloadFileWithProgressAsync(contentStream, totalSize, filePath);

        Console.WriteLine("Download complete!");
    }

    /// <summary>
    /// Copies in chunks of at most 8192 bytes into a new or truncated file that no other process
    /// may open meanwhile, reporting the running total after each write.
    /// </summary>
    private async Task DownloadFileWithProgressAsync(Stream contentStream, long? totalSize, string filePath)
    {
        var buffer = new byte[8192];
        long totalRead = 0;

        using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);

        int bytesRead;
        while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            await fileStream.WriteAsync(buffer, 0, bytesRead);
            totalRead += bytesRead;

            // Without a Content-Length header, the total is reported as -1.
            if (totalSize.HasValue)
                UpdateDownloadProgressChanged?.Invoke(totalRead, totalSize.Value);
            else
                UpdateDownloadProgressChanged?.Invoke(totalRead, -1);
        }
    }

    /// <summary>
    /// The first argument is the number of bytes written so far; the second is the expected size,
    /// or -1 when the size is unknown.
    /// </summary>
    public delegate void DownloadProgressEventHandler(long bytesRead, long? totalSize);
}
