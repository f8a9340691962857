/*
 * Implements IClient on a WinSCP Session built from a Grosshaendler's server, user and password,
 * using SFTP or FTP depending on gh.SFTP. Connect must be called before any listing or transfer,
 * and Disconnect closes the session. Each remote directory argument is normalized by
 * EnsureSlashesAndHomeDot into the relative form "./dir/", so a file name can be appended to it
 * directly.
 */
using System;
using System.Linq;
using WinSCP;
using EinkaufsMonitor.BL.Data.Types;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace EinkaufsMonitor.BL.Transfer.FTP;

internal class WinScpClient : IClient
{
    readonly Session _session;
    readonly SessionOptions _sessionOptions;
    private const string WinSCPExecuteable = "WinSCP.exe";

    public WinScpClient(Grosshaendler gh)
    {
        _sessionOptions = new SessionOptions
        {
            Protocol = gh.SFTP ? Protocol.Sftp : Protocol.Ftp,
            HostName = gh.FTPServer,
            UserName = gh.FTPUser,
            Password = gh.FTPPasswordDecoded
        };

        if (gh.SFTP)
        {
            // With SFTP, WinSCP accepts a host key it has not seen before instead of requiring a
            // fingerprint in the options.
            _sessionOptions.SshHostKeyPolicy = SshHostKeyPolicy.AcceptNew;
        }

        _session = new Session();

        // WinSCP.exe must be in the application's base directory, because the session runs that
        // executable.
        _session.ExecutablePath = Path.Combine(AppContext.BaseDirectory, WinSCPExecuteable);

        // Skips WinSCP's check that the executable version matches the assembly version.
        _session.DisableVersionCheck = true;
    }

    public string[] GetFullDirectoryList()
    {
        return GetDirectoryList("/");
    }

    /// <summary>
    /// Works recursively and depth-first: each directory is added before its children, and results
    /// start with a slash. For example, "/" normalizes to "./". The entry "in" gives "./in", which
    /// RemoveHomeDot turns into "/in". That path is added, then listed as "./in/", which yields
    /// "/in/orders".
    /// </summary>
    public string[] GetDirectoryList(string directory)
    {
        directory = EnsureSlashesAndHomeDot(directory);
        var lstDirectories = new List<string>();
        var dir = directory;
        foreach (var rems in _session.ListDirectory(dir).Files)
        {
            if (rems.IsDirectory && rems.Name != "." && rems.Name != "..")
            {
                string subdir = directory + rems.Name;
                subdir = RemoveHomeDot(subdir);

                lstDirectories.Add(subdir);
                var tmpDirectories = GetDirectoryList(subdir);
                lstDirectories.AddRange(tmpDirectories);
            }
        }

        return lstDirectories.ToArray();
    }

    public void Init(string address, string username, string password, string topDirectory)
    {
    }

    public void Connect()
    {
        _session.Open(_sessionOptions);
    }

    public void Disconnect()
    {
        // Errors from Close are swallowed, so Disconnect in a finally block cannot replace the
        // exception already being thrown.
        try
        {
            _session.Close();
        }
        catch (Exception)
        {
        }
    }

    public string[] GetFileList(string ftpSubDirectory)
    {
        ftpSubDirectory = EnsureSlashesAndHomeDot(ftpSubDirectory);
        // Returns only entries that are not directories, as bare names without the directory
        // prefix.
        return _session.ListDirectory(ftpSubDirectory)
                       .Files.Where(fi => fi.IsDirectory == false)
                       .Select(fi => fi.Name)
                       .ToArray();
    }

    public void UploadFile(string localFilePath, string ftpSubDirectory)
    {
        ftpSubDirectory = EnsureSlashesAndHomeDot(ftpSubDirectory);
        string fileName = Path.GetFileName(localFilePath);
        string remotePath = ftpSubDirectory + fileName;

        var transferOptions = new TransferOptions();
        transferOptions.TransferMode = TransferMode.Binary;
        transferOptions.FilePermissions = null;
        transferOptions.PreserveTimestamp = false;
        // remotePath already contains the file name. Passing false keeps the local file, and
        // Check() throws if the transfer failed. A null FilePermissions leaves remote permissions
        // unchanged, and the upload time replaces the local timestamp.
        var result = _session.PutFiles(localFilePath, remotePath, false, transferOptions);
        result.Check();
    }

    public void DownloadFile(string localDirectory, string ftpSubDirectory, string ftpFileName)
    {
        ftpSubDirectory = EnsureSlashesAndHomeDot(ftpSubDirectory);
        // The trailing backslash makes WinSCP treat the local target as a directory, so the file
        // keeps its remote name.
        localDirectory = EnsureTrailingBackSlash(localDirectory);
        var remotePath = ftpSubDirectory + ftpFileName;

        var transferOptions = new TransferOptions();
        transferOptions.TransferMode = TransferMode.Binary;
        var result = _session.GetFiles(remotePath, localDirectory, false, transferOptions);
        result.Check();
    }

    public void DeleteFile(string ftpSubDirectory, string fileName)
    {
        ftpSubDirectory = EnsureSlashesAndHomeDot(ftpSubDirectory);
        var remotePath = ftpSubDirectory + fileName;
        _session.RemoveFile(remotePath);
    }

    ~WinScpClient()
    {
        if (_session is null == false)
        {
            try
            {
                _session.Close();
                _session.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Each run of slashes or backslashes becomes one "/". Leading dots and slashes and the
    /// trailing slash are then removed, and the result is wrapped as "./name/". For example,
    /// "\\in\\orders/" becomes "/in/orders/", then "in/orders", then "./in/orders/". Both "/" and
    /// "" become "./".
    /// </summary>
    private static string EnsureSlashesAndHomeDot(string directory)
    {
        directory = Regex.Replace(directory, @"[\\/]+", @"/");
        directory = directory.TrimStart('.').TrimStart('/').TrimEnd('/');
        directory = directory.Replace(@"\", "/");

        if (string.IsNullOrEmpty(directory))
        {
            directory = @"./";
        }
        else
        {
            directory = @"./" + directory + @"/";
        }

        return directory;
    }

    private static string RemoveHomeDot(string directory)
    {
        return directory.TrimStart('.');
    }

    private static string EnsureTrailingBackSlash(string directory)
    {
        // Trailing separators are removed and one backslash is added, e.g. "C:\\dl/"
        // becomes "C:\\dl\\".
        directory = directory.TrimEnd('/').TrimEnd('\\');
        directory = directory + @"\";
        return directory;
    }
}
