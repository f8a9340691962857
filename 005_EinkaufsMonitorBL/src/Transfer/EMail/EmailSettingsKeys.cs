using EinkaufsMonitorBL.Setting.MailNotification;

namespace EinkaufsMonitorBL.Transfer.EMail
{
    /// <summary>
    /// Konfigurationsschlüssel für E-Mail-Einstellungen.
    /// Ermöglicht die Wiederverwendung des EmailService für verschiedene Anwendungsfälle.
    /// </summary>
    public class EmailSettingsKeys
    {
        /// <summary>
        /// Schlüssel für SMTP-Server-Adresse
        /// </summary>
        public string SmtpServer { get; set; }

        /// <summary>
        /// Schlüssel für SMTP-Server-Port
        /// </summary>
        public string SmtpPort { get; set; }

        /// <summary>
        /// Schlüssel für SMTP-Benutzername
        /// </summary>
        public string SmtpUser { get; set; }

        /// <summary>
        /// Schlüssel für SMTP-Passwort
        /// </summary>
        public string SmtpPassword { get; set; }

        /// <summary>
        /// Schlüssel für Absender-E-Mail-Adresse
        /// </summary>
        public string SmtpFromAddress { get; set; }

        /// <summary>
        /// Schlüssel für SMTP-Authentifizierungsmethode (UserPassword oder Office365)
        /// </summary>
        public string SmtpAuth { get; set; }

        /// <summary>
        /// Schlüssel für OAuth2-Token-Cache für Office365-Authentifizierung
        /// </summary>
        public string OAuthStorageKey { get; set; }

        /// <summary>
        /// Standardkonfiguration für Mail-Benachrichtigungen
        /// </summary>
        public static EmailSettingsKeys Default => new()
        {
            SmtpServer = MailNotificationKeys.SmtpServer,
            SmtpPort = MailNotificationKeys.SmtpPort,
            SmtpUser = MailNotificationKeys.SmtpUser,
            SmtpPassword = MailNotificationKeys.SmtpPassword,
            SmtpFromAddress = MailNotificationKeys.SmtpFromAddress,
            SmtpAuth = MailNotificationKeys.SmtpAuth,
            OAuthStorageKey = MailNotificationKeys.SmtpOAuthStorage
        };
    }
}
