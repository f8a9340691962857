/*
 * Carries out FTP or SFTP work for one Grosshaendler. Each public operation gets a new client from
 * FTPClientFactory, opens it through ConnectClient, does its work and closes the session in a
 * finally block, so no connection is kept between calls. Download, upload, delete and file listing
 * throw FTPServiceException with the partner's AdrKuerzel in the message and the original error as
 * inner exception. TestConnection, GetDirectories and CheckDirectory catch every failure and
 * report it through a bool result and out parameters instead.
 */
using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Interfaces;
using EinkaufsMonitor.BL.Qualifier;
using EinkaufsMonitor.BL.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EinkaufsMonitor.BL.Transfer.FTP;

public class FTPService : IFTPService
{
    public List<string> GetFileListFromGH(Grosshaendler gh, string directory)
    {
        return GetFileList(gh, directory);
    }

    /// <summary>
    /// Files are fetched in list order. The first failure stops the loop and is rethrown as
    /// FTPServiceException, and files downloaded before it stay in localDirectory. The local
    /// directory is created before connecting, so a failure there happens before any session is
    /// opened.
    /// </summary>
    public void DownloadFiles(List<string> ftpDownloadFileList, string ftpDirectory, string localDirectory, Grosshaendler gh)
    {
        var client = GetClient(gh);
        CreateLocalDownloadDirectory(localDirectory, gh);
        // ConnectClient sits before the try, so a connection failure reaches the caller as its own
        // FTPServiceException instead of being wrapped in the download message.
        ConnectClient(client, gh);

        try
        {
            foreach (var file in ftpDownloadFileList)
            {
                client.DownloadFile(localDirectory, ftpDirectory, file);
            }
        }
        catch (Exception ex)
        {
            throw new FTPServiceException("Fehler beim Download der Dateien von " + gh.AdrKuerzel, ex);
        }
        finally
        {
            client.Disconnect();
        }
    }

    public void UploadFiles(List<string> localFilePathList, Grosshaendler gh)
    {
        var client = GetClient(gh);
        ConnectClient(client, gh);

        try
        {
            foreach (var localFilePath in localFilePathList)
            {
                client.UploadFile(localFilePath, gh.FTPUploadDirectory);
            }
        }
        catch (Exception ex)
        {
            throw new FTPServiceException("Fehler beim Upload der Dateien zu " + gh.AdrKuerzel, ex);
        }
        finally
        {
            client.Disconnect();
        }
    }

    /// <summary>
    /// Never throws: a failure while creating or connecting the client is caught and reported.
    /// ConnectClient wraps errors, so errors holds the wrapper's message and the server's own
    /// message is in ex.InnerException.
    /// </summary>
    public bool TestConnection(Grosshaendler gh, out string errors, out Exception ex)
    {
        var success = false;
        errors = String.Empty;
        ex = null;
        // Nullable so the finally block skips Disconnect when GetClient itself threw.
        IClient? client = null;

        try
        {
            client = GetClient(gh);
            ConnectClient(client, gh);

            success = true;
        }
        catch (Exception e)
        {
            errors = e.Message ?? "";
            ex = e;
        }
        finally
        {
            client?.Disconnect();
        }

        return success;
    }

    /// <summary>
    /// directories starts empty, so a failure returns false with an empty list. On success it holds
    /// every directory below the root, found recursively by the client.
    /// </summary>
    public bool GetDirectories(Grosshaendler gh, out string errors, out List<string> directories, out Exception ex)
    {
        var success = false;
        errors = String.Empty;
        ex = null;
        directories = new List<string>();
        IClient? client = null;

        try
        {
            client = GetClient(gh);
            ConnectClient(client, gh);

            directories = client.GetFullDirectoryList().ToList();
            success = true;
        }
        catch (Exception e)
        {
            errors = e.Message ?? "";
            ex = e;
        }
        finally
        {
            client?.Disconnect();
        }

        return success;
    }

    public bool CheckDirectory(Grosshaendler gh, string directory, out string errors, out Exception ex)
    {
        var success = false;
        errors = String.Empty;
        ex = null;
        IClient? client = null;

        try
        {
            client = GetClient(gh);
            ConnectClient(client, gh);

            // The listing is discarded because only its success matters. The client's
            // GetDirectoryList walks the whole subtree, so every nested directory must be listable
            // for this to return true.
            client.GetDirectoryList(directory).ToList();
            success = true;
        }
        catch (Exception e)
        {
            errors = e.Message ?? "";
            ex = e;
        }
        finally
        {
            client?.Disconnect();
        }

        return success;
    }

    public void DeleteFiles(List<string> fileNamesList, Grosshaendler gh, string ftpDirectory)
    {
        var client = GetClient(gh);

        ConnectClient(client, gh);

        try
        {
            foreach (var fileName in fileNamesList)
            {
                client.DeleteFile(ftpDirectory, fileName);
            }
        }
        catch (Exception ex)
        {
            throw new FTPServiceException("Fehler beim Löschen der Dateien von " + gh.AdrKuerzel, ex);
        }
        finally
        {
            client.Disconnect();
        }
    }

    private static void CreateLocalDownloadDirectory(string localDirectory, Grosshaendler gh)
    {
        try
        {
            if (Directory.Exists(localDirectory) == false)
            {
                Directory.CreateDirectory(localDirectory);
            }
        }
        catch (Exception ex)
        {
            throw new FTPServiceException("Fehler beim Anlegen des lokalen Download-Verzeichnis für " + gh.AdrKuerzel, ex);
        }
    }

    /// <summary>
    /// The client already leaves out directories, and the filter also drops "." and ".." entries by
    /// name.
    /// </summary>
    private List<string> GetFileList(Grosshaendler gh, string subdirectory)
    {
        var client = GetClient(gh);
        ConnectClient(client, gh);

        try
        {
            var list = client.GetFileList(subdirectory).ToList().Where(s => !s.Equals("..") && !s.Equals(".")).ToList();
            return list;
        }
        catch (Exception ex)
        {
            throw new FTPServiceException("Fehler beim Abrufen der Dateiliste von " + gh.AdrKuerzel, ex);
        }
        finally
        {
            client.Disconnect();
        }
    }

    private void ConnectClient(IClient client, Grosshaendler gh)
    {
        try
        {
            client.Connect();
        }
        catch (Exception ex)
        {
            throw new FTPServiceException("Fehler beim Verbinden zum FTP-Server von " + gh.AdrKuerzel, ex);
        }
    }

    private IClient GetClient(Grosshaendler gh)
    {
        return FTPClientFactory.GetClient(gh);
    }
}
