using EinkaufsMonitor.BL.Data.Types;

namespace EinkaufsMonitor.BL.Interfaces;

/// <summary>
/// FTP exchange with one wholesaler (Grosshaendler). The methods with out parameters report failure
/// through their return value and the errors and ex outputs instead of throwing.
/// </summary>
public interface IFTPService
{

    /// <summary>
    /// Deletes the named files in ftpDirectory on the wholesaler's server.
    /// </summary>
    void DeleteFiles(List<string> fileNamesList, Grosshaendler gh, string ftpDirectory);
    /// <summary>
    /// Copies the listed remote files from ftpDirectory into localDirectory.
    /// </summary>
    void DownloadFiles(List<string> ftpDownloadFileList, string ftpDirectory, string localDirectory, Grosshaendler gh);
    
    /// <summary>
    /// Gets file list from specified GH
    /// </summary>
    /// <param name="gh">Specified GH</param>
    /// <param name="directory">Directory</param>
    /// <returns></returns>
    List<string> GetFileListFromGH(Grosshaendler gh, string directory);
    /// <summary>
    /// Uploads local files, and no remote directory is given here.
    /// </summary>
    void UploadFiles(List<string> localFilePathList, Grosshaendler gh);
    /// <summary>
    /// Tests the Connection with the FTP Server
    /// </summary>
    /// <param name="gh">Current GH</param>
    /// <param name="errors"></param>
    /// <param name="ex"></param>
    /// <returns></returns>
    bool TestConnection(Grosshaendler gh, out string errors, out Exception? ex);

    /// <summary>
    /// Gets the list of directories from the FTP server
    /// </summary>
    /// <param name="gh">Current GH</param>
    /// <param name="errors">Error messages</param>
    /// <param name="directories">List of directories</param>
    /// <returns>True if successful, false otherwise</returns>
    bool GetDirectories(Grosshaendler gh, out string errors, out List<string> directories, out Exception? ex);
    /// <summary>
    /// Checks if the directory exists on the FTP server
    /// </summary>
    /// <param name="currentGh">Current GH</param>
    /// <param name="directory">Directory</param>
    /// <param name="errors">Error messages</param>
    /// <returns>True if successful, false otherwise</returns>
    bool CheckDirectory(Grosshaendler currentGh, string directory, out string errors, out Exception? ex);
}
