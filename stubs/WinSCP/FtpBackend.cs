// Stand-in for WinSCPnet (WinSCP .NET assembly, not served here): FTP side of a Session, carried out by FluentFTP.
using System;
using System.Collections.Generic;
using System.Linq;
using FluentFTP;

namespace WinSCP
{
    internal sealed class FtpBackend : IBackend
    {
        private readonly FtpClient _client;

        public FtpBackend(SessionOptions options)
        {
            _client = new FtpClient(options.HostName, options.UserName ?? "anonymous", options.Password ?? "", options.PortNumber);
            _client.Config.TimeConversion = FtpDate.UTC;
        }

        public string Connect()
        {
            _client.Connect();
            return _client.GetWorkingDirectory();
        }

        public List<RemoteFileInfo> List(string directory)
        {
            FtpListItem[] items = _client.GetListing(directory);
            // Some servers (e.g. vsftpd) answer LIST of a missing folder with an empty listing.
            if (items.Length == 0 && !_client.DirectoryExists(directory))
            {
                throw new SessionRemoteException("Directory '" + directory + "' does not exist.");
            }
            return items
                .Where(item => item.Name != "." && item.Name != "..")
                .Select(item => new RemoteFileInfo { Name = item.Name, IsDirectory = item.Type == FtpObjectType.Directory })
                .ToList();
        }

        public bool FileExists(string path) => _client.FileExists(path);

        public void Download(string remotePath, string localPath)
        {
            if (_client.DownloadFile(localPath, remotePath, FtpLocalExists.Overwrite) != FtpStatus.Success)
            {
                throw new SessionRemoteException("Download of '" + remotePath + "' failed.");
            }
        }

        public void Upload(string localPath, string remotePath)
        {
            if (_client.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite) != FtpStatus.Success)
            {
                throw new SessionRemoteException("Upload to '" + remotePath + "' failed.");
            }
        }

        public DateTime GetLastWriteTimeUtc(string path)
        {
            DateTime time = _client.GetModifiedTime(path);
            return time == DateTime.MinValue ? time : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }

        /// <summary>Skipped when the server cannot set times (no MFMT), as WinSCP does.</summary>
        public void SetLastWriteTimeUtc(string path, DateTime timeUtc)
        {
            if (_client.HasFeature(FtpCapability.MFMT))
            {
                _client.SetModifiedTime(path, timeUtc);
            }
        }

        /// <summary>FluentFTP takes the octal digits as a decimal number (0x1A4 → 644).</summary>
        public void Chmod(string path, int mode) => _client.Chmod(path, int.Parse(Convert.ToString(mode, 8)));

        public void Delete(string path) => _client.DeleteFile(path);

        public void Dispose() => _client.Dispose();
    }
}
