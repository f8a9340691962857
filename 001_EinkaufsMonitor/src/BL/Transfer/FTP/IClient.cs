/*
 * FTP client contract. Init takes the server address, credentials and a top directory, and the
 * file operations address a subdirectory plus file name or local path.
 */
namespace EinkaufsMonitor.BL.Transfer.FTP;

public interface IClient
{
    void Connect();
    void DeleteFile(string ftpSubDirectory, string fileName);
    void Disconnect();
    void DownloadFile(string localDirectory, string ftpSubDirectory, string ftpFileName);
    string[] GetFileList(string ftpSubDirectory);
    void Init(string address, string username, string password, string topDirectory);
    void UploadFile(string localFilePath, string ftpSubDirectory);
    string[] GetFullDirectoryList();
    string[] GetDirectoryList(string directory);
}
