/*
 * Result of one supplier's FTP download pass: supplier short name, error text, details and file
 * count.
 */
namespace EinkaufsMonitorBL.Transfer
{
    public class DownloadInfo
    {
        public string GH { get; set; }
        public string Error { get; set; }
        public string Info { get; set; }
        public string Details { get; set; }
        public int FileCount { get; set; }
    }
}
