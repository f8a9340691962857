namespace EinkaufsMonitorBL.Setting;

/// <summary>
/// Setting keys of the transfer (FTP download, e-mail import) and the fixed option values stored in
/// settings. The option strings are persisted as setting values and compared against, so changing
/// their text breaks stored settings.
/// </summary>
public static class TransferKeys
{
    public static readonly string DeleteFTPFilesAfterDownload = "DeleteFTPFilesAfterDownload";
    public static readonly string FromGhEncoding = "FromGhEncoding";
    public static readonly string ToGhEncoding = "ToGhEncoding";
    public static readonly string DownloadActive = "DownloadActive";
    public static readonly string DownloadIntervalInMinutes = "DownloadIntervalInMinutes";
    public static readonly string EmailDownloadIntervalInMinutes = "EmailDownloadIntervalInMinutes";

    public static readonly string Pop3EmailActive = "Pop3EmailActive";
    public static readonly string Pop3EmailServer = "Pop3EmailServer";
    public static readonly string Pop3EmailPort = "Pop3EmailPort";
    public static readonly string Pop3EmailUser = "Pop3EmailUser";
    public static readonly string Pop3EmailPassword = "Pop3EmailPassword";
    public static readonly string Pop3EmailOAuthUser = "Pop3EmailOAuthUser";
    public static readonly string LsEmailUser = "LsEmailUser";
    public static readonly string EmailProtokoll = "EmailProtokoll";
    public static readonly string EmailAuth = "EmailAuth";

    /// <summary>
    /// Storage key of the OAuth2 token cache of the Office 365 sign-in.
    /// </summary>
    public static readonly string EmailSecretStore = "EmailSecretStore";

    /// <summary>
    /// Options of EmailProtokoll; the protocol value is also the folder suffix of the e-mail
    /// download, e.g. "IMAP".
    /// </summary>
    public static readonly string EmailProtoPop3 = "POP3";
    public static readonly string EmailProtoImap = "IMAP";

    /// <summary>
    /// Options of EmailAuth (and of the SMTP sign-in method).
    /// </summary>
    public static readonly string EmailAuthUserPassword = "UserPassword";
    public static readonly string EmailAuthOffice365 = "Office365";
}
