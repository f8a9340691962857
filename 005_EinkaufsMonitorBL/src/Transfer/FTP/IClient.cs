/*
 * FTP client contract: Init takes the address, credentials and top directory, plus Connect,
 * Disconnect, file and directory listing, upload, download and delete.
 */
namespace EinkaufsMonitorBL.Transfer.FTP;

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
