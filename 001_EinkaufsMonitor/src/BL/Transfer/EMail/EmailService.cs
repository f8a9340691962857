/*
 * Fetches mail over POP3 or IMAP and turns its attachments into files in the application's receipt
 * input folder. GetSettings fills the connection fields and CheckSettings validates them.
 * CheckDownloadDirectory then sets the temporary attachment folder and the dated archive folder,
 * and a protocol handler logs in with a password or an OAuth2 token and writes each message's
 * attachments into the attachment folder. HandleAllDownloadedFiles then runs on the whole folder:
 * it may merge a lone XML and PDF pair, and it copies every file into the input folder and moves
 * it into the archive. TestEmailSettingsAsync shares the same connect and login steps but only
 * lists inbox subjects in a dialog.
 */
using EinkaufsMonitor.BL.Data.KWP.Settings;
using SolmeRo.Common;
using SolmeRo.Common.Data;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.Misc;
using SolmeRo.Common.SysLog;
using SolmeRo.Common.Views;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Security;
using MimeKit;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static EinkaufsMonitor.Setting.TransferKeys;


namespace EinkaufsMonitor.BL.Transfer.EMail;

/// <summary>
///  Mail Service
/// </summary>


public class EmailService : IEmailService
{
    /// <summary>
    /// Category passed as the first argument of every system log entry written by this service.
    /// </summary>
    public const string EMAIL = nameof(EMAIL);


    private readonly ISettingsService _settingsService;
    private readonly ISysLogService _sysLogService;
    private readonly IMicrosoftIdentityHandler _microsoftIdentityHandler;
    private readonly IGoogleIdentityHandler _googleIdentityHandler;

    /// <summary>
    /// Root data directory from the settings; MoveFiles puts files into its Belegeingang subfolder,
    /// and CheckDownloadDirectory builds the archive path under it.
    /// </summary>
    string _mainDir;
    private bool _emailActive;
    private string _emailServer;
    /// <summary>
    /// Kept as text from the settings; it is only turned into a number by Convert.ToInt16 at
    /// connect time.
    /// </summary>
    private string _emailPort;
    private string _emailUser;
    /// <summary>
    /// Holds the value already passed through PasswordHelper.Decode in GetSettings.
    /// </summary>
    private string _emailPassword;

    /// <summary>
    /// Compared with the TransferKeys protocol constants; a value matching neither POP3 nor IMAP
    /// makes both public methods skip the server entirely.
    /// </summary>
    string _emailProtokol;
    string _emailAnmeldeart;

    /// <summary>
    /// Stays empty until CheckDownloadDirectory runs; HandlePossibleXRechnungen and MoveFiles
    /// return early while it is empty or missing.
    /// </summary>
    string _attachmentDirectory = string.Empty;
    string _archivDirectory = string.Empty;

    /// <summary>
    /// Set anew by GetOrCreateProcessedFolder on each IMAP download; null sends processed messages
    /// down the delete-flag path instead of the move path.
    /// </summary>
    IMailFolder _processedFolderImap;

    /// <summary>
    /// Subfolder looked up or created under the first personal IMAP namespace.
    /// </summary>
    private const string processedFolderName = "EinkaufsMonitor";

    /// <summary>
    /// Constructor
    /// <param name="settingsService"></param>
    /// <param name="sysLogService"></param>
    /// <param name="microsoftIdentityHandler"></param>
    /// <param name="googleIdentityHandler"></param>
    /// </summary>
	public EmailService(ISettingsService settingsService, ISysLogService sysLogService, IMicrosoftIdentityHandler microsoftIdentityHandler,
        IGoogleIdentityHandler googleIdentityHandler)
    {
        // Only stores the dependencies; the settings are read again by each public method, so
        // changes made between calls take effect on the next run.
        _settingsService = settingsService;
        _sysLogService = sysLogService;
        _microsoftIdentityHandler = microsoftIdentityHandler;
        _googleIdentityHandler = googleIdentityHandler;
    }

    /// <summary>
    /// Testet die Anmeldedaten des E-Mail-Servers
    /// </summary>
    /// <returns></returns>
    public async Task TestEmailSettingsAsync()
    {
        try
        {
            _sysLogService.Debug(EMAIL, "Start des EMail-Test.");

            // Re-reads the settings so the test uses the values saved most recently.
            GetSettings();

            // CheckSettings writes the specific missing field to the system log; the dialog only
            // reports that something is incomplete.
            if (!CheckSettings())
            {
                await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Die Einstellungen sind nicht vollständig!");
                return;
            }

            // clear token stores to remove stored tokens
            ClearTokenStores();

            // The check methods show their own success or error dialogs, so nothing more is shown
            // here; a protocol value matching neither constant ends the test without any dialog.
            if (_emailProtokol == EmailProtoPop3)
            {
                bool success = await CheckPop3Connection();
                if (!success)
                    return;
            }

            if (_emailProtokol == EmailProtoImap)
            { 
                bool success = await CheckImapConnection();
                if (!success)
                    return;
            }
        }
        catch (Exception ex)
        {
            // Reached only for failures outside the check methods, which catch their own
            // connection and login errors.
            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler",
                "Bei der Verbindung zum Server ist ein Fehler aufgetreten\n" + ExHelper.GetExtendedMessage("", ex));
        }
    }

    /// <summary>
    /// mails vom PopServer abrufen und als Anhang im Eingang ablegen
    /// </summary>
    /// <returns></returns>
    public async Task HandleEMail()
    {
        try
        {
            // The settings are read before the active check because the active flag is itself one
            // of them.
            GetSettings();

            // A disabled mailbox returns before the debug log, so disabled runs leave no entry.
            if (!_emailActive)
                return;

            _sysLogService.Debug(EMAIL, "Start des EMail-Download.");

            // Stops before any folder is created; CheckSettings has already logged the reason.
            if (!CheckSettings())
                return;

            // save
            if (!CheckDownloadDirectory())
                return;

            // Both handlers catch and log their own errors, so HandleAllDownloadedFiles still runs
            // after a failed connection and processes whatever the attachment folder holds.
            if (_emailProtokol == EmailProtoPop3)
                await HandlePop3Mail();
            if (_emailProtokol == EmailProtoImap)
                await HandleImapMail();

            // jetzt alle abgelegten Downloads einzeln nachbearbeiten
            HandleAllDownloadedFiles();
        }
        catch (Exception ex)
        {
            // Only logged, because this path has no dialog, unlike the test path.
            var msg = ExHelper.GetExtendedMessage("", ex);
            _sysLogService.Error(EMAIL, "Fehler bei EMail Abruf.", msg);
        }
    }


    #region ImapMails

    /// <summary>
    /// Connects and logs in with interactivity enabled, then reads envelopes only. It returns false
    /// after showing an error dialog, or true after listing subjects; the client is disposed
    /// without an explicit disconnect.
    /// </summary>
    private async Task<bool> CheckImapConnection()
    {
        using ImapClient client = new ImapClient();

        try
        {
            ConnectImap(client);

            await AuthentificationImap(client, true);

            var inbox = client.Inbox;
            inbox.Open(FolderAccess.ReadWrite);

            // Fetching from index 0 to -1 covers every message in the inbox; the Envelope item is
            // requested only so that the subject is available.
            var summaries = inbox.Fetch(0, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Size | MessageSummaryItems.Flags | MessageSummaryItems.Envelope);

            int anzahl = 0;
            string info = "Die ersten Nachrichten im Posteingang:\n";
            foreach (var summary in summaries)
            {
                // The counter is incremented before the check, so at most 11 subjects are listed:
                // the 11th sets anzahl to 11, which is greater than 10 and breaks the loop.
                info += $"{++anzahl}: '{summary.Envelope.Subject}' \n";
                if (anzahl > 10)
                    break;
            }
            // anzahl stays 0 only when the inbox returned no summaries.
            if (anzahl <= 0)
                info = "Keine Nachrichten im Posteingang.";

            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Prüfung erfolgreich", info);
        }
        catch (Exception ex)
        {
            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler",
                "Bei der Verbindung zum Server ist ein Fehler aufgetreten\n" + ExHelper.GetExtendedMessage("", ex));
            return false;
        }

        return true;
    }

    /// <summary>
    /// POP3 has no envelope fetch, so GetMessage downloads each listed message in full just to read
    /// its subject.
    /// </summary>
    private async Task<bool> CheckPop3Connection()
    {
        using Pop3Client client = new Pop3Client();

        try
        {
            ConnectPop3(client);

            await AuthentificationPop3(client, true);

            string info = "Die ersten Nachrichten im Posteingang:\n";
            // Labels are zero-based and the break comes after the entry is added, so up to 12
            // subjects appear: indices 0 to 11, stopping once i is 11.
            for (int i = 0; i < client.Count; i++)
            {
                var message = client.GetMessage(i);
                info += $"{i}: '{message.Subject}' \n";
                if (i > 10)
                    break;
            }
            if (client.Count <= 0)
                info = "Keine Nachrichten im Posteingang.";

            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Prüfung erfolgreich", info);
        }
        catch (Exception ex)
        {
            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler",
                "Bei der Verbindung zum Server ist ein Fehler aufgetreten\n" + ExHelper.GetExtendedMessage("", ex));
            return false;
        }
        return true;
    }

    private void ClearTokenStores()
    {
        // Writes empty strings to both secret store keys; only TestEmailSettingsAsync calls this,
        // before connecting.
        _settingsService.SetValue(EmailSecretStore, "");
        _settingsService.SetValue(EmailSecretStore2, "");
    }

    private async Task HandleImapMail()
    {
        // Login is non-interactive here because this path runs without a dialog.
        using var client = new ImapClient();
        try
        {
            ConnectImap(client);
            await AuthentificationImap(client, false);
            DownloadMessagesImap(client);
        }
        catch (Exception ex)
        {
            _sysLogService.Error(EMAIL, "Fehler beim IMAP EMail Abruf.", ExHelper.GetExtendedMessage("", ex));
        }
        finally
        {
            // Runs whether or not the download succeeded; the client is disposed by the using
            // declaration afterwards.
            client.Disconnect(true);
        }
    }
    private async Task HandlePop3Mail()
    {
        using var client = new Pop3Client();
        try
        {
            // Disconnect(true) in the finally block sends QUIT, and only QUIT makes the deletions
            // marked in DownloadMessagesPop3 take effect on the server.
            ConnectPop3(client);
            await AuthentificationPop3(client, false);
            DownloadMessagesPop3(client);

        }
        catch (Exception ex)
        {
            _sysLogService.Error(EMAIL, "Fehler beim POP3 EMail Abruf.", ExHelper.GetExtendedMessage("", ex));
        }
        finally
        {
            client.Disconnect(true);
        }
    }

    /// <summary>
    /// Works in two passes: first every message's attachments are saved, then only messages whose
    /// save finished without an exception are moved or flagged. A message that failed stays in the
    /// inbox and is fetched again on the next run, while files written before its failure stay in
    /// the attachment folder.
    /// </summary>
    private void DownloadMessagesImap(ImapClient client)
    {
        IMailFolder inbox = client.Inbox;
        // Read-write access is required for the later MoveTo, AddFlags and Expunge calls.
        inbox.Open(FolderAccess.ReadWrite);

        // Get or create processed folder
        GetOrCreateProcessedFolder(client);

        // summary items
        var summaries = inbox.Fetch(0, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Size | MessageSummaryItems.Flags);

        // UIDs are collected instead of indices because they stay valid while earlier messages are
        // moved out of the inbox.
        List<UniqueId> processedMessages = new List<UniqueId>();

        // Download all message and attachments
        foreach (var summary in summaries)
        {
            try
            {
                var message = inbox.GetMessage(summary.UniqueId);
                // SaveAttachments rethrows failures from MIME and embedded-message parts, which
                // skips the Add below and keeps the message out of the processed list.
                SaveAttachments(message.Attachments);
                processedMessages.Add(summary.UniqueId);
            }
            catch (Exception ex)
            {
                _sysLogService.Error(EMAIL, "Fehler beim E-Mail Abruf auf dem IMAP-Server.", ExHelper.GetExtendedMessage("", ex));
            }
        }

        // Verarbeitete Nachrichten verschieben/löschen
        foreach (var uniqueId in processedMessages)
        {
            try
            {
                // A failure for one UID is logged and the loop continues with the rest.
                if (_processedFolderImap != null)
                {
                    // Verschiebe in EinkaufsMonitor-Ordner
                    inbox.MoveTo(uniqueId, _processedFolderImap);
                    Log.Debug($"IMAP: E-Mail {uniqueId} verschoben nach {processedFolderName}");
                }
                else
                {
                    // Fallback: Markiere als gelöscht
                    inbox.AddFlags(uniqueId, MessageFlags.Deleted, true);
                    Log.Debug($"IMAP: E-Mail {uniqueId} gelöscht");
                }
            }
            catch (Exception ex)
            {
                _sysLogService.Error(EMAIL, $"Fehler beim Verschieben/Löschen der E-Mail {uniqueId} auf dem IMAP-Server.", ExHelper.GetExtendedMessage("", ex));
            }
        }

        // Expunge removes every message in the inbox that carries the Deleted flag, including
        // flags set outside this method.
        inbox.Expunge(); // Entfernt alle als gelöscht markierten Nachrichten
    }


    /// <summary>
    /// Indices are collected from the highest down and deleted in descending order. POP3 only marks
    /// messages with DELE within a session, so indices do not shift; the marks are committed when
    /// HandlePop3Mail disconnects with QUIT.
    /// </summary>
    private void DownloadMessagesPop3(Pop3Client client)
    {
        // delete from large to small index
        var indicesToDelete = new List<int>();

        // Download all message and attachments
        for (int i = client.Count - 1; i >= 0; i--)
        {
            try
            {
                // A message whose attachments fail to save is not added to the list and so stays
                // on the server.
                var message = client.GetMessage(i);
                SaveAttachments(message.Attachments);

                indicesToDelete.Add(i);
            }
            catch (Exception ex)
            {
                _sysLogService.Error(EMAIL, "Fehler beim E-Mail Abruf auf dem POP3-Server.", ExHelper.GetExtendedMessage("", ex));
            }
        }

        // Lösche nur die erfolgreich verarbeiteten Nachrichten (von hoch nach niedrig)
        foreach (var index in indicesToDelete.OrderByDescending(x => x))
        {
            try
            {
                // Each deletion is tried on its own; one failure is logged without stopping the
                // others.
                client.DeleteMessage(index);
                Log.Debug($"POP3: E-Mail Index {index} gelöscht");
            }
            catch (Exception ex)
            {
                _sysLogService.Error(EMAIL, $"Fehler beim Löschen der E-Mail Index {index} auf dem POP3-Server.", ExHelper.GetExtendedMessage("", ex));
            }
        }
    }

    private void GetOrCreateProcessedFolder(ImapClient client)
    {
        // Reset first so a folder from an earlier run is never reused with a new client.
        _processedFolderImap = null;
        try
        {
            // If the server lists no personal namespace, the index 0 access throws as well, the
            // Create below fails the same way, and the field ends up null.
            _processedFolderImap = client.GetFolder(client.PersonalNamespaces[0]).GetSubfolder(processedFolderName);
            if (_processedFolderImap == null)
                throw new ApplicationException($"Der Imap-Unterordner {processedFolderName} ist nicht verfügbar.");
        }
        catch (Exception)
        {
            if (_processedFolderImap == null)
            {
                // Erstelle Infoordner falls er nicht existiert
                try
                {
                    Log.Information($"Der Imap-Unterordner {processedFolderName} wird angelegt.");
                    // The second argument to Create asks for a folder that can hold messages
                    // rather than only subfolders.
                    _processedFolderImap = client.GetFolder(client.PersonalNamespaces[0]).Create(processedFolderName, true);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Der Imap-Unterordner {processedFolderName} konnte nicht angelegt werden.");
                    // Null here makes DownloadMessagesImap flag processed messages as deleted
                    // instead of moving them.
                    _processedFolderImap = null;
                }
            }
        }
    }


    private async Task AuthentificationImap(ImapClient client, bool useInteractivity)
    {
        // Exactly one branch runs for a known login kind; any other value leaves the client
        // unauthenticated. useInteractivity is true only from the test path and false from the
        // background download.
        if (_emailAnmeldeart == EmailAuthUserPassword)
        {
            client.Authenticate(_emailUser, _emailPassword);
        }

        // O365
        if (_emailAnmeldeart == EmailAuthOffice365)
        {
            // The Microsoft handler supplies the OAuth2 mechanism for the configured user, and it
            // is passed to the server instead of a password.
            var oauth2 = await _microsoftIdentityHandler.GetOAuth2Async(
                _emailUser,
                useInteractivity);

            client.Authenticate(oauth2);
        }


        if (_emailAnmeldeart == EmailAuthGoogle)
        {
            var oauth2 = await _googleIdentityHandler.GetOAuth2Async(
                _emailUser,
                useInteractivity);

            client.Authenticate(oauth2);
        }

    }

    private void ConnectImap(ImapClient client)
    {
        // Convert.ToInt16 turns text such as "993" into 993; non-numeric text throws
        // FormatException and values above 32767 throw OverflowException, which the callers' catch
        // blocks report. SecureSocketOptions.Auto lets MailKit pick SSL or STARTTLS from the port
        // and server.
        client.Connect(_emailServer, Convert.ToInt16(_emailPort), SecureSocketOptions.Auto);
    }


    #endregion ImapMails

    #region Pop3Mails

    private void ConnectPop3(Pop3Client client)
    {
        // Same port conversion and security choice as ConnectImap.
        client.Connect(_emailServer, Convert.ToInt16(_emailPort), SecureSocketOptions.Auto);
    }


    private async Task AuthentificationPop3(Pop3Client client, bool useInteractivity)
    {
        // Same selection rules as AuthentificationImap: an unknown login kind authenticates
        // nothing.
        if (_emailAnmeldeart == EmailAuthUserPassword)
        {
            client.Authenticate(_emailUser, _emailPassword);
        }

        // O365
        if (_emailAnmeldeart == EmailAuthOffice365)
        {
            var oauth2 = await _microsoftIdentityHandler.GetOAuth2Async(
                _emailUser,
                useInteractivity);

            client.Authenticate(oauth2);
        }

        // Google

        if (_emailAnmeldeart == EmailAuthGoogle)
        {
            var oauth2 = await _googleIdentityHandler.GetOAuth2Async(
                _emailUser,
                useInteractivity);

            client.Authenticate(oauth2);
        }

    }

    #endregion Pop3Mails

    #region Allgemeiner Teil

    private void HandleAllDownloadedFiles()
    {
        // Runs before MoveFiles so that a merged PDF, not the separate XML and PDF, is what
        // reaches the input folder.
        HandlePossibleXRechnungen();

        MoveFiles();
    }

    private void HandlePossibleXRechnungen()
    {
        try
        {
            if (string.IsNullOrEmpty(_attachmentDirectory) || !Directory.Exists(_attachmentDirectory))
                return;

            // The folder collects the attachments of every message fetched in this run, so the
            // pairing below depends only on the total file count, not on which message a file came
            // from.
            var downloadedFiles = Directory.EnumerateFiles(_attachmentDirectory, "*", SearchOption.TopDirectoryOnly).ToList();
            // Runs only with exactly two files, one ending in .xml and one in .pdf in any letter
            // case; two PDFs or three files leave everything unchanged.
            if (downloadedFiles.Count != 2)
                return;

            // es gibt genau 2 Dateien; kann es eine ZUGFeRD Rechnung sein?
            var xmlFilename = downloadedFiles.FirstOrDefault(f => Path.GetExtension(f).Equals(".xml", StringComparison.OrdinalIgnoreCase));
            var pdfFilename = downloadedFiles.FirstOrDefault(f => Path.GetExtension(f).Equals(".pdf", StringComparison.OrdinalIgnoreCase));

            if (xmlFilename != null && pdfFilename != null)
            {
                // The using statements close both source files after AddAttachmentToPdf returns,
                // which must happen before the files are deleted and the PDF is rewritten; x is
                // read only after that.
                Stream? x = null;
                using (var xmlStream = new FileStream(xmlFilename, FileMode.Open, FileAccess.Read))
                using (var pdfStream = new FileStream(pdfFilename, FileMode.Open, FileAccess.Read))
                    x = PDF.PdfFromBeleg.AddAttachmentToPdf(pdfStream, xmlStream, "xrechnung.xml");


                // Example: with inv.xml and inv.pdf, the XML is embedded as xrechnung.xml, both
                // originals are deleted, and the result is written back as inv.pdf. On a null
                // result both files stay and are moved unchanged.
                if (x != null)
                {
                    // delete and recreate the pdf file
                    FileEx.Delete(xmlFilename);
                    FileEx.Delete(pdfFilename);
                    var newPdfFilename = pdfFilename;
                    using (var outputStream = new FileStream(newPdfFilename, FileMode.Create, FileAccess.Write))
                    {
                        // Rewinds the result so the copy starts at the first byte regardless of
                        // where the writer left the position.
                        x.Seek(0, SeekOrigin.Begin);
                        x.CopyTo(outputStream);
                    }
                    _sysLogService.Debug(EMAIL, "XRechnung PDF " + Path.GetFileName(newPdfFilename) + " erstellt.");
                }
                else                
                    _sysLogService.Error(EMAIL, "Fehler beim Erstellen der XRechnung PDF.");    
            }
        }
        catch (Exception ex)
        {
            // Only ex.Message is logged here, unlike the extended message used elsewhere.
            _sysLogService.Error(EMAIL, "Fehler beim überprüfen auf XRechnung und PDF Daten.", ex.Message);
        }
    }

    private void SaveAttachments(IEnumerable<MimeKit.MimeEntity> attachments)
    {
        // Every saved file lands in the same flat folder; recursion keeps this folder, as nested
        // calls read the field again.
        string directory = _attachmentDirectory;       
        

        foreach (var attachment in attachments)
        {
            // MIME parts and embedded messages rethrow their save errors, which stops the
            // remaining entries of this message and propagates to the download loop.
            if (attachment is MimePart part)
            {
                // Handle both attachments and inline content like inline pictures
                HandleMimePart(part, directory);
            }
            else if (attachment is Multipart multipart)
            {
                // Verwenden Sie LINQ's OfType, um alle MimeEntity-Objekte im Multipart zu behandeln
                SaveAttachments(multipart.OfType<MimeEntity>());
            }
            else if (attachment is MessagePart messagePart)
            {
                // Handle embedded messages (like forwarded emails)
                HandleMessagePart(messagePart);
            }
            else if (attachment is TextPart textPart)
            {
                // Handle text parts that might be attachments
                HandleTextPart(textPart, directory);
            }
            else
            {
                // Log unknown attachment types for debugging
                var attachmentType = attachment?.GetType()?.Name ?? "null";
                // The null-conditional operators let a null entry be logged as "null" and
                // "unknown" instead of throwing.
                var contentType = attachment?.ContentType?.ToString() ?? "unknown";
                _sysLogService.Debug(EMAIL, $"Unbekannter Anhang-Typ wird ignoriert: {attachmentType}, ContentType: {contentType}");
            }
        }
    }

    private void HandleMimePart(MimePart part, string directory)
    {
        // Parts with neither a file name nor an attachment disposition, such as body text, are
        // skipped; an inline part that has a name is still saved.
        if (string.IsNullOrEmpty(part.FileName) && !part.IsAttachment)
        {
            return;
        }

        try
        {
            string fileName = part.FileName;

            // If no filename, generate one based on content type
            if (string.IsNullOrEmpty(fileName))
            {
                // Example: an unnamed application/pdf attachment becomes attachment_ followed by
                // 32 hex digits from the Guid in N format, then .pdf.
                var extension = GetFileExtensionFromMimeType(part.ContentType.MimeType);
                fileName = $"attachment_{Guid.NewGuid():N}.{extension}";
            }

            // Sanitize filename for file system
            foreach (char c in new char[] { ',', '/', '\\', '*', '+', '?', '%', '&', '#', '|', '<', '>', '^', '°', ':', ';', '"' })
                fileName = fileName.Replace(c, '_');

            // Because '/', '\\' and ':' have been replaced, the name contains no separators and
            // the path is a file directly inside directory. Unlike SanitizeFileName, no length cap
            // is applied here.
            var filePath = Path.Combine(directory, fileName);

            // Handle duplicate filenames
            int counter = 1;
            string originalName = fileName;
            while (File.Exists(filePath))
            {
                // The suffix is always built from the original name: if a.pdf exists, a_1.pdf is
                // tried, then a_2.pdf, and so on.
                filePath = Path.Combine(directory, $"{Path.GetFileNameWithoutExtension(originalName)}_{counter}{Path.GetExtension(originalName)}");
                counter++;
            }

            using (var stream = File.Create(filePath))
            {
                // DecodeTo undoes the transfer encoding, such as base64, so the file holds the raw
                // attachment bytes.
                part.Content.DecodeTo(stream);
            }

            _sysLogService.Debug(EMAIL, $"Datei {Path.GetFileName(filePath)} aus E-Mail gespeichert (ContentType: {part.ContentType.MimeType}).");
        }
        catch (Exception ex)
        {
            _sysLogService.Error(EMAIL, "Fehler beim Speichern der Datei: " + (part.FileName ?? "unknown"), ExHelper.GetExtendedMessage("", ex));
            // Rethrown after logging so the calling download loop leaves the message unprocessed.
            throw;
        }
    }

    private void HandleMessagePart(MessagePart messagePart)
    {
        // Handle embedded messages (forwarded emails, etc.)
        if (messagePart.Message != null && messagePart.Message.Attachments != null && messagePart.Message.Attachments.Any())
        {
            // Process attachments from the embedded message
            SaveAttachments(messagePart.Message.Attachments);
        }

        // Also save the embedded message itself as EML file
        if (messagePart.Message != null && !string.IsNullOrEmpty(messagePart.Message.Subject))
        {
            try
            {
                // The subject is sanitized and cut to 100 characters; an embedded message without
                // a subject saves only its attachments and no .eml file.
                string emlFileName = "embedded_message_" + SanitizeFileName(messagePart.Message.Subject) + ".eml";
                string emlPath = Path.Combine(_attachmentDirectory, emlFileName);

                // Handle duplicate filenames
                int counter = 1;
                while (File.Exists(emlPath))
                {
                    // Example: with embedded_message_Invoice.eml present, the next try is
                    // embedded_message_Invoice_1.eml.
                    emlFileName = $"embedded_message_{SanitizeFileName(messagePart.Message.Subject)}_{counter}.eml";
                    emlPath = Path.Combine(_attachmentDirectory, emlFileName);
                    counter++;
                }

                using (var stream = File.Create(emlPath))
                {
                    // WriteTo writes the full MIME form of the embedded message, headers included;
                    // the .eml then moves on like any other file.
                    messagePart.Message.WriteTo(stream);
                }

                Log.Information("Eingebettete E-Mail gespeichert: " + emlFileName);
            }
            catch (Exception)
            {
                // The exception details are not logged here; only the rethrow carries them to the
                // caller's catch.
                _sysLogService.Error(EMAIL, "Fehler beim Speichern einer eingebetteten E-Mail");
                throw;
            }
        }
    }

    private void HandleTextPart(TextPart textPart, string directory)
    {
        // Handle text parts that might be attachments (like CSV files, plain text attachments)
        if (!textPart.IsAttachment)
        {
            // Unlike HandleMimePart, a named text part without an attachment disposition is
            // skipped.
            return;
        }

        try
        {
            string fileName = textPart.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                // Generate filename based on content type
                var extension = textPart.ContentType.MimeType == "text/plain" ? "txt" :
                               textPart.ContentType.MimeType == "text/csv" ? "csv" :
                               textPart.ContentType.MimeType == "text/html" ? "html" : "txt";
                // Unnamed text attachments get an extension from their MIME type, with txt for any
                // type not listed.
                fileName = $"text_attachment_{Guid.NewGuid():N}.{extension}";
            }

            // Sanitize filename
            fileName = SanitizeFileName(fileName);

            var filePath = Path.Combine(directory, fileName);

            // Handle duplicate filenames
            int counter = 1;
            while (File.Exists(filePath))
            {
                filePath = Path.Combine(directory, $"{Path.GetFileNameWithoutExtension(fileName)}_{counter}{Path.GetExtension(fileName)}");
                counter++;
            }

            // Writes the decoded text with File.WriteAllText's default UTF-8 encoding, not the
            // part's original bytes.
            File.WriteAllText(filePath, textPart.Text);
            _sysLogService.Debug(EMAIL, $"Text-Anhang gespeichert: {Path.GetFileName(filePath)}");
        }
        catch (Exception ex)
        {
            // Errors are only logged, not rethrown, so a failed text part does not keep its
            // message on the server.
            _sysLogService.Error(EMAIL, "Fehler beim Speichern des Text-Anhangs: " + (textPart.FileName ?? "unknown"), ExHelper.GetExtendedMessage("", ex));
        }
    }

    private string GetFileExtensionFromMimeType(string mimeType)
    {
        // The lookup ignores case: "Application/PDF" gives pdf, while an unlisted type such as
        // image/webp falls through to bin. The table is rebuilt on every call.
        var mimeToExtension = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"application/pdf", "pdf"},
            {"application/zip", "zip"},
            {"application/x-zip-compressed", "zip"},
            {"application/msword", "doc"},
            {"application/vnd.openxmlformats-officedocument.wordprocessingml.document", "docx"},
            {"application/vnd.ms-excel", "xls"},
            {"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "xlsx"},
            {"application/vnd.ms-powerpoint", "ppt"},
            {"application/vnd.openxmlformats-officedocument.presentationml.presentation", "pptx"},
            {"text/plain", "txt"},
            {"text/csv", "csv"},
            {"text/html", "html"},
            {"text/xml", "xml"},
            {"application/xml", "xml"},
            {"image/jpeg", "jpg"},
            {"image/png", "png"},
            {"image/gif", "gif"},
            {"image/bmp", "bmp"},
            {"image/tiff", "tiff"},
            {"application/json", "json"},
            {"application/rtf", "rtf"}
        };

        return mimeToExtension.TryGetValue(mimeType, out var extension) ? extension : "bin";
    }

    private string SanitizeFileName(string fileName)
    {
        // Null or empty input is returned as is, so callers must supply their own fallback name.
        if (string.IsNullOrEmpty(fileName))
            return fileName;

        // Remove or replace invalid filename characters
        foreach (char c in new char[] { ',', '/', '\\', '*', '+', '?', '%', '&', '#', '|', '<', '>', '^', '°', ':', ';', '"' })
            fileName = fileName.Replace(c, '_');

        // Limit length to avoid issues with very long filenames
        if (fileName.Length > 100)
            fileName = fileName.Substring(0, 100);

        return fileName;
    }

    /// <summary>
    /// Prüft das Verzeichnis für die Downloads
    /// </summary>
    /// <returns></returns>
    private bool CheckDownloadDirectory()
    {
        try
        {
            // Create the download directory if it does not exist
            _attachmentDirectory = Path.Combine(Path.GetTempPath(), "SolmeRo", "Einkausfsmonitor",
                "EMail", _emailProtokol);
            // The temporary folder is shared by every run of the same protocol; MoveFiles empties
            // it after each run.
            FileEx.EnsureDirectoryExists(_attachmentDirectory);

            // Check if the archive directory exists
            _archivDirectory = Path.Combine(_mainDir, "Transfer", _emailProtokol, "Download", DateTime.Now.ToString("yyyyMMdd"));
            FileEx.EnsureDirectoryExists(_archivDirectory);
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim überprüfen/anlegen der E-Mail Download Verzeichnisse");

            // The error goes only to the Serilog log, not to the system log, and the download is
            // skipped.
            return false;
        }
    }

    /// <summary>
    /// kopiert die Dateien aus dem Downloadverzeichnis in den Eingang und archiviert disem.
    /// </summary>
    /// <returns></returns>
    private void MoveFiles()
    {
        // Called after the download; exceptions from copy or move are not caught here, so they
        // reach HandleEMail's catch and leave the remaining files in the temporary folder.
        if (string.IsNullOrEmpty(_attachmentDirectory) || !Directory.Exists(_attachmentDirectory))
            return;

        var endDateiNamen = Directory.EnumerateFiles(_attachmentDirectory, "*", SearchOption.TopDirectoryOnly);

        // collect success for logging
        int anzahl = 0;
        List<string> filenameCollect = new List<string>();

        foreach (var file in endDateiNamen)
        {
            // Eingang: Into Belege\Eingang moven/kopieren
            string targetNameFile = Path.GetFileName(file);
            string targetDir = Path.Combine(_mainDir, "Belegeingang");
            string newFilenameInput = Path.Combine(targetDir, targetNameFile);

            // Archiv:
            string archivTargetFile = Path.Combine(_archivDirectory, targetNameFile);

            // doppelte Namen?
            int fileCount = 1;
            // Example: if Belegeingang already holds inv.pdf, the copy is named inv_1.pdf; the
            // archive copy keeps the plain name.
            while (File.Exists(newFilenameInput))
            {
                newFilenameInput = Path.Combine(targetDir, $@"{Path.GetFileNameWithoutExtension(targetNameFile)}_{fileCount}{Path.GetExtension(targetNameFile)}");
                fileCount++;
            }

            // moven
            anzahl++;
            // The log lists the original names, not the suffixed names used in the input folder.
            filenameCollect.Add(targetNameFile);
            FileEx.Copy(file, newFilenameInput, true);
            // Overwrite is set, so a same-named file archived earlier that day is replaced; the
            // move also clears the temporary folder for the next run.
            FileEx.Move(file, archivTargetFile, true);
        }
        if (anzahl > 0)
            _sysLogService.Info(EMAIL, $"Es wurden {anzahl} Dateien per EMail empfangen und in den Belegeingang verschoben.", string.Join(";", filenameCollect));
    }


    /// <summary>
    /// Settings
    /// </summary>
    /// <returns></returns>
    private bool CheckSettings()
    {
        // Checked in this order and stops at the first gap; the protocol and login kind themselves
        // are not validated.
        if (string.IsNullOrEmpty(_emailServer))
        {
            _sysLogService.Error(EMAIL, "Kein Server eingegeben!");
            return false;
        }
        // The literal text NaN counts as a missing port.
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
        // A password is required only for user and password login; the OAuth2 kinds pass without
        // one.
        if (string.IsNullOrEmpty(_emailPassword) && _emailAnmeldeart == EmailAuthUserPassword)
        {
            _sysLogService.Error(EMAIL, "Kein EMail-Passwort eingegeben!");
            return false;
        }

        return true;
    }

    private void GetSettings()
    {
        // All values are read again on each call; the same server, port, user and password keys
        // serve both POP3 and IMAP.
        _mainDir = _settingsService.GetValue(EmKeys.DatenVerzeichnis, "");

        _emailActive = _settingsService.GetBoolValue(Pop3EmailActive);
        _emailServer = _settingsService.GetValue(Pop3EmailServer, "");
        _emailPort = _settingsService.GetValue(Pop3EmailPort, "");

        _emailUser = _settingsService.GetValue(Pop3EmailUser, "");
            

        _emailAnmeldeart = _settingsService.GetValue(EmailAuth, "");
        _emailProtokol = _settingsService.GetValue(EmailProtokoll, "");


        // An empty stored value is passed to PasswordHelper.Decode like any other.
        _emailPassword = PasswordHelper.Decode(_settingsService.GetValue(Pop3EmailPassword, ""));
    }

    #endregion Allgemeiner Teil
}
