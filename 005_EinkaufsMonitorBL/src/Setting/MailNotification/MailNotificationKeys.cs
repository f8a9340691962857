namespace EinkaufsMonitorBL.Setting.MailNotification;

/// <summary>
/// Setting keys of the daily mail notification and of its SMTP account, and the fixed Pruefungsart
/// option values stored in settings. The option strings are persisted and compared against, so
/// changing their text breaks stored settings.
/// </summary>
public static class MailNotificationKeys
{
    public static readonly string DailyMailServiceActive = "DailyMailServiceActive";
    public static readonly string DailyMailTargetDaytime = "DailyMailTargetDaytime";
    public static readonly string DailyMailLastNotificationDate = "DailyMailLastNotificationDate";
    public static readonly string DailyMailLastErrorDate = "DailyMailLastErrorDate";
    public static readonly string DailyMailPersoenlichePruefungsart = "DailyMailPersoenlichePruefungsart";
    public static readonly string DailyMailGeschaeftsfuehrungPruefungsart = "DailyMailGeschaeftsfuehrungPruefungsart";
    public static readonly string DailyMailAbteilungsleitungPruefungsart = "DailyMailAbteilungsleitungPruefungsart";

    public static readonly string DailyMailPruefungsartKeine = "Keine";
    public static readonly string DailyMailPruefungsartSachlich = "Sachlich";
    public static readonly string DailyMailPruefungsartFachlich = "Fachlich";
    public static readonly string DailyMailPruefungsartBeides = "Beides";

    public static readonly string SmtpServer = "SmtpServer";
    public static readonly string SmtpPort = "SmtpPort";
    public static readonly string SmtpUser = "SmtpUser";
    public static readonly string SmtpPassword = "SmtpPassword";
    public static readonly string SmtpFromAddress = "SmtpFromAddress";
    /// <summary>
    /// Stores TransferKeys.EmailAuthUserPassword or TransferKeys.EmailAuthOffice365.
    /// </summary>
    public static readonly string SmtpAuth = "SmtpAuth";
    /// <summary>
    /// Storage key of the OAuth2 token cache of the Office 365 SMTP sign-in.
    /// </summary>
    public static readonly string SmtpOAuthStorage = "SmtpOAuthStorage";
}
