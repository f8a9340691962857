/*
 * Registers the settings of the FTP download, the mailbox import and the daily notification mail
 * with its SMTP account by handing each default row to the settings service in EnsureSettings. The
 * sort numbers keep the groups apart: 100 to 140 for "Transfer", 200 to 290 for "E-Mail", 300 to
 * 410 for "Benachrichtigung". Rows of type "options" carry their choices as one
 * semicolon-separated string, and the two rows of type "action" carry the name of the test method
 * to run instead of choices.
 */
using EinkaufsMonitorBL.Setting;
using EinkaufsMonitorBL.Setting.MailNotification;
using EinkaufsMonitorBL.Transfer.EMail;
using SolmeRo.CommonBL.Services;
using SettingsRow = SolmeRo.CommonBL.Data.Types.Settings;

namespace EinkaufsMonitor.Setting;

/// <summary>
/// Registers the settings of the transfer (FTP download, mailbox import) and of the daily mail
/// notification with its SMTP account, with the defaults the readers fall back to, and the
/// connection tests of both accounts as "action" settings (Options: the method DoAction runs).
/// </summary>
public class TransferSettingHandler : ISettingHandler
{
    private readonly ISettingsService _settingsService;

    /// <summary>
    /// Every "options" default is one of its own choices, for example the protocol defaults to the
    /// IMAP value out of IMAP;POP3. The SMTP login reuses the TransferKeys values of the mailbox
    /// login, so both accounts offer the same two choice strings. The two test rows use plain
    /// string keys rather than TransferKeys, and their method names come from nameof, so renaming
    /// EmailService.TestEmailSettingsAsync or EmailSendService.TestSmtpSettingsAsync changes the
    /// stored name with it.
    /// </summary>
    private static readonly List<SettingsRow> Defaults = new()
    {
        new SettingsRow(TransferKeys.DownloadActive, "false", 100, "Download aktiv",
            "Die Belege der aktiven Lieferanten werden per FTP/SFTP abgeholt.", "bool", "Transfer", 10),
        new SettingsRow(TransferKeys.DownloadIntervalInMinutes, "30", 110, "Download-Intervall (Minuten)",
            "Abstand zwischen zwei FTP/SFTP-Abrufen in Minuten.", "numeric", "Transfer"),
        new SettingsRow(TransferKeys.DeleteFTPFilesAfterDownload, "false", 120, "Dateien nach dem Download löschen",
            "Die abgeholten Dateien werden auf dem Server gelöscht.", "bool", "Transfer"),
        new SettingsRow(TransferKeys.FromGhEncoding, "", 130, "Zeichensatz der Lieferanten-Dateien",
            "Codepage-Nummer oder Name (z.B. 1252), leer = UTF-8.", "text", "Transfer"),
        new SettingsRow(TransferKeys.ToGhEncoding, "", 140, "Zeichensatz der Import-Dateien",
            "Codepage-Nummer oder Name (z.B. 1252), leer = UTF-8.", "text", "Transfer"),

        new SettingsRow(TransferKeys.Pop3EmailActive, "false", 200, "E-Mail-Abruf aktiv",
            "Die Anhänge der E-Mails im Postfach werden in den Belegeingang übernommen.", "bool", "E-Mail", 20),
        new SettingsRow(TransferKeys.EmailDownloadIntervalInMinutes, "30", 210, "E-Mail-Intervall (Minuten)",
            "Abstand zwischen zwei Postfach-Abrufen in Minuten.", "numeric", "E-Mail"),
        new SettingsRow(TransferKeys.EmailProtokoll, TransferKeys.EmailProtoImap, 220, "Protokoll",
            "Protokoll des Postfachs.", "options", "E-Mail", 0, $"{TransferKeys.EmailProtoImap};{TransferKeys.EmailProtoPop3}"),
        new SettingsRow(TransferKeys.Pop3EmailServer, "", 230, "E-Mail-Server", "Adresse des Postfach-Servers.", "text", "E-Mail"),
        new SettingsRow(TransferKeys.Pop3EmailPort, "", 240, "E-Mail-Port", "Port des Postfach-Servers.", "text", "E-Mail"),
        new SettingsRow(TransferKeys.EmailAuth, TransferKeys.EmailAuthUserPassword, 250, "Anmeldung",
            "Anmeldung mit Benutzer/Passwort oder über Office 365.", "options", "E-Mail", 0,
            $"{TransferKeys.EmailAuthUserPassword};{TransferKeys.EmailAuthOffice365}"),
        new SettingsRow(TransferKeys.Pop3EmailUser, "", 260, "E-Mail-Benutzer", "Benutzer des Postfachs.", "text", "E-Mail"),
        new SettingsRow(TransferKeys.Pop3EmailPassword, "", 270, "E-Mail-Passwort", "Passwort des Postfachs.", "password", "E-Mail"),
        new SettingsRow(TransferKeys.LsEmailUser, "", 280, "E-Mail-Benutzer Lieferscheine",
            "Postfach für Lieferscheine (LS-Erfassung), leer = keines.", "text", "E-Mail"),
        new SettingsRow("TestEmailSettings", "", 290, "E-Mail-Verbindung testen",
            "Meldet sich mit den gespeicherten Einstellungen am Postfach an.", "action", "E-Mail", 0,
            nameof(EmailService.TestEmailSettingsAsync)),

        new SettingsRow(MailNotificationKeys.DailyMailServiceActive, "false", 300, "Tägliche E-Mail aktiv",
            "Jeder Benutzer erhält täglich eine E-Mail mit den Rechnungen zur Prüfung.", "bool", "Benachrichtigung", 30),
        new SettingsRow(MailNotificationKeys.DailyMailTargetDaytime, "08:00", 310, "Uhrzeit der täglichen E-Mail",
            "Uhrzeit, ab der die tägliche E-Mail versendet wird (z.B. 08:00).", "text", "Benachrichtigung"),
        new SettingsRow(MailNotificationKeys.DailyMailPersoenlichePruefungsart, MailNotificationKeys.DailyMailPruefungsartSachlich, 320,
            "Prüfungsart eigene Rechnungen", "Welche offenen Prüfungen die eigene Liste enthält.", "options", "Benachrichtigung", 0, PruefungsartOptions),
        new SettingsRow(MailNotificationKeys.DailyMailAbteilungsleitungPruefungsart, MailNotificationKeys.DailyMailPruefungsartFachlich, 330,
            "Prüfungsart Abteilungsleitung", "Welche offenen Prüfungen die Übersicht der Abteilungsleitung enthält.", "options", "Benachrichtigung", 0, PruefungsartOptions),
        new SettingsRow(MailNotificationKeys.DailyMailGeschaeftsfuehrungPruefungsart, MailNotificationKeys.DailyMailPruefungsartFachlich, 340,
            "Prüfungsart Geschäftsführung", "Welche offenen Prüfungen die Übersicht der Geschäftsführung enthält.", "options", "Benachrichtigung", 0, PruefungsartOptions),
        new SettingsRow(MailNotificationKeys.SmtpServer, "", 350, "SMTP-Server", "Adresse des SMTP-Servers.", "text", "Benachrichtigung"),
        new SettingsRow(MailNotificationKeys.SmtpPort, "587", 360, "SMTP-Port", "Port des SMTP-Servers.", "text", "Benachrichtigung"),
        new SettingsRow(MailNotificationKeys.SmtpAuth, TransferKeys.EmailAuthUserPassword, 370, "SMTP-Anmeldung",
            "Anmeldung mit Benutzer/Passwort oder über Office 365.", "options", "Benachrichtigung", 0,
            $"{TransferKeys.EmailAuthUserPassword};{TransferKeys.EmailAuthOffice365}"),
        new SettingsRow(MailNotificationKeys.SmtpUser, "", 380, "SMTP-Benutzer", "Benutzer des SMTP-Kontos.", "text", "Benachrichtigung"),
        new SettingsRow(MailNotificationKeys.SmtpPassword, "", 390, "SMTP-Passwort", "Passwort des SMTP-Kontos.", "password", "Benachrichtigung"),
        new SettingsRow(MailNotificationKeys.SmtpFromAddress, "", 400, "Absender-Adresse", "Absender der E-Mails.", "text", "Benachrichtigung"),
        new SettingsRow("TestSmtpSettings", "", 410, "SMTP-Verbindung testen",
            "Sendet mit den gespeicherten Einstellungen eine Test-E-Mail an den SMTP-Benutzer.", "action", "Benachrichtigung", 0,
            nameof(EmailSendService.TestSmtpSettingsAsync)),
    };

    /// <summary>
    /// An expression-bodied property rather than a field, so it is built when read; Defaults, which
    /// is initialised first and reads it three times, therefore gets the full text. As a static
    /// field declared below Defaults it would still be null at that point. The four choices are
    /// none, sachlich, fachlich and both; the personal list defaults to sachlich, the two overviews
    /// to fachlich.
    /// </summary>
    private static string PruefungsartOptions =>
        $"{MailNotificationKeys.DailyMailPruefungsartKeine};{MailNotificationKeys.DailyMailPruefungsartSachlich};" +
        $"{MailNotificationKeys.DailyMailPruefungsartFachlich};{MailNotificationKeys.DailyMailPruefungsartBeides}";

    public TransferSettingHandler(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Rows are passed in list order, one EnsureSettingIsAvailable call each, the test rows
    /// included.
    /// </summary>
    public void EnsureSettings()
    {
        foreach (var setting in Defaults)
            _settingsService.EnsureSettingIsAvailable(setting);
    }
}
