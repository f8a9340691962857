// Stand-in for WinSCPnet (WinSCP .NET assembly, not served here): Session, handing FTP to FluentFTP and SFTP to SSH.NET.
using System;
using System.Collections.Generic;
using System.IO;

namespace WinSCP
{
    /// <summary>
    /// One connection to an FTP or SFTP server. Relative remote paths ("./in/x") are taken from the login directory;
    /// a local target ending in a path separator ('\' or '/') is a directory that keeps the remote file name.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private IBackend _backend;
        private string _home;

        /// <summary>Kept for the callers; no executable is started by this stand-in.</summary>
        public string ExecutablePath { get; set; }

        /// <summary>Kept for the callers; there is no executable whose version could be checked.</summary>
        public bool DisableVersionCheck { get; set; }

        public void Open(SessionOptions sessionOptions)
        {
            ArgumentNullException.ThrowIfNull(sessionOptions);
            if (_backend != null)
            {
                throw new InvalidOperationException("Session is already opened.");
            }
            if (string.IsNullOrEmpty(sessionOptions.HostName))
            {
                throw new ArgumentException("SessionOptions.HostName is not set.", nameof(sessionOptions));
            }

            IBackend backend = sessionOptions.Protocol == Protocol.Ftp
                ? new FtpBackend(sessionOptions)
                : new SftpBackend(sessionOptions);
            try
            {
                _home = backend.Connect();
            }
            catch (Exception e)
            {
                backend.Dispose();
                throw e as SessionException ?? new SessionRemoteException("Connection failed. " + e.GetBaseException().Message, e);
            }
            _backend = backend;
        }

        /// <summary>Closes the connection; does nothing when the session is not open.</summary>
        public void Close()
        {
            IBackend backend = _backend;
            _backend = null;
            backend?.Dispose();
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>Entries of a remote directory, with a ".." entry unless it is the root; throws if it cannot be listed.</summary>
        public RemoteDirectoryInfo ListDirectory(string path)
        {
            string dir = Resolve(path);
            var files = new List<RemoteFileInfo>();
            if (dir != "/")
            {
                files.Add(new RemoteFileInfo { Name = "..", IsDirectory = true });
            }
            files.AddRange(Run(() => _backend.List(dir), "Error listing directory '" + dir + "'."));
            return new RemoteDirectoryInfo { Files = files };
        }

        /// <summary>Downloads one remote file to a local file or into a local directory; remove deletes the remote file afterwards.</summary>
        public TransferOperationResult GetFiles(string remotePath, string localPath, bool remove = false, TransferOptions options = null)
        {
            options ??= new TransferOptions();
            string remote = Resolve(remotePath);
            string local = LocalTarget(localPath, remote.Substring(remote.LastIndexOf('/') + 1));
            return Transfer(() =>
            {
                string localDir = Path.GetDirectoryName(Path.GetFullPath(local));
                if (!Directory.Exists(localDir))
                {
                    throw new SessionLocalException("Local directory '" + localDir + "' does not exist.");
                }
                string error = "Error transferring file '" + remote + "'.";
                if (!Run(() => _backend.FileExists(remote), error))
                {
                    throw new SessionRemoteException(error + " File '" + remote + "' does not exist.");
                }
                try
                {
                    Run(() => _backend.Download(remote, local), error);
                }
                catch
                {
                    File.Delete(local);
                    throw;
                }
                if (options.PreserveTimestamp)
                {
                    DateTime time = Run(() => _backend.GetLastWriteTimeUtc(remote), error);
                    if (time != DateTime.MinValue)
                    {
                        File.SetLastWriteTimeUtc(local, time);
                    }
                }
                if (remove)
                {
                    Run(() => _backend.Delete(remote), "Error deleting file '" + remote + "'.");
                }
            });
        }

        /// <summary>Uploads one local file to a remote file or into a remote directory (path ending in '/'); remove deletes the local file afterwards.</summary>
        public TransferOperationResult PutFiles(string localPath, string remotePath, bool remove = false, TransferOptions options = null)
        {
            options ??= new TransferOptions();
            string local = LocalPath(localPath);
            string remote = Resolve(remotePath);
            if (remotePath.EndsWith('/'))
            {
                remote = remote.TrimEnd('/') + "/" + Path.GetFileName(local);
            }
            return Transfer(() =>
            {
                if (!File.Exists(local))
                {
                    throw new SessionLocalException("File '" + local + "' does not exist.");
                }
                string error = "Error transferring file '" + local + "'.";
                Run(() => _backend.Upload(local, remote), error);
                if (options.FilePermissions != null)
                {
                    Run(() => _backend.Chmod(remote, options.FilePermissions.Numeric), error);
                }
                if (options.PreserveTimestamp)
                {
                    Run(() => _backend.SetLastWriteTimeUtc(remote, File.GetLastWriteTimeUtc(local)), error);
                }
                if (remove)
                {
                    File.Delete(local);
                }
            });
        }

        /// <summary>Deletes one remote file; throws if it cannot be deleted.</summary>
        public void RemoveFile(string path)
        {
            string remote = Resolve(path);
            Run(() => _backend.Delete(remote), "Error deleting file '" + remote + "'.");
        }

        private static TransferOperationResult Transfer(Action transfer)
        {
            var result = new TransferOperationResult();
            try
            {
                transfer();
            }
            catch (SessionException e)
            {
                result.Failures.Add(e);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                result.Failures.Add(new SessionLocalException(e.Message, e));
            }
            return result;
        }

        /// <summary>Runs a backend call; library errors become SessionRemoteException.</summary>
        private static T Run<T>(Func<T> call, string message)
        {
            try
            {
                return call();
            }
            catch (Exception e) when (e is not SessionException && e is not ArgumentException)
            {
                throw new SessionRemoteException(message + " " + e.GetBaseException().Message, e);
            }
        }

        private static void Run(Action call, string message)
        {
            Run(() => { call(); return 0; }, message);
        }

        /// <summary>Absolute, normalised remote path; relative paths start at the login directory.</summary>
        private string Resolve(string path)
        {
            ArgumentNullException.ThrowIfNull(path);
            if (_backend == null)
            {
                throw new InvalidOperationException("Session is not opened.");
            }
            string full = path.StartsWith('/') ? path : _home.TrimEnd('/') + "/" + path;
            var parts = new List<string>();
            foreach (string part in full.Split('/'))
            {
                if (part == "..")
                {
                    if (parts.Count > 0)
                    {
                        parts.RemoveAt(parts.Count - 1);
                    }
                }
                else if (part.Length > 0 && part != ".")
                {
                    parts.Add(part);
                }
            }
            return "/" + string.Join("/", parts);
        }

        /// <summary>WinSCP paths use '\'; on other systems it is turned into the local separator.</summary>
        private static string LocalPath(string path)
        {
            ArgumentNullException.ThrowIfNull(path);
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string LocalTarget(string path, string remoteName)
        {
            string local = LocalPath(path);
            return local.EndsWith(Path.DirectorySeparatorChar) || local.EndsWith('/') ? Path.Combine(local, remoteName) : local;
        }
    }

    /// <summary>What a protocol implementation does for the Session; paths are absolute remote paths.</summary>
    internal interface IBackend : IDisposable
    {
        /// <summary>Connects and logs in; returns the login directory.</summary>
        string Connect();
        /// <summary>Entries without "." and "..".</summary>
        List<RemoteFileInfo> List(string directory);
        bool FileExists(string path);
        void Download(string remotePath, string localPath);
        void Upload(string localPath, string remotePath);
        /// <summary>DateTime.MinValue when the server does not tell.</summary>
        DateTime GetLastWriteTimeUtc(string path);
        void SetLastWriteTimeUtc(string path, DateTime timeUtc);
        void Chmod(string path, int mode);
        void Delete(string path);
    }
}
