/*
 * Fetches e-mails from a POP3 or IMAP mailbox, stores their attachments as files and hands them on
 * to intake folders of the data directory. GetSettings fills the fields that every later step
 * reads, so each public entry point calls it first. HandleEmailAccount then overwrites the user
 * name field, and CheckDownloadDirectory sets the temp and archive directories for the account
 * being processed. Per account, files go from the mailbox into a temp folder, an XML/PDF pair may
 * be merged there, and MoveFiles copies them to the target folder and moves the originals to a
 * dated archive. The test path uses the same connect and authenticate helpers with interactivity
 * on and reports to the user instead of the system log.
 */
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitorBL.PDF;
using EinkaufsMonitorBL.Setting;
using SolmeRo.CommonBL.Helper;
using SolmeRo.CommonBL.Services;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Security;
using MimeKit;
using Serilog;
using EmKeys = EinkaufsMonitorBL.Data.HT.EmKeys;

namespace EinkaufsMonitorBL.Transfer.EMail;

/// <summary>
/// Connection settings and directories live in instance fields that each call overwrites, so two
/// runs overlapping on one instance would read each other's values.
/// </summary>
public class EmailService(ISettingsService settingsService, ISysLogService sysLogService,
    IMicrosoftIdentityHandler microsoftIdentityHandler, IUserNotificationService userNotificationService,
    IMandantenService mandantenService) : IEmailService
{
    /// <summary>
    /// Category passed with every _sysLogService entry this class writes.
    /// </summary>
    public const string EMAIL = "EMAIL";

    private readonly ISettingsService      _settingsService      = settingsService;
    private readonly ISysLogService        _sysLogService        = sysLogService;
    private readonly IMicrosoftIdentityHandler _microsoftIdentityHandler = microsoftIdentityHandler;
    private readonly IUserNotificationService _userNotificationService = userNotificationService;
    private readonly IMandantenService _mandantenService = mandantenService;

    /// <summary>
    /// Data directory from settings; intake targets and the archive are built beneath it. An empty
    /// setting yields relative paths resolved against the process working directory.
    /// </summary>
    private string _mainDir = null!;

    private bool _emailActive;
    private string _emailServer = null!;
    private string _emailPort = null!;
    private string _emailUser = null!;
    private string _emailPassword = null!;
    private string _emailProtokol = null!;
    /// <summary>
    /// Selects how the authentication helpers sign in: user/password or Office 365 OAuth2. Any
    /// other value makes them skip authentication altogether.
    /// </summary>
    private string _emailAnmeldeart = null!;
    /// <summary>
    /// User name of the second, delivery-note mailbox; empty means HandleEMail processes only the
    /// invoice mailbox. All other connection values are shared with the first account.
    /// </summary>
    private string _lsEmailUser = null!;

    /// <summary>
    /// Temp folder that downloads land in, set by CheckDownloadDirectory per account; MoveFiles and
    /// the XRechnung merge both scan only its top level.
    /// </summary>
    private string _attachmentDirectory = null!;
    /// <summary>
    /// Dated archive folder set together with the temp folder; MoveFiles moves each original here
    /// after copying it to the target.
    /// </summary>
    private string _archivDirectory = null!;

    /// <summary>
    /// Set on every IMAP download by GetOrCreateProcessedFolder; when it stays null, processed
    /// messages are flagged deleted instead of moved.
    /// </summary>
    private IMailFolder? _processedFolderImap;
    private const string processedFolderName = "EinkaufsMonitor";


    /// <summary>
    /// Reads and checks the settings, then connects with interactive authentication and reports the
    /// first inbox subjects or the error through user notifications. It tests the configured
    /// invoice user only and ignores the active flag, so it runs even while polling is switched
    /// off. Connection failures are reported inside the Check methods, which return false; the
    /// outer catch handles errors from reading settings or clearing tokens.
    /// </summary>
    public async Task TestEmailSettingsAsync()
    {
        try
        {
            _sysLogService.Debug(EMAIL, "Start des EMail-Test.");
            GetSettings();
            // CheckSettings writes the specific reason to the system log; the user only sees this
            // general message.
            if (!CheckSettings())
            {
                await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Die Einstellungen sind nicht vollständig!");
                return;
            }

            // Dropping cached tokens makes an Office 365 account sign in afresh, so the test
            // exercises the current credentials rather than a stored token.
            ClearTokenStores();

            // A protocol value that matches neither constant leaves the method without any test
            // and without a notification.
            if (_emailProtokol == TransferKeys.EmailProtoPop3)
            {
                if (!await CheckPop3Connection())
                {
                    return;
                }
            }

            if (_emailProtokol == TransferKeys.EmailProtoImap)
            {
                if (!await CheckImapConnection())
                {
                    return;
                }
            }
        }
        catch (Exception e)
        {
            await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Bei der Verbindung zum Server ist ein Fehler aufgetreten\n" + ExHelper.GetExtendedMessage("", e));
        }
    }

    /// <summary>
    /// Scheduled entry point that does nothing unless e-mail is switched on. The invoice mailbox is
    /// processed first, then the optional delivery-note mailbox. Any exception that escapes the
    /// first account, for instance from moving files, skips the second and is only logged.
    /// </summary>
    public async Task HandleEMail()
    {
        try
        {
            GetSettings();
            if (!_emailActive)
            {
                return;
            }

            _sysLogService.Debug(EMAIL, "Start des EMail-Download (Rechnungen).");
            // The protocol value doubles as directory suffix, so temp and archive folders differ
            // per protocol.
            await HandleEmailAccount(_emailUser, _emailProtokol, "Belegeingang", true);

            if (!string.IsNullOrEmpty(_lsEmailUser))
            {
                _sysLogService.Debug(EMAIL, "Start des EMail-Download (Lieferscheine).");
                // The LS prefix keeps the delivery-note temp and archive folders apart from the
                // invoice ones, and the XML/PDF merge is not applied for this mailbox.
                await HandleEmailAccount(_lsEmailUser, Path.Combine("LS", _emailProtokol), "LS-Erfassung", false);
            }
        }
        catch (Exception e)
        {
            var msg = ExHelper.GetExtendedMessage("", e);
            _sysLogService.Error(EMAIL, "Fehler bei EMail Abruf.", msg);
        }
    }

    /// <summary>
    /// Processes one mailbox from start to end. Writing emailUser into the shared field is what
    /// makes CheckSettings and the authentication helpers use this account; the field keeps that
    /// value until the next GetSettings.
    /// </summary>
    private async Task HandleEmailAccount(string emailUser, string dirSuffix, string targetDirName, bool doXRechnungMerge)
    {
        _emailUser = emailUser;
        if (!CheckSettings())
        {
            return;
        }

        // Files left in the temp folder from an earlier run are moved to intake before downloading.
        if (!CheckDownloadDirectory(dirSuffix))
        {
            return;
        }

        // The merge below only acts when the temp folder holds exactly two files; without this
        // step, files left from an earlier run would be counted with this run's downloads.
        MoveFiles(targetDirName);

        if (_emailProtokol == TransferKeys.EmailProtoPop3)
        {
            await HandlePop3Mail();
        }

        if (_emailProtokol == TransferKeys.EmailProtoImap)
        {
            await HandleImapMail();
        }

        // Runs before the final move because it works inside the temp folder; the merged PDF
        // replaces the pair there.
        if (doXRechnungMerge)
        {
            HandlePossibleXRechnungen();
        } 

        // This run's downloads reach the target folder here. Download errors are caught in the
        // Handle methods, so whatever was saved is still moved.
        MoveFiles(targetDirName);
    }

    #region  Test-Verbindung

    /// <summary>
    /// Interactive test connection for IMAP that lists up to eleven inbox subjects and tells the
    /// user. Any failure becomes an error notification and false. The client is disposed by the
    /// using declaration without an explicit disconnect.
    /// </summary>
    private async Task<bool> CheckImapConnection()
    {
        using var client = new ImapClient();
        try
        {
            ConnectImap(client);
            await AuthentificationImap(client, true);

            var mailbox = client.Inbox;
            mailbox.Open(FolderAccess.ReadWrite);

            // Fetch(0, -1) asks for summaries of every message in the inbox; only envelopes are
            // read, no bodies.
            var messages = mailbox.Fetch(0, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.Flags | MessageSummaryItems.Size);
            var count = 0;
            var msg = "Die ersten Nachrichten im Posteingang:\n";
            foreach (var message in messages)
            {
                // Counting starts at 1 and the check follows the increment, so the loop stops
                // after the eleventh subject: eleven lines at most.
                msg += $"{++count}: '{message.Envelope.Subject}' \n";
                if (count > 10)
                {
                    break;
                }
            }
            if (count <= 0)
            {
                msg = "Keine Nachrichten im Posteingang.";
            }

            await _userNotificationService.NotifyAsync(NotificationLevel.Info, "Prüfung erfolgreich", msg);
        }
        catch (Exception e)
        {
            await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Bei der Verbindung zum Server ist ein Fehler aufgetreten\n" + ExHelper.GetExtendedMessage("", e));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Interactive test connection for POP3. Unlike the IMAP test, it downloads each complete
    /// message to read its subject, numbering from 0. The break follows index 11, so up to twelve
    /// subjects appear. Failures become an error notification and false.
    /// </summary>
    private async Task<bool> CheckPop3Connection()
    {
        using var client = new Pop3Client();
        try
        {
            ConnectPop3(client);
            await AuthentificationPop3(client, true);

            var msg = "Die ersten Nachrichten im Posteingang:\n";
            for (var index = 0; index < client.Count; index++)
            {
                var message = client.GetMessage(index);
                msg += $"{index}: '{message.Subject}' \n";
                if (index > 10)
                {
                    break;
                }
            }

            // A non-empty inbox keeps the list text; only a count of zero replaces it.
            if (client.Count <= 0)
            {
                msg = "Keine Nachrichten im Posteingang.";
            }

            await _userNotificationService.NotifyAsync(NotificationLevel.Info, "Prüfung erfolgreich", msg);
        }
        catch (Exception e)
        {
            await _userNotificationService.NotifyAsync(NotificationLevel.Error, "Fehler", "Bei der Verbindung zum Server ist ein Fehler aufgetreten\n" + ExHelper.GetExtendedMessage("", e));
            return false;
        }

        return true;
    }
    #endregion

    /// <summary>
    /// Clears the cached OAuth tokens of the e-mail secret store, so the next Office 365
    /// authentication cannot reuse them.
    /// </summary>
    private void ClearTokenStores()
    {
        _microsoftIdentityHandler.ClearTokenCache(TransferKeys.EmailSecretStore);
    }

    #region IMAP

    /// <summary>
    /// Non-interactive IMAP download. Errors are logged, not rethrown, so HandleEmailAccount still
    /// moves the files already saved. The finally block logs out whether or not the download
    /// finished.
    /// </summary>
    private async Task HandleImapMail()
    {
        using var client = new ImapClient();
        try
        {
            ConnectImap(client);

            await AuthentificationImap(client, false);

            DownloadMessagesImap(client);
        }
        catch (Exception e)
        {
            _sysLogService.Error(EMAIL, "Fehler beim IMAP EMail Abruf.", ExHelper.GetExtendedMessage("", e));
        }
        finally
        {
            client.Disconnect(true);
        }
    }

    /// <summary>
    /// Non-interactive POP3 download. Messages marked by DeleteMessage are only removed by the
    /// server when Disconnect(true) sends QUIT in the finally block. If the session ends without
    /// it, the marks are dropped and the messages are fetched again on the next run.
    /// </summary>
    private async Task HandlePop3Mail()
    {
        using var client = new Pop3Client();
        try
        {
            ConnectPop3(client);

            await AuthentificationPop3(client, false);

            DownloadMessagesPop3(client);
        }
        catch (Exception e)
        {
            _sysLogService.Error(EMAIL, "Fehler beim POP3 EMail Abruf.", ExHelper.GetExtendedMessage("", e));
        }
        finally
        {
            client.Disconnect(true);
        }
    }

    /// <summary>
    /// Works in two passes. First every message is fetched and its attachments are written to the
    /// temp folder. Then only the successfully saved messages are moved to the processed folder or
    /// flagged deleted, and finally the inbox is expunged.
    /// </summary>
    private void DownloadMessagesImap(ImapClient client)
    {
        var inbox = client.Inbox;
        inbox.Open(FolderAccess.ReadWrite);

        // Resolves the processed folder before the loop, so all messages of this run get the same
        // move-or-delete treatment.
        GetOrCreateProcessedFolder(client);

        var messages = inbox.Fetch(0, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Size | MessageSummaryItems.Flags);
        var toProcess = new List<UniqueId>();

        // 1) Nachrichten herunterladen und alle Anhänge sichern
        foreach (var summary in messages)
        {
            try
            {
                // When SaveAttachments throws, the UID is not added and the message stays in the
                // inbox for the next run. Files written before the error stay in the temp folder
                // and are moved anyway, so they can arrive again on a later run.
                MimeMessage message = inbox.GetMessage(summary.UniqueId);
                SaveAttachments(message.Attachments);
                toProcess.Add(summary.UniqueId);
            }
            catch (Exception e)
            {
                _sysLogService.Error(EMAIL, "Fehler beim E-Mail Abruf auf dem IMAP-Server.", ExHelper.GetExtendedMessage("", e));
            }
        }

        // 2) Danach wie bisher löschen (wegen möglicher Verbindungsabrüche sinnvoller diese Reihenfolge)
        foreach (var uid in toProcess)
        {
            try
            {
                if (_processedFolderImap != null)
                {
                    inbox.MoveTo(uid, _processedFolderImap);
                    Log.Debug($"IMAP: E-Mail {uid} verschoben nach {processedFolderName}");
                }
                else
                {
                    inbox.AddFlags(uid, MessageFlags.Deleted, true);
                    Log.Debug($"IMAP: E-Mail {uid} gelöscht");
                }
            }
            catch (Exception e)
            {
                _sysLogService.Error(EMAIL, $"Fehler beim Verschieben/Löschen der E-Mail {uid} auf dem IMAP-Server.", ExHelper.GetExtendedMessage("", e));
            }
        }

        // Expunge removes every message in the inbox that carries the deleted flag, including ones
        // flagged before this run.
        inbox.Expunge();
    }

    /// <summary>
    /// POP3 indexes are positions within this session, from 0 to Count - 1. Messages are read from
    /// the highest index down, and the ones saved without error are marked for deletion. Marking
    /// does not shift the indexes, and the server deletes the messages only at QUIT.
    /// </summary>
    private void DownloadMessagesPop3(Pop3Client client)
    {
        var emailCount = client.Count;
        var toProcess = new List<int>();
        for (var index = emailCount - 1; index >= 0; index--)
        {
            try
            {
                var message = client.GetMessage(index);
                SaveAttachments(message.Attachments);
                toProcess.Add(index);
            }
            catch (Exception e)
            {
                _sysLogService.Error(EMAIL, "Fehler beim E-Mail Abruf auf dem POP3-Server.", ExHelper.GetExtendedMessage("", e));
            }
        }

        foreach (var index in toProcess.OrderByDescending(x => x))
        {
            try
            {
                client.DeleteMessage(index);
                Log.Debug($"POP3: E-Mail Index {index} gelöscht");
            }
            catch (Exception e)
            {
                _sysLogService.Error(EMAIL, $"Fehler beim Löschen der E-Mail Index {index} auf dem POP3-Server.", ExHelper.GetExtendedMessage("", e));
            }
        }
    }

    /// <summary>
    /// Looks for the processed folder under the first personal namespace and creates it when the
    /// lookup fails, whether by exception or by a null result; both reach the catch. If the
    /// namespace list is empty or creation fails, the field stays null and downloaded messages are
    /// flagged deleted instead.
    /// </summary>
    private void GetOrCreateProcessedFolder(ImapClient client)
    {
        _processedFolderImap = null;
        try
        {
            _processedFolderImap = client.GetFolder(client.PersonalNamespaces[0])
                .GetSubfolder(processedFolderName);
            if (_processedFolderImap == null)
            {
                throw new ApplicationException("Der Imap-Unterordner EinkaufsMonitor ist nicht verfügbar.");
            }
        }
        catch (Exception)
        {
            if (_processedFolderImap == null)
            {
                try
                {
                    Log.Information("Der Imap-Unterordner EinkaufsMonitor wird angelegt.");
                    // The second argument true asks for a folder that can hold messages rather
                    // than only subfolders.
                    _processedFolderImap = client.GetFolder(client.PersonalNamespaces[0])
                        .Create(processedFolderName, true);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Der Imap-Unterordner EinkaufsMonitor konnte nicht angelegt werden.");
                    _processedFolderImap = null;
                }
            }
        }
    }

    /// <summary>
    /// Supports two sign-in modes: plain user/password, or an Office 365 OAuth2 token from the
    /// identity handler, with useInteractivity passed through. A login name returned by the handler
    /// is written back to the settings, under the same key for IMAP and POP3.
    /// </summary>
    private async Task AuthentificationImap(ImapClient client, bool useInteractivity)
    {
        if (_emailAnmeldeart == TransferKeys.EmailAuthUserPassword)
        {
            client.Authenticate(_emailUser, _emailPassword);
        }

        if (_emailAnmeldeart == TransferKeys.EmailAuthOffice365)
        {
            var (oauth2, loginName) = await _microsoftIdentityHandler.GetOAuth2Async(_emailUser, useInteractivity, TransferKeys.EmailSecretStore);
            if (!string.IsNullOrEmpty(loginName))
            {
                _settingsService.SetValue(TransferKeys.Pop3EmailOAuthUser, loginName);
            }

            client.Authenticate(oauth2);
        }
    }

    /// <summary>
    /// The port string is converted to a 16-bit integer, so "993" becomes 993. A non-numeric value
    /// throws FormatException and anything above 32767 throws OverflowException; the callers catch
    /// both. SecureSocketOptions.Auto lets MailKit choose SSL or STARTTLS from the port and the
    /// server.
    /// </summary>
    private void ConnectImap(ImapClient client)
    {
        client.Connect(_emailServer, Convert.ToInt16(_emailPort), SecureSocketOptions.Auto);
    }
    #endregion

    #region POP3

    /// <summary>
    /// Uses the same port conversion and TLS choice as the IMAP connect.
    /// </summary>
    private void ConnectPop3(Pop3Client client)
    {
        client.Connect(_emailServer, Convert.ToInt16(_emailPort), SecureSocketOptions.Auto);
    }

    /// <summary>
    /// Mirrors AuthentificationImap for POP3, including the settings key for the returned login
    /// name.
    /// </summary>
    private async Task AuthentificationPop3(Pop3Client client, bool useInteractivity)
    {
        if (_emailAnmeldeart == TransferKeys.EmailAuthUserPassword)
        {
            client.Authenticate(_emailUser, _emailPassword);
        }

        if (_emailAnmeldeart == TransferKeys.EmailAuthOffice365)
        {
            var (oauth2, emailUser) = await _microsoftIdentityHandler.GetOAuth2Async(_emailUser, useInteractivity, TransferKeys.EmailSecretStore);
            if (!string.IsNullOrEmpty(emailUser))
            {
                _settingsService.SetValue(TransferKeys.Pop3EmailOAuthUser, emailUser);
            }

            client.Authenticate(oauth2);
        }
    }

    #endregion POP3

    /// <summary>
    /// Embeds an XML invoice into the accompanying PDF as an attachment named xrechnung.xml. It
    /// acts only when the temp folder holds exactly two files, one .xml and one .pdf, whatever
    /// messages they came from. For example, a.pdf plus a.xml becomes a.pdf with the XML inside and
    /// no separate XML file, while two PDFs, or three files, are left as they are. Errors are
    /// logged with their message only.
    /// </summary>
    private void HandlePossibleXRechnungen()
    {
        try
        {
            if (string.IsNullOrEmpty(_attachmentDirectory) || !Directory.Exists(_attachmentDirectory))
            {
                return;
            }

            var files = Directory.EnumerateFiles(_attachmentDirectory, "*", SearchOption.TopDirectoryOnly).ToList();
            if (files.Count != 2)
            {
                return;
            }

            var xmlFile = files.FirstOrDefault(f => Path.GetExtension(f).Equals(".xml", StringComparison.OrdinalIgnoreCase));
            var pdfFile = files.FirstOrDefault(f => Path.GetExtension(f).Equals(".pdf", StringComparison.OrdinalIgnoreCase));
            if (xmlFile != null && pdfFile != null)
            {
                Stream? resultStream = null;
                // The using block closes both source files before they are deleted below.
                using (var xmlFileStream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read))
                using (var pdfFileStream = new FileStream(pdfFile, FileMode.Open, FileAccess.Read))
                {
                    resultStream = PdfFromBeleg.AddAttachmentToPdf(pdfFileStream, xmlFileStream, "xrechnung.xml");
                }

                if (resultStream != null)
                {
                    // Both sources are deleted and the PDF path is recreated from resultStream, so
                    // the merged file keeps the PDF's name.
                    FileEx.Delete(xmlFile);
                    FileEx.Delete(pdfFile);

                    var fileName = pdfFile;
                    using var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                    // Rewinds the result so the copy starts at its first byte, whatever position
                    // it was left at.
                    resultStream.Seek(0, SeekOrigin.Begin);
                    resultStream.CopyTo(fileStream);
                    _sysLogService.Debug(EMAIL, "XRechnung PDF " + Path.GetFileName(fileName) + " erstellt.");
                }
                else
                {
                    _sysLogService.Error(EMAIL, "Fehler beim Erstellen der XRechnung PDF.");
                }
            }
        }
        catch (Exception e)
        {
            _sysLogService.Error(EMAIL, "Fehler beim überprüfen auf XRechnung und PDF Daten.", e.Message);
        }
    }

    #region Speicher Anhänge

    /// <summary>
    /// Writes attachments into the current temp folder, descending into multiparts and embedded
    /// messages. Exceptions from HandleMimePart and HandleMessagePart propagate and end the walk
    /// for this message, so the download methods leave that message on the server.
    /// </summary>
    private void SaveAttachments(IEnumerable<MimeEntity> attachments)
    {
        string downloadDir = _attachmentDirectory;
        foreach (var attachment in attachments)
        {
            if (attachment is MimePart mimePart)
            {
                HandleMimePart(mimePart, downloadDir);
            }
            else if (attachment is Multipart multipart)
            {
                SaveAttachments(multipart.OfType<MimeEntity>());
            }
            else if (attachment is MessagePart messagePart)
            {
                HandleMessagePart(messagePart);
            }
            else if (attachment is TextPart textPart)
            {
                HandleTextPart(textPart, downloadDir);
            }
            else
            {
                string attachmentType    = attachment?.GetType()?.Name ?? "null";
                string attachmentContent = attachment?.ContentType?.ToString() ?? "unknown";
                _sysLogService.Debug(EMAIL, "Unbekannter Anhang-Typ wird ignoriert: " + attachmentType + ", ContentType: " + attachmentContent);
            }
        }
    }

    /// <summary>
    /// Skips parts that have neither a file name nor attachment disposition, such as inline bodies.
    /// Invalid characters become underscores, and a number is added until the name is free:
    /// "Rechnung 3/24.pdf" becomes "Rechnung 3_24.pdf", then "Rechnung 3_24_1.pdf", then "Rechnung
    /// 3_24_2.pdf". Unlike SanitizeFileName, the length is not limited here. Errors are logged and
    /// rethrown.
    /// </summary>
    private void HandleMimePart(MimePart part, string directory)
    {
        if (string.IsNullOrEmpty(part.FileName) && !part.IsAttachment)
        {
            return;
        }

        try
        {
            string fileName = part.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                // Generiere einen Dateinamen basierend auf dem MIME-Typ, wenn kein Dateiname vorhanden ist
                string extension = GetFileExtensionFromMimeType(part.ContentType.MimeType);
                // A missing name gets a GUID-based one, so such parts never collide:
                // application/pdf yields attachment_<32 hex digits>.pdf.
                fileName = $"attachment_{Guid.NewGuid():N}.{extension}";
            }

            // Bereinige den Dateinamen für ungültige Zeichen
            foreach (char c in new[] { ',', '/', '\\', '*', '+', '?', '%', '&', '#', '|', '<', '>', '^', '°', ':', ';', '\"', })
            {
                fileName = fileName.Replace(c, '_');
            }

            string attachmentPath = Path.Combine(directory, fileName);

            // Stelle sicher, dass der Dateiname einzigartig ist
            int counter          = 1;
            string origfileName  = fileName;
            while (File.Exists(attachmentPath))
            {
                // Built from the original name each time, so suffixes do not pile up as _1_2.
                string uniqueFileName = $"{Path.GetFileNameWithoutExtension(origfileName)}_{counter}{Path.GetExtension(origfileName)}";
                attachmentPath = Path.Combine(directory, uniqueFileName);
                counter++;
            }

            using (var stream = File.Create(attachmentPath))
            {
                // DecodeTo undoes the transfer encoding, such as base64, so the file holds the
                // original bytes.
                part.Content.DecodeTo(stream);
            }

            _sysLogService.Debug(EMAIL, $"Datei {Path.GetFileName(attachmentPath)} aus E-Mail gespeichert (ContentType: {part.ContentType.MimeType}).");
        }
        catch (Exception e)
        {
            _sysLogService.Error(EMAIL, "Fehler beim Speichern der Datei: " + (part.FileName ?? "unknown"), ExHelper.GetExtendedMessage("", e));
            throw;
        }
    }

    /// <summary>
    /// Handles an e-mail attached to an e-mail. Its own attachments are saved first through
    /// SaveAttachments, then the whole message is written as an .eml file named after its subject.
    /// A message without a subject is not written as .eml, though its attachments still are. Errors
    /// while writing are logged and rethrown.
    /// </summary>
    private void HandleMessagePart(MessagePart messagePart)
    {
            // Behandle eingebettete E-Mails
            if (messagePart.Message != null && messagePart.Message.Attachments != null && messagePart.Message.Attachments.Any())
            {
                SaveAttachments(messagePart.Message.Attachments);
            }

            // Eingebettete E-Mail als .eml-Datei speichern
            if (messagePart.Message != null && !string.IsNullOrEmpty(messagePart.Message.Subject))
            {
                try
                {
                    // The subject is sanitized and cut to 100 characters before the prefix and
                    // .eml are added, so the extension survives the cut. Duplicates become
                    // embedded_message_<subject>_1.eml, then _2, and so on.
                    string emlFilename = "embedded_message_" + SanitizeFileName(messagePart.Message.Subject) + ".eml";
                    string emlPath     = Path.Combine(_attachmentDirectory, emlFilename);

                    // Stelle sicher, dass der Dateiname einzigartig ist
                    int counter = 1;
                    while (File.Exists(emlPath))
                    {
                        emlFilename = $"embedded_message_{SanitizeFileName(messagePart.Message.Subject)}_{counter}.eml";
                        emlPath = Path.Combine(_attachmentDirectory, emlFilename);
                        counter++;
                    }

                    using (var stream = File.Create(emlPath))
                    {
                        messagePart.Message.WriteTo(stream);
                    }

                    Log.Information("Eingebettete E-Mail gespeichert: " + emlFilename);
                }
                catch (Exception)
                {
                    _sysLogService.Error(EMAIL, "Fehler beim Speichern einer eingebetteten E-Mail");
                    throw;
                }
            }
    }

    private void HandleTextPart(TextPart textPart, string directory)
    {
        // Behandle Text-Anhänge (markiert als "attachment")
        if (!textPart.IsAttachment)
        {
            return;
        }

        try
        {
            string fileName = textPart.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                // Generiere einen sinnvollen Dateinamen basierend auf dem Inhaltstyp
                string extension = textPart.ContentType.MimeType == "text/plain" ? "txt" : textPart.ContentType.MimeType == "text/csv" ? "csv" : textPart.ContentType.MimeType == "text/html" ? "html" : "txt";
                fileName = $"text_attachment_{Guid.NewGuid():N}.{extension}";
            }

            // Bereinige den Dateinamen für ungültige Zeichen
            fileName = SanitizeFileName(fileName);

            string filePath = Path.Combine(directory, fileName);

            // Stelle sicher, dass der Dateiname einzigartig ist
            int counter      = 1;
            while (File.Exists(filePath))
            {
                filePath = Path.Combine(directory, $"{Path.GetFileNameWithoutExtension(fileName)}_{counter}{Path.GetExtension(fileName)}");
                counter++;
            }

            File.WriteAllText(filePath, textPart.Text);

            _sysLogService.Debug(EMAIL, "Text-Anhang gespeichert: " + Path.GetFileName(filePath));
        }
        catch (Exception e)
        {
            _sysLogService.Error(EMAIL, "Fehler beim Speichern des Text-Anhangs: " + (textPart.FileName ?? "unknown"), ExHelper.GetExtendedMessage("", e));
        }
    }

    /// <summary>
    /// Maps a MIME type to an extension, ignoring case: "APPLICATION/PDF" gives "pdf", and a type
    /// not listed, such as "image/webp", gives "bin". The table is rebuilt on each call.
    /// </summary>
    private string GetFileExtensionFromMimeType(string mimeType)
    {
        // Mapping von MIME-Typen zu Dateierweiterungen
        var mimeToExtension = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "application/pdf", "pdf" },
            { "application/zip", "zip" },
            { "application/x-zip-compressed", "zip" },
            { "application/msword", "doc" },
            { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "docx" },
            { "application/vnd.ms-excel", "xls" },
            { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "xlsx" },
            { "application/vnd.ms-powerpoint", "ppt" },
            { "application/vnd.openxmlformats-officedocument.presentationml.presentation", "pptx" },
            { "text/plain", "txt" },
            { "text/csv", "csv" },
            { "text/html", "html" },
            { "text/xml", "xml" },
            { "application/xml", "xml" },
            { "image/jpeg", "jpg" },
            { "image/png", "png" },
            { "image/gif", "gif" },
            { "image/bmp", "bmp" },
            { "image/tiff", "tiff" },
            { "application/json", "json" },
            { "application/rtf", "rtf" }
        };

        return mimeToExtension.TryGetValue(mimeType, out string? extension) ? extension : "bin";
    }

    /// <summary>
    /// Replaces characters from the same set as HandleMimePart with underscores and keeps at most
    /// the first 100 characters; null or empty input is returned unchanged. A name longer than 100
    /// characters loses its end, extension included.
    /// </summary>
    private string SanitizeFileName(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            return fileName;

        // Ersetze ungültige Dateisystemzeichen
        foreach (char c in new[] { ',', '/', '\\', '*', '+', '?', '%', '&', '#', '|', '<', '>', '^', '°', ':', ';', '\"', })
        {
            fileName = fileName.Replace(c, '_');
        }

        // Begrenze Dateinamen-Länge auf 100 Zeichen
        if (fileName.Length > 100)
        {
            fileName = fileName.Substring(0, 100);
        }

        return fileName;
    }

    #endregion

    /// <summary>
    /// Sets both per-account directories: the temp folder, and an archive folder under the data
    /// directory named by today's local date in yyyyMMdd form. Returns false after logging when
    /// either cannot be created, which makes HandleEmailAccount skip the account. It must run
    /// before MoveFiles, which reads both fields.
    /// </summary>
    private bool CheckDownloadDirectory(string dirSuffix)
    {
        try
        {
            // Temp folder under the system temp path, per suffix; leftovers are moved to intake
            // by the caller at the start of every run.
            _attachmentDirectory = Path.Combine(Path.GetTempPath(), "SolmeRo", "Einkausfsmonitor", "EMail", dirSuffix);
            FileEx.EnsureDirectoryExists(_attachmentDirectory);

            _archivDirectory = Path.Combine(_mainDir, "Transfer", dirSuffix, "Download", DateTime.Now.ToString("yyyyMMdd"));
            FileEx.EnsureDirectoryExists(_archivDirectory);

            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim überprüfen/anlegen der E-Mail Download Verzeichnisse");
            return false;
        }
    }

    /// <summary>
    /// Copies each top-level temp file into the target folder under the data directory, renaming on
    /// clashes, then moves the original into the archive, where a file of the same name is
    /// overwritten. For example, with a.pdf already in the target, the copy becomes a_1.pdf while
    /// the archive gets a.pdf. The info log lists the original names and shows the current mandant
    /// id in brackets when one is set.
    /// </summary>
    private void MoveFiles(string targetDirName)
    {
        if (string.IsNullOrEmpty(_attachmentDirectory) || !Directory.Exists(_attachmentDirectory))
        {
            return;
        }

        var targetFileDirectory = Path.Combine(_mainDir, targetDirName);
        FileEx.EnsureDirectoryExists(targetFileDirectory);

        // Rechnungen direkt im Verzeichnis suchen
        var files = Directory.EnumerateFiles(_attachmentDirectory, "*", SearchOption.TopDirectoryOnly);

        var count         = 0;
        var attachedFiles = new List<string>();
        foreach (var file in files)
        {
            var fileName        = Path.GetFileName(file);
            var rechnungsName   = Path.Combine(targetFileDirectory, fileName);
            var archivRechnungs = Path.Combine(_archivDirectory, fileName);

            var counter = 1;
            while (File.Exists(rechnungsName))
            {
                rechnungsName = Path.Combine(targetFileDirectory, $"{Path.GetFileNameWithoutExtension(fileName)}_{counter}{Path.GetExtension(fileName)}");
                counter++;
            }

            count++;
            attachedFiles.Add(fileName);

            // Copy comes before move. If the copy throws, the exception leaves MoveFiles with the
            // original still in the temp folder, where the next run picks it up.
            FileEx.Copy(file, rechnungsName, true);
            FileEx.Move(file, archivRechnungs, true);
        }

        if (count > 0)
        {
            var mandantenId = _mandantenService.CurrentMandant?.MandantenId;
            var info = string.IsNullOrEmpty(mandantenId) ? string.Empty : "[" + mandantenId + "] ";
            _sysLogService.Info(EMAIL, $"{info}Es wurden {count} Dateien per EMail empfangen und in {targetDirName} verschoben.", string.Join(";", attachedFiles));
        }
    }

    /// <summary>
    /// Checks in a fixed order and logs only the first missing value. The password is required only
    /// for user/password sign-in, and protocol and sign-in mode are not checked. A port is only
    /// rejected when empty or "NaN", so text like "abc" passes here and fails later at connect.
    /// </summary>
    private bool CheckSettings()
    {
        if (string.IsNullOrEmpty(_emailServer))
        {
            _sysLogService.Error(EMAIL, "Kein Server eingegeben!");
            return false;
        }

        if (string.IsNullOrEmpty(_emailPort) || _emailPort.Equals("NaN"))
        {
            _sysLogService.Error(EMAIL, "Kein EMail-Port eingegeben!");
            return false;
        }

        if (string.IsNullOrEmpty(_emailUser))
        {
            _sysLogService.Error(EMAIL, "Kein EMail-Benutzername eingegeben!");
            return false;
        }

        if (string.IsNullOrEmpty(_emailPassword) && _emailAnmeldeart == TransferKeys.EmailAuthUserPassword)
        {
            _sysLogService.Error(EMAIL, "Kein EMail-Passwort eingegeben!");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Loads every setting into the fields; it must run before CheckSettings and the connect
    /// helpers, which otherwise see the initial null fields. Missing values become empty strings,
    /// and the stored password is decoded via PasswordHelper before use.
    /// </summary>
    private void GetSettings()
    {
        _mainDir = _settingsService.GetValue(EmKeys.DatenVerzeichnis, "");

        _emailActive = _settingsService.GetBoolValue(TransferKeys.Pop3EmailActive);
        _emailServer = _settingsService.GetValue(TransferKeys.Pop3EmailServer, "");
        _emailPort = _settingsService.GetValue(TransferKeys.Pop3EmailPort, "");
        _emailUser = _settingsService.GetValue(TransferKeys.Pop3EmailUser, "");
        _emailAnmeldeart = _settingsService.GetValue(TransferKeys.EmailAuth, "");
        _emailProtokol = _settingsService.GetValue(TransferKeys.EmailProtokoll, "");
        _emailPassword = PasswordHelper.Decode(_settingsService.GetValue(TransferKeys.Pop3EmailPassword, ""));

        _lsEmailUser = _settingsService.GetValue(TransferKeys.LsEmailUser, "");
    }
}
