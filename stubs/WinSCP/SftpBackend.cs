// Stand-in for WinSCPnet (WinSCP .NET assembly, not served here): SFTP side of a Session, carried out by SSH.NET, with a host key store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace WinSCP
{
    internal sealed class SftpBackend : IBackend
    {
        private readonly SftpClient _client;
        private string _rejectedKey;

        public SftpBackend(SessionOptions options)
        {
            int port = options.PortNumber > 0 ? options.PortNumber : 22;
            _client = new SftpClient(options.HostName, port, options.UserName ?? "", options.Password ?? "");
            _client.HostKeyReceived += (sender, e) =>
            {
                e.CanTrust = HostKeyStore.Trust(options.HostName + ":" + port, e.HostKeyName, e.FingerPrintSHA256, options.SshHostKeyPolicy);
                if (!e.CanTrust)
                {
                    _rejectedKey = e.HostKeyName + " SHA256:" + e.FingerPrintSHA256;
                }
            };
        }

        public string Connect()
        {
            try
            {
                _client.Connect();
            }
            catch (SshConnectionException e) when (_rejectedKey != null)
            {
                throw new SessionRemoteException("Connection failed. Host key " + _rejectedKey + " is unknown or does not match the remembered key.", e);
            }
            return _client.WorkingDirectory;
        }

        public List<RemoteFileInfo> List(string directory)
        {
            // Both . and .. are dropped. WinSCP's ListDirectory also returns the parent-directory
            // entry.
            return _client.ListDirectory(directory)
                .Where(file => file.Name != "." && file.Name != "..")
                .Select(file => new RemoteFileInfo { Name = file.Name, IsDirectory = file.IsDirectory })
                .ToList();
        }

        public bool FileExists(string path)
        {
            try
            {
                return !_client.Get(path).IsDirectory;
            }
            catch (SftpPathNotFoundException)
            {
                return false;
            }
        }

        public void Download(string remotePath, string localPath)
        {
            using FileStream stream = File.Create(localPath);
            _client.DownloadFile(remotePath, stream);
        }

        public void Upload(string localPath, string remotePath)
        {
            using FileStream stream = File.OpenRead(localPath);
            _client.UploadFile(stream, remotePath, true);
        }

        public DateTime GetLastWriteTimeUtc(string path) => _client.GetLastWriteTimeUtc(path);

        public void SetLastWriteTimeUtc(string path, DateTime timeUtc) => _client.SetLastWriteTimeUtc(path, timeUtc);

        /// <summary>SSH.NET takes the octal digits as a decimal number (0x1A4 → 644).</summary>
        public void Chmod(string path, int mode) => _client.ChangePermissions(path, short.Parse(Convert.ToString(mode, 8)));

        public void Delete(string path) => _client.DeleteFile(path);

        public void Dispose() => _client.Dispose();
    }

    /// <summary>Remembered SSH host keys, one "host:port keytype sha256" line each, in LocalApplicationData/WinSCPnet/ssh_host_keys.</summary>
    internal static class HostKeyStore
    {
        private static readonly object Lock = new object();
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "WinSCPnet", "ssh_host_keys");

        public static bool Trust(string hostAndPort, string keyType, string fingerprint, SshHostKeyPolicy policy)
        {
            lock (Lock)
            {
                string prefix = hostAndPort + " " + keyType + " ";
                string known = File.Exists(FilePath)
                    ? File.ReadLines(FilePath).FirstOrDefault(line => line.StartsWith(prefix, StringComparison.Ordinal))
                    : null;
                if (known != null)
                {
                    return known.Substring(prefix.Length) == fingerprint;
                }
                if (policy != SshHostKeyPolicy.AcceptNew)
                {
                    return false;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.AppendAllLines(FilePath, new[] { prefix + fingerprint });
                return true;
            }
        }
    }
}
