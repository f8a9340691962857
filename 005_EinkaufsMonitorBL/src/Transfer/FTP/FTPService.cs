/*
 * Runs file operations against a Grosshaendler's FTP or SFTP server. Each public method gets a
 * fresh client from FTPClientFactory, connects, does its work and disconnects in a finally block,
 * so no connection is kept between calls. Download, upload, delete and file listing wrap errors in
 * FTPServiceException carrying the Grosshaendler's AdrKuerzel. The connection test and directory
 * probes catch everything and report it through a bool and out parameters instead.
 */
using EinkaufsMonitorBL.Data.Types;
using MimeKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EinkaufsMonitorBL.Transfer.FTP
{
    public class FTPService : IFTPService
    {
        public List<string> GetFileListFromGH(Grosshaendler gh, string directory)
        {
            return GetFileList(gh, directory);
        }
     
        /// <summary>
        /// The local directory is created before connecting, so a failure there throws before any
        /// network work. The loop stops at the first failed file, and files downloaded before it
        /// stay on disk. Connect errors arrive already wrapped by ConnectClient.
        /// </summary>
        public void DownloadFiles(List<string> ftpDownloadFileList, string ftpDirectory, string localDirectory, Grosshaendler gh)
        {
            var client = GetClient(gh);
            CreateLocalDownloadDirectory(localDirectory, gh);

            ConnectClient(client, gh);

            int fileCount = ftpDownloadFileList.Count;
            try
            {

                //Dateien downloaden           
                foreach (var file in ftpDownloadFileList)
                {
                    client.DownloadFile(localDirectory, ftpDirectory, file);                   
                }
            }
            catch(Exception e)
            {
                throw new FTPServiceException("Fehler beim Download der Dateien von " + gh.AdrKuerzel, e);
            }
            finally
            {
                client.Disconnect();
            }
        }

        /// <summary>
        /// Each file goes to gh.FTPUploadDirectory under its own file name; the first failure
        /// aborts the remaining uploads.
        /// </summary>
        public void UploadFiles(List<string> localFilePathList, Grosshaendler gh)
        {

            var client = GetClient(gh);

            ConnectClient(client, gh);

            try
            {
                foreach(var localFilePath in localFilePathList)
                {
                    client.UploadFile(localFilePath, gh.FTPUploadDirectory);
                }                
            }
            catch(Exception ex)
            {
                throw new FTPServiceException("Fehler beim Upload der Dateien zu " + gh.AdrKuerzel, ex);
            }
            finally
            {
                client.Disconnect();
            }
        }

        /// <summary>
        /// Never throws; returns true only if Connect succeeded, and otherwise errors and ex
        /// describe the failure. The client is created inside the try, so a failing factory is
        /// reported too, and the null-conditional Disconnect covers that case.
        /// </summary>
        public bool TestConnection(Grosshaendler gh, out string errors, out Exception ex)
        {
            bool res = false;
            errors = string.Empty;
            ex = null;

            IClient client = null;

            try
            {
                client = GetClient(gh);

                ConnectClient(client,gh);

                res = true;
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

            return res;
        }

        /// <summary>
        /// directories starts as an empty list and stays empty on failure. On success it holds
        /// every subdirectory below the root, as built recursively by the client.
        /// </summary>
        public bool GetDirectories(Grosshaendler gh, out string errors, out List<string> directories, out Exception ex)
        {
            bool res = false;
            errors = string.Empty;
            ex = null;
            directories = new List<string>();
            IClient client = null;
            try
            {
                client = GetClient(gh);
                ConnectClient(client, gh);
                directories = client.GetFullDirectoryList().ToList();
                res = true;
            }
            catch(Exception e)
            {
                errors = e.Message ?? "";
                ex = e;
            }
            finally
            {
                client?.Disconnect();
            }
            return res;
        }

        /// <summary>
        /// Succeeds when the directory can be listed; the listing itself is discarded, so this only
        /// checks that the directory exists and can be read.
        /// </summary>
        public bool CheckDirectory(Grosshaendler gh, string directory, out string errors, out Exception ex)
        {
            bool res = false;
            errors = string.Empty;
            ex = null;
            IClient client = null;
            try
            {
                client = GetClient(gh);
                ConnectClient(client, gh);
                var testDirectoryFiles = client.GetDirectoryList(directory).ToList();
                res = true;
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
            return res;
        }

        /// <summary>
        /// Deletion stops at the first file that fails, and the files before it are already
        /// removed.
        /// </summary>
        public void DeleteFiles(List<string> fileNamesList, Grosshaendler gh, string ftpDirectory)
        {
            var client = GetClient(gh);

            ConnectClient(client, gh);

            try
            {
                foreach(var fileName in fileNamesList)
                {
                    client.DeleteFile(ftpDirectory, fileName);
                }              
            }
            catch (Exception e)
            {
                throw new FTPServiceException("Fehler beim Löschen der Dateien von " + gh.AdrKuerzel, e);
            }
            finally
            {
                client.Disconnect();
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        private static void CreateLocalDownloadDirectory(string localDirectory, Grosshaendler gh)
        {
            try
            {
                if (!Directory.Exists(localDirectory))
                {
                    Directory.CreateDirectory(localDirectory);
                }
            }
            catch (Exception e)
            {
                throw new FTPServiceException("Fehler beim Anlegen des lokalen Download-Verzeichnis für " + gh.AdrKuerzel, e);
            }
        }

        /// <summary>
        /// Drops "." and ".." entries from the name list before returning it.
        /// </summary>
        private List<string> GetFileList(Grosshaendler gh, string subdirectory)
        {

            var client = GetClient(gh);

            ConnectClient(client, gh);

            try
            {               
                var fileList = client.GetFileList(subdirectory)
                    .ToList()
                    .Where(s => !s.Equals("..") && !s.Equals(".")).ToList();

                return fileList;
               
            }
            catch (Exception e)
            {
                throw new FTPServiceException("Fehler beim Abrufen der Dateiliste von " + gh.AdrKuerzel, e);
            }
            finally
            {
                client.Disconnect();
            }
        }

        /// <summary>
        /// Wraps any connect error with the Grosshaendler's AdrKuerzel, so callers can tell which
        /// server failed.
        /// </summary>
        private void ConnectClient(IClient client, Grosshaendler gh)
        {
            try
            {
                client.Connect();
            }
            catch (Exception e)
            {
                throw new FTPServiceException("Fehler beim Verbinden zum FTP-Server von " + gh.AdrKuerzel, e);
            }
        }

        private IClient GetClient(Grosshaendler gh)
        {
            return FTPClientFactory.GetClient(gh);
        }       
    }

    /// <summary>
    /// Thrown by FTPService for transfer, listing, delete, connect and local-directory errors; the
    /// original exception is kept as InnerException.
    /// </summary>
    public class FTPServiceException : Exception
    {
        public FTPServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Holds one informational text.
    /// </summary>
    public class FTPInfoEventArgs
    {
        public string Info { get; set; }
    }
}
