/*
 * FTP operations for each Grosshaendler: listing, downloading, uploading and deleting files, and
 * checking the connection and directories. The checking methods return a bool and report problems
 * through out parameters for an error text and an exception.
 */
using System;
using System.Collections.Generic;
using EinkaufsMonitorBL.Data.Types;

namespace EinkaufsMonitorBL.Transfer.FTP;

public interface IFTPService
{
    void DeleteFiles(List<string> fileNamesList, Grosshaendler gh, string ftpDirectory);

    void DownloadFiles(List<string> ftpDownloadFileList, string ftpDirectory, string localDirectory, Grosshaendler gh);

    List<string> GetFileListFromGH(Grosshaendler gh, string directory);

    void UploadFiles(List<string> localFilePathList, Grosshaendler gh);

    bool TestConnection(Grosshaendler gh, out string errors, out Exception ex);

    /// <summary>
    /// Also returns the directories it finds through an out list.
    /// </summary>
    bool GetDirectories(Grosshaendler gh, out string errors,
        out List<string> directories, out Exception ex);

    bool CheckDirectory(Grosshaendler currentGh, string directory, out string errors, out Exception ex);
}
