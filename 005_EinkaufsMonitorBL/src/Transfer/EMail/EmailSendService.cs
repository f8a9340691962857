/*
 * Sends e-mail through MailKit's SMTP client, using connection and login values that are read
 * again from the settings service on every send or test. The keys that pick which settings are
 * read can be swapped with SetSettingsKeys, and each send fills the shared _smtp fields through
 * GetSettings, validates them with CheckSettings and then builds, authenticates and sends the
 * message in SendEmailInternalAsync. All four public send overloads pass through to that one
 * method, which logs failures to the system log and reports only true or false.
 * TestSmtpSettingsAsync runs the same path with interactive OAuth allowed and turns the outcome
 * into a user notification.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using SolmeRo.CommonBL.Services;
using MailKit;
using SolmeRo.CommonBL.Helper;
using EinkaufsMonitorBL.Setting;

namespace EinkaufsMonitorBL.Transfer.EMail
{
    /// <summary>
    /// Service für den Versand von E-Mails mit Unterstützung für SMTP.
    /// </summary>
    /// <remarks>
    /// Konstruktor
    /// </remarks>
    public class EmailSendService(ISettingsService settingsService, IMicrosoftIdentityHandler microsoftIdentityHandler, ISysLogService sysLogService, IUserNotificationService userNotificationService) : IEmailSendService
    {

        /// <summary>
        /// Log-Kategorie für den E-Mail-Versand.
        /// </summary>
        public const string EMAIL_SEND = "EMAIL_SEND";

        private readonly ISettingsService _settingsService = settingsService;
        private readonly IMicrosoftIdentityHandler _microsoftIdentityHandler = microsoftIdentityHandler;
        private readonly ISysLogService _sysLogService = sysLogService;
        private readonly IUserNotificationService _userNotificationService = userNotificationService;

        /// <summary>
        /// The connection values are filled only by GetSettings and then read by CheckSettings and
        /// SendEmailInternalAsync, so GetSettings must run before either of them in every call
        /// path.
        /// </summary>
        private string? _smtpServer;
        private int _smtpPort;
        private string? _smtpUser;
        private string? _smtpPassword;
        private string? _smtpFromAddress;
        private string? _smtpAuth;
        /// <summary>
        /// Selects which setting names GetSettings reads; Default returns a new instance built from
        /// MailNotificationKeys each time it is read.
        /// </summary>
        private EmailSettingsKeys _settingsKeys = EmailSettingsKeys.Default;

        /// <summary>
        /// Setzt die Konfigurationsschlüssel für Email-Einstellungen.
        /// Ermöglicht die Verwendung unterschiedlicher Einstellungen pro Anwendungsfall.
        /// </summary>
        /// <param name="keys">Die zu verwendenden Einstellungsschlüssel</param>
        public void SetSettingsKeys(EmailSettingsKeys keys)
        {
            // A null argument throws ArgumentNullException; otherwise the new keys take effect on
            // the next send or test, because GetSettings reads through _settingsKeys on every
            // call.
            _settingsKeys = keys ?? throw new ArgumentNullException(nameof(keys));
        }


        /// <summary>
        /// Sendet eine Testmail mit den aktuellen/eingegebenen SMTP-Einstellungen an den eingegebenen SMTP-Benutzer.
        /// </summary>
        public async Task TestSmtpSettingsAsync()
        {
            try
            {
                // Reloads the values so the test uses whatever the settings service returns right
                // now; the specific reason for a failed check has already gone to the system log
                // by the time the generic notification below is shown.
                GetSettings();
                if (!CheckSettings())
                {
                    await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Die SMTP-Einstellungen sind nicht vollständig!");
                    return;
                }

                // Cache löschen, um sicherzustellen, dass bei einem Test der Authentifizierungs-Dialog erscheint.
                _microsoftIdentityHandler.ClearTokenCache(_settingsKeys.OAuthStorageKey);

                // The test mail is addressed to the configured SMTP user, and allowInteractive
                // true lets the Office365 path ask for a sign-in, which the cache clearing above
                // forces.
                bool result = await SendEmailAsync(_smtpUser!, "Test E-Mail - EinkaufsMonitor", $"Dies ist eine Test-E-Mail vom EinkaufsMonitor.\n\nZeitpunkt: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nAbsender: {_smtpFromAddress}\nAuthentifizierung: {_smtpAuth}", attachmentPaths: null, allowInteractive: true);
                // False covers every failure inside SendEmailInternalAsync, because that method
                // catches and logs its own exceptions instead of throwing them.
                if (result)
                {
                    await _userNotificationService.NotifyAsync(NotificationLevel.Info, "Erfolg", "Test-E-Mail wurde erfolgreich versendet!");
                }
                else
                {
                    await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Test-E-Mail konnte nicht versendet werden! Bitte prüfen Sie die Einstellungen und das System-Log.");
                }
            }
            catch (Exception ex)
            {
                // Catches errors thrown outside the send itself, such as from GetSettings,
                // ClearTokenCache or a notification call.
                await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Fehler beim Test der SMTP-Einstellungen:\n" + ExHelper.GetExtendedMessage("", ex));
            }
        }

        /// <summary>
        /// Sendet eine E-Mail mit optionalen Anhängen.
        /// </summary>
        /// <param name="to">Empfänger-E-Mail-Adresse</param>
        /// <param name="subject">Betreff der E-Mail</param>
        /// <param name="body">Nachrichteninhalt</param>
        /// <param name="attachmentPaths">Optionale Liste von Dateipfaden für Anhänge</param>
        /// <returns>True wenn erfolgreich, False bei Fehler</returns>
        public async Task<bool> SendEmailAsync(string to, string subject, string body, IEnumerable<string>? attachmentPaths = null, bool allowInteractive = false)
        {
            // Each of the four public overloads only fixes the cc value and the isHtml flag; here
            // that means plain text with no CC.
            return await SendEmailInternalAsync(to, null, subject, body, attachmentPaths, false, allowInteractive);
        }

        /// <summary>
        /// Sendet eine E-Mail mit optionalem CC-Empfänger und Anhängen.
        /// </summary>
        /// <param name="to">Empfänger-E-Mail-Adresse</param>
        /// <param name="cc">CC-Empfänger-E-Mail-Adresse (optional)</param>
        /// <param name="subject">Betreff der E-Mail</param>
        /// <param name="body">Nachrichteninhalt</param>
        /// <param name="attachmentPaths">Optionale Liste von Dateipfaden für Anhänge</param>
        /// <returns>True wenn erfolgreich, False bei Fehler</returns>
        public async Task<bool> SendEmailAsync(string to, string? cc, string subject, string body, IEnumerable<string>? attachmentPaths = null, bool allowInteractive = false)
        {
            // Plain text with an optional CC; a null or empty cc adds no CC recipient.
            return await SendEmailInternalAsync(to, cc, subject, body, attachmentPaths, false, allowInteractive);
        }

        /// <summary>
        /// Sendet eine HTML-E-Mail mit optionalen Anhängen.
        /// </summary>
        /// <param name="to">Empfänger-E-Mail-Adresse</param>
        /// <param name="subject">Betreff der E-Mail</param>
        /// <param name="htmlBody">HTML-Nachrichteninhalt</param>
        /// <param name="attachmentPaths">Optionale Liste von Dateipfaden für Anhänge</param>
        /// <returns>True wenn erfolgreich, False bei Fehler</returns>
        public async Task<bool> SendHtmlEmailAsync(string to, string subject, string htmlBody, IEnumerable<string>? attachmentPaths = null, bool allowInteractive = false)
        {
            // HTML body with no CC.
            return await SendEmailInternalAsync(to, null, subject, htmlBody, attachmentPaths, true, allowInteractive);
        }

        /// <summary>
        /// Sendet eine HTML-E-Mail mit optionalem CC-Empfänger und Anhängen.
        /// </summary>
        /// <param name="to">Empfänger-E-Mail-Adresse</param>
        /// <param name="cc">CC-Empfänger-E-Mail-Adresse (optional)</param>
        /// <param name="subject">Betreff der E-Mail</param>
        /// <param name="htmlBody">HTML-Nachrichteninhalt</param>
        /// <param name="attachmentPaths">Optionale Liste von Dateipfaden für Anhänge</param>
        /// <returns>True wenn erfolgreich, False bei Fehler</returns>
        public async Task<bool> SendHtmlEmailAsync(string to, string? cc, string subject, string htmlBody, IEnumerable<string>? attachmentPaths = null, bool allowInteractive = false)
        {
            // HTML body with an optional CC.
            return await SendEmailInternalAsync(to, cc, subject, htmlBody, attachmentPaths, true, allowInteractive);
        }

        /// <summary>
        /// Reloads and checks the settings, builds the MIME message, connects with STARTTLS,
        /// authenticates by the configured method, sends and disconnects. Every failure, including
        /// an exception, becomes false.
        /// </summary>
        private async Task<bool> SendEmailInternalAsync(string to, string? cc, string subject, string body, IEnumerable<string>? attachmentPaths, bool isHtml, bool allowInteractive = false)
        {
            try
            {              
                // Settings are read again on each send, so changes to stored values or to the keys
                // apply without creating a new service.
                GetSettings();
                if (!CheckSettings())
                {
                    return false;
                }

                var message = new MimeMessage();
                // Addresses are added without a display name.
                message.From.Add(new MailboxAddress("", _smtpFromAddress));
                message.To.Add(new MailboxAddress("", to));
                
                if (!string.IsNullOrEmpty(cc))
                {
                    message.Cc.Add(new MailboxAddress("", cc));
                }

                message.Subject = subject;

                var builder = new BodyBuilder();
                // Only one body part is set, so the message is either plain text or HTML, never
                // both.
                if (isHtml)
                {
                    builder.HtmlBody = body;
                }
                else
                {
                    builder.TextBody = body;
                }

                if (attachmentPaths != null)
                {
                    foreach (var path in attachmentPaths)
                    {
                        // Paths that do not exist are skipped without a log entry, and the mail is
                        // still sent without them.
                        if (File.Exists(path))
                        {
                            builder.Attachments.Add(path);
                        }
                    }
                }

                message.Body = builder.ToMessageBody();

                // The using declaration disposes the client at the end of the method, including
                // after an early return false or an exception.
                using var client = new SmtpClient();
                // STARTTLS is always requested, whatever the port; the port falls back to 587 when
                // the stored value does not parse.
                await client.ConnectAsync(_smtpServer, _smtpPort, SecureSocketOptions.StartTls);

                // Because GetSettings replaces an empty method with Office365, the final else only
                // sees a non-empty value that matches neither constant.
                if (_smtpAuth == TransferKeys.EmailAuthUserPassword)
                {
                    await client.AuthenticateAsync(_smtpUser, _smtpPassword);
                    _sysLogService.Debug(EMAIL_SEND, "SMTP-Authentifizierung mit Benutzer/Passwort erfolgreich.");
                }
                else if (_smtpAuth == TransferKeys.EmailAuthOffice365)
                {
                    // The token is requested for the SMTP user and cached under OAuthStorageKey;
                    // the second value of the returned tuple is not used.
                    var (oauth2, _) = await _microsoftIdentityHandler.GetOAuth2Async(_smtpUser!, allowInteractive, _settingsKeys.OAuthStorageKey);
                    // With no token, the mail is not sent; the log text depends on whether an
                    // interactive sign-in was allowed, and the client is only disposed, not
                    // disconnected.
                    if (oauth2 == null)
                    {
                        if (allowInteractive)
                        {
                            _sysLogService.Error(EMAIL_SEND, "OAuth2-Token konnte nicht abgerufen werden. Möglicherweise ist eine erneute Anmeldung erforderlich.");
                        }
                        else
                        {
                            _sysLogService.Error(EMAIL_SEND, "OAuth2-Token nicht verfügbar und interaktive Anmeldung deaktiviert. Überprüfen Sie die gespeicherten Anmeldedaten.");
                        }
                        return false;
                    }
                    await client.AuthenticateAsync(oauth2);
                    _sysLogService.Debug(EMAIL_SEND, $"SMTP-Authentifizierung mit Office365-OAuth2 erfolgreich (Interaktiv: {allowInteractive}).");
                }
                else
                {
                    _sysLogService.Error(EMAIL_SEND, "Unbekannte SMTP-Authentifizierungsmethode: " + _smtpAuth);
                    return false;
                }

                await client.SendAsync(message);
                // Passing true sends QUIT before the connection closes.
                await client.DisconnectAsync(true);

                _sysLogService.Info(EMAIL_SEND, $"E-Mail erfolgreich versendet an {to}. Betreff: {subject} (HTML: {isHtml})");
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from connecting, authenticating or sending are logged with their
                // extended message, so callers only ever see the bool.
                _sysLogService.Error(EMAIL_SEND, "Fehler beim E-Mail-Versand", ExHelper.GetExtendedMessage("", ex));
                return false;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, logging one specific message. The
        /// port must be in 1 to 65535, the user may be empty only with Office365, and a password is
        /// required only for user/password login.
        /// </summary>
        private bool CheckSettings()
        {
            if (string.IsNullOrEmpty(_smtpServer))
            {
                _sysLogService.Error(EMAIL_SEND, "Kein SMTP-Server eingegeben!");
                return false;
            }
            // For example, a stored "0" parses to 0 and is rejected here, while "99999" parses and
            // fails the upper bound; a non-numeric value never reaches this check because
            // GetSettings has already replaced it with 587.
            if (_smtpPort <= 0 || _smtpPort > 65535)
            {
                _sysLogService.Error(EMAIL_SEND, "Ungültiger SMTP-Port!");
                return false;
            }
            if (string.IsNullOrEmpty(_smtpUser) && _smtpAuth != TransferKeys.EmailAuthOffice365)
            {
                _sysLogService.Error(EMAIL_SEND, "Kein SMTP-Benutzername eingegeben!");
                return false;
            }
            if (string.IsNullOrEmpty(_smtpFromAddress))
            {
                _sysLogService.Error(EMAIL_SEND, "Keine Absender-E-Mail-Adresse eingegeben!");
                return false;
            }
            if (string.IsNullOrEmpty(_smtpAuth))
            {
                _sysLogService.Error(EMAIL_SEND, "Keine SMTP-Authentifizierungsmethode ausgewählt!");
                return false;
            }
            if (_smtpAuth == TransferKeys.EmailAuthUserPassword && string.IsNullOrEmpty(_smtpPassword))
            {
                _sysLogService.Error(EMAIL_SEND, "Kein SMTP-Passwort eingegeben! Bei Benutzer/Passwort-Authentifizierung ist ein Passwort erforderlich.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every value is read with an empty-string default, so a missing setting becomes "" and is
        /// caught later by CheckSettings.
        /// </summary>
        private void GetSettings()
        {
            _smtpServer = _settingsService.GetValue(_settingsKeys.SmtpServer, "");
            // TryParse fails on empty, non-numeric or out-of-int-range text, and each of these
            // becomes 587; for example, "abc" gives 587 and "25" gives 25.
            if (!int.TryParse(_settingsService.GetValue(_settingsKeys.SmtpPort, ""), out _smtpPort))
            {
                _smtpPort = 587;
            }
            _smtpUser = _settingsService.GetValue(_settingsKeys.SmtpUser, "");
            // The stored password is passed through PasswordHelper.Decode before it is used for
            // login.
            _smtpPassword = PasswordHelper.Decode(_settingsService.GetValue(_settingsKeys.SmtpPassword, ""));
            _smtpFromAddress = _settingsService.GetValue(_settingsKeys.SmtpFromAddress, "");
            _smtpAuth = _settingsService.GetValue(_settingsKeys.SmtpAuth, "");
            // An unset method defaults to Office365 OAuth2, so user/password login is used only
            // when it is stored explicitly.
            if (string.IsNullOrEmpty(_smtpAuth))
            {
                _smtpAuth = TransferKeys.EmailAuthOffice365;
            }
        }
    }
}
