/*
 * Checks a web endpoint for a newer release and installs it. The check posts the instance ID,
 * license ID, application name and CurrentAppVersion as JSON, keeps the first returned entry as
 * AvailableVersion and raises UpdateAvailableChanged. IsUpdateAvailable then compares that entry
 * with CurrentAppVersion. UpdateToAvailableVersionAsync streams the installer from that entry into
 * the temp folder, reports progress through UpdateDownloadProgressChanged, and starts the
 * installer. CurrentAppVersion must be set before a check, because its ToString is called there.
 */
using SolmeRo.Common.Version.Info;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace SolmeRo.Common.Version;

public class UpdateAppException : Exception
{
    public UpdateAppException(string msg, Exception exception) : base(msg, exception) { }
}

public class VersionService : IVersionService
{
    public delegate void DownloadProgressEventHandler(long bytesRead, long? totalSize);

    const string OnlineUrl = "https://updates.example/php/version.php";

    readonly SolmeRo.Common.License.ILicenseService _licenseService;

    public static readonly string AppVersion = "0.0.0";

    /// <summary>
    /// Both events start with an empty handler, so invoking them always reaches at least that one
    /// subscriber.
    /// </summary>
    public event EventHandler UpdateAvailableChanged = (a, b) => { };

    public event DownloadProgressEventHandler UpdateDownloadProgressChanged = (a, b) => { };

    public VersionService(SolmeRo.Common.License.ILicenseService licenseService)
    {
        _licenseService = licenseService;

    }

    public VersionInfo AvailableVersion { get; private set; }

    public async Task<bool> CheckForOnlineAvailableVersionAsync()
    {
        // With a debugger attached, the check reports success without contacting the server and
        // leaves AvailableVersion unchanged.
        if (System.Diagnostics.Debugger.IsAttached)
            return true;


        using var httpClient = new HttpClient();
        httpClient.BaseAddress = new Uri(OnlineUrl);
        var inputObj = new InfoObj()
        {
            id = _licenseService.InstanceId.ToString("D").ToUpper(),
            name = AppCommon.ApplicationName,
            version = CurrentAppVersion.ToString(),
            lid = _licenseService.LicenseId.ToString("D").ToUpper()
        };

        string jsonString = JsonConvert.SerializeObject(inputObj);


        var result = await httpClient.PostAsync("", new StringContent(jsonString));
        // Only an exact 200 counts as success, so other 2xx codes such as 204 are treated as
        // failures.
        if (result.StatusCode != HttpStatusCode.OK || !result.IsSuccessStatusCode)
        {
            Log.Error($"Fehler beim Versionscheck. Http-Fehler:{result.StatusCode}");            
            return false;
        }

        var json = await result.Content.ReadAsStringAsync();

        Log.Information("Versionsüberprüfung beendet: " + json);

        try
        {
            var onlineVersionInfos = JsonConvert.DeserializeObject<List<VersionInfo>>(json);
            // A null or empty list still returns true but keeps the previous AvailableVersion. A
            // parse error is logged and returns false.
            if (onlineVersionInfos is not null && onlineVersionInfos.Count >= 1)
            {
                SetAvaliableVersion(onlineVersionInfos[0]);
            }
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Versionscheck.");
        }
        return false;
    }

    public bool IsUpdateAvailable
    {
        get
        {
            if (AvailableVersion is null)
                return false;
            // Example: a server version "1.3.0" compares greater than a current 1.2.5, so an
            // update is reported; an equal or lower version gives false.
            var version = new System.Version(AvailableVersion.Version);
            if (version.CompareTo(CurrentAppVersion) > 0) return true;


            return false;
        }
    }


    public bool IsUpdateActive { get; set; }

    public async Task UpdateToAvailableVersionAsync()
    {
        IsUpdateActive = true;
        if (AvailableVersion is null) return;

        // Example: offered version 1.3.0 is saved under the application name followed by
        // InstallerV1.3.0.exe in the temp folder.
        var filePath = Path.Combine(Path.GetTempPath(), $"{AppCommon.ApplicationName}InstallerV{AvailableVersion.Version}.exe");
        try
        {

            Log.Information("Download der Updatedatei " + AvailableVersion.URL);
            await DownloadFileAsync(AvailableVersion.URL, filePath);
            Log.Information("Ausführen der Updatedatei " + filePath);
            System.Diagnostics.Process.Start(filePath);
        }
        catch (Exception ex)
        {
            // Any download or start failure clears the flag and is rethrown wrapped in
            // UpdateAppException, so callers catch a single exception type.
            IsUpdateActive = false;
            string msg = "Fehler beim Update!";
            ExHelper.GetExtendedMessage(msg, ex);           
            Log.Error(ex, msg);
            throw new UpdateAppException(msg, ex);
        }



    }

    async Task DownloadFileAsync(string availableVersionUrl, string filePath)
    {
        var updateFileTimeout = TimeSpan.FromMinutes(10);

        using (var client = new HttpClient())
        {
            client.Timeout = updateFileTimeout;

            // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
            // to disk rather than buffered in memory.
            using (var response = await client.GetAsync(availableVersionUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();

                var totalSize = response.Content.Headers.ContentLength;

                if (totalSize.HasValue)
                {
                    Log.Information($"Update-File size: {totalSize} bytes");
                }
                else
                {
                    Log.Information("Unable to determine Update-File size.");
                }

                await using var contentStream = await response.Content.ReadAsStreamAsync() ;

                await DownloadFileWithProgressAsync(contentStream, totalSize, filePath);




            }
        }

        Console.WriteLine("Download complete!");
    }
    async Task DownloadFileWithProgressAsync(Stream contentStream, long? totalSize, string filePath)
    {
        var buffer = new byte[8192];
        long totalRead = 0;

        // FileMode.Create overwrites an earlier file of the same name. After each chunk of up to 8
        // KB, the progress event gets the running total, with -1 as the total when the server sent
        // no Content-Length.
        await using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
        {
            int bytesRead;

            while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await fileStream.WriteAsync(buffer, 0, bytesRead);

                totalRead += bytesRead;
                // Progress-Event auslösen
                if(totalSize.HasValue)
                UpdateDownloadProgressChanged?.Invoke(totalRead, totalSize);
                else
                    UpdateDownloadProgressChanged?.Invoke(totalRead, -1);
            }
        }
    }
    public System.Version CurrentAppVersion { get; set; }

    public void SetAvaliableVersion(VersionInfo versionInfo)
    {
        AvailableVersion = versionInfo;
        UpdateAvailableChanged.Invoke(this, EventArgs.Empty);
    }
}
