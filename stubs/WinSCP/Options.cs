// Stand-in for WinSCPnet (WinSCP .NET assembly, not served here): session and transfer options with their enums.
namespace WinSCP
{
    /// <summary>Protocol of a session; FTP is carried out by FluentFTP, SFTP by SSH.NET.</summary>
    public enum Protocol
    {
        Sftp,
        Ftp,
    }

    /// <summary>How an unknown SSH host key is treated; keys seen before are remembered per host and port.</summary>
    public enum SshHostKeyPolicy
    {
        /// <summary>Only keys remembered earlier are accepted.</summary>
        Check,
        /// <summary>Unknown keys are accepted and remembered; a changed key is rejected.</summary>
        AcceptNew,
    }

    public enum TransferMode
    {
        Binary,
    }

    /// <summary>Where and how to connect. PortNumber 0 means the protocol default (21 for FTP, 22 for SFTP).</summary>
    public sealed class SessionOptions
    {
        public Protocol Protocol { get; set; } = Protocol.Sftp;
        public string HostName { get; set; }
        public int PortNumber { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public SshHostKeyPolicy SshHostKeyPolicy { get; set; } = SshHostKeyPolicy.Check;
    }

    /// <summary>Unix permissions applied to uploaded files (e.g. Numeric = 0x1A4 for octal 644).</summary>
    public sealed class FilePermissions
    {
        public int Numeric { get; set; }
    }

    /// <summary>
    /// Options of one transfer. FilePermissions null leaves permissions to the server; PreserveTimestamp (default true)
    /// copies the source's modification time onto the target.
    /// </summary>
    public sealed class TransferOptions
    {
        public TransferMode TransferMode { get; set; } = TransferMode.Binary;
        public FilePermissions FilePermissions { get; set; }
        public bool PreserveTimestamp { get; set; } = true;
    }
}
