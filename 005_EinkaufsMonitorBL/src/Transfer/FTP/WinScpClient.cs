/*
 * Implements IClient on top of a WinSCP .NET session, using FTP or SFTP depending on the
 * Grosshaendler's flag. The constructor only configures the session. Connect must be called before
 * any listing or transfer, and Disconnect afterwards. Remote paths from callers are normalised to
 * the form "./sub/dir/", relative to the login directory, before file names are appended to them.
 */
using EinkaufsMonitorBL.Data.Types;
using SolmeRo.CommonBL.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WinSCP;

namespace EinkaufsMonitorBL.Transfer.FTP
{
    class WinScpClient : IClient
    {
        private readonly Session _session;
        private readonly SessionOptions _sessionOptions;
		/// <summary>
		/// Name der ausführbaren Datei von WinScp ohne Konsolenausgabe.
		/// </summary>
		private const string WinSCPExecuteable = "WinSCP.exe"; 

        /// <summary>
        /// Builds the session options from the Grosshaendler's server, user and decoded password;
        /// nothing connects until Connect is called.
        /// </summary>
        public WinScpClient(Grosshaendler gh)
        {
            _sessionOptions = new SessionOptions
            {
                Protocol = gh.SFTP ? Protocol.Sftp : Protocol.Ftp,
                HostName = gh.FTPServer,
                UserName = gh.FTPUser,
                Password = gh.FTPPasswordDecoded,
            };

            if (gh.SFTP)
            {
                // Host key checking applies only to SSH, so the policy is set only for SFTP.
                _sessionOptions.SshHostKeyPolicy = SshHostKeyPolicy.AcceptNew;
            }

			_session = new Session();
			// WinSCP.exe is expected next to the application's binaries. DisableVersionCheck skips
			// WinSCP's check that this executable's version matches the .NET assembly.
			_session.ExecutablePath = Path.Combine(AppContext.BaseDirectory, WinSCPExecuteable);
			_session.DisableVersionCheck = true;


        }

        public string[] GetFullDirectoryList()
        {
            return GetDirectoryList("/");
        }

        /// <summary>
        /// Lists subdirectories recursively, depth first, skipping names that start with a dot,
        /// which also excludes "." and "..". For example, "/" becomes "./", and a folder "in"
        /// becomes "./in" and then "/in". That entry is listed in turn as "./in/", so its child
        /// "old" is returned as "/in/old".
        /// </summary>
        public string[] GetDirectoryList(string directory)
        {
            directory = EnsureSlashesAndHomeDot(directory);

            List<string> res = new List<string>();
            string p = directory;
            var files = _session.ListDirectory(p).Files;
            foreach (var fi in files)
            {
                if (fi.IsDirectory && !fi.Name.StartsWith('.') )
                {
                    var curDir = directory + fi.Name;
                    curDir = RemoveHomeDot(curDir);

                    res.Add(curDir);

                    var subResult = GetDirectoryList(curDir);
                    res.AddRange(subResult);   
                }
            }           
            return res.ToArray();
        }

        public void Init(string address, string username, string password, string topDirectory)
        {
        }

        public void Connect()
        {
            _session.Open(_sessionOptions);
        }

        /// <summary>
        /// Errors from Close are swallowed, so Disconnect can run in finally blocks without
        /// replacing the exception already being thrown.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _session.Close();
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Returns only the bare names of entries that are not directories.
        /// </summary>
        public string[] GetFileList(string ftpSubDirectory)
        {
            ftpSubDirectory = EnsureSlashesAndHomeDot(ftpSubDirectory);

            return _session.ListDirectory(ftpSubDirectory).Files.Where(fi => !fi.IsDirectory).Select(fi => fi.Name).ToArray();
        }

        public void UploadFile(string localFilePath, string ftpSubDirectory)
        {
            ftpSubDirectory = EnsureSlashesAndHomeDot(ftpSubDirectory);

            var fileName = Path.GetFileName(localFilePath);
            var remoteFilePath = ftpSubDirectory + fileName;

            // Binary mode avoids line-ending conversion; with FilePermissions null and
            // PreserveTimestamp false, permissions and modification time are left to the server.
            TransferOptions transferOptions = new TransferOptions();
            transferOptions.TransferMode = TransferMode.Binary;
            transferOptions.FilePermissions = null;
            transferOptions.PreserveTimestamp = false;

            TransferOperationResult transferResult;
            // The false argument keeps the local file after the upload.
            transferResult =
                _session.PutFiles(localFilePath, remoteFilePath, false, transferOptions);

            // Throw on any error
            transferResult.Check();
        }

        public void DownloadFile(string localDirectory, string ftpSubDirectory, string ftpFileName)
        {
            ftpSubDirectory = EnsureSlashesAndHomeDot(ftpSubDirectory);
            // The trailing backslash makes WinSCP treat the target as a directory, so the file
            // keeps its remote name.
            localDirectory = EnsureTrailingBackSlash(localDirectory);

            TransferOptions transferOptions = new TransferOptions();
            transferOptions.TransferMode = TransferMode.Binary;

            TransferOperationResult transferResult;
            transferResult =
                _session.GetFiles(ftpSubDirectory + ftpFileName, localDirectory, false, transferOptions);

            // Throw on any error
            transferResult.Check();
        }

        public void DeleteFile(string ftpSubDirectory, string fileName)
        {
            ftpSubDirectory = EnsureSlashesAndHomeDot(ftpSubDirectory);

            _session.RemoveFile(ftpSubDirectory + fileName);
        }

        /// <summary>
        /// Finalizer that closes and disposes the session, with errors suppressed because a
        /// finalizer must not throw.
        /// </summary>
        ~WinScpClient()
        {
            try
            {
                if (_session == null)
                {
                    return;
                }
                _session.Close();
                _session.Dispose();
            }
            catch (Exception)
            {
                //should throw no error
            }
        }

        /// <summary>
        /// Collapses runs of slashes and backslashes, strips the outer dots and slashes, then wraps
        /// the result as "./…/". For example, "\\in//out\\" becomes "/in/out/", then "in/out", then
        /// "./in/out/". An empty result, such as from "/", gives "./".
        /// </summary>
        private static string EnsureSlashesAndHomeDot(string directory)
        {
            directory = Regex.Replace(directory, @"[\\/]+", "/");
            directory = directory.TrimStart('.').TrimStart('/').TrimEnd('/');
            directory = directory.Replace(@"\", "/");

            if (string.IsNullOrEmpty(directory))
            {
                directory = "./";
            }
            else
            {
                directory = "./" + directory + "/";
            }

            return directory;
        }
        /// <summary>
        /// Turns "./in" into "/in" by stripping the leading dots.
        /// </summary>
        private static string RemoveHomeDot(string directory)
        {
            directory = directory.TrimStart('.');
            return directory;
        }
        /// <summary>
        /// Strips trailing slashes and appends one backslash: "C:\\Temp/" becomes
        /// "C:\\Temp\\".
        /// </summary>
        private static string EnsureTrailingBackSlash(string directory)
        {
            directory = directory.TrimEnd('/').TrimEnd('\\');
            directory += @"\";
            return directory;
        }


    }
}
