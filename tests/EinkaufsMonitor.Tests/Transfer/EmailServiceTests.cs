/*
 * Runs EmailService.HandleEMail against a local mail server over IMAP and POP3. Each test first
 * resets a mailbox through its own IMAP connection and appends prepared mails, then writes the
 * mail settings and runs the service once or twice. Afterwards it checks the files in the data
 * folder and how many mails remain in the inbox and in the EinkaufsMonitor folder. Attachments are
 * built in memory, and PDFs are real one-page documents so that checks on the saved file contents
 * work.
 */
using EinkaufsMonitorBL.Setting;
using EinkaufsMonitorBL.Transfer.EMail;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitor.Tests.Transfer;

/// <summary>
/// EmailService.HandleEMail against the local dovecot (IMAP and POP3 with STARTTLS); the mail settings
/// point at it. The tests put their mails into the users' mailboxes by IMAP APPEND.
/// </summary>
public class EmailServiceTests : TransferTestBase
{
    private readonly EmailService _email;

    public EmailServiceTests()
    {
        _email = new EmailService(Settings, SysLog,
            new MicrosoftIdentityHandler(new MicrosoftIdentiyTokenCacheHelper(Settings)), null, Mandanten);
    }

    /// <summary>
    /// Writes the connection settings for one mailbox: active flag, server, the port from
    /// servers.env, user, encoded password, user/password authentication and protocol.
    /// </summary>
    private void MailSettings(string protocol, string portKey, string user, string password = null)
    {
        Settings.SetValue(TransferKeys.Pop3EmailActive, "true");
        Settings.SetValue(TransferKeys.Pop3EmailServer, TestServers.Host);
        Settings.SetValue(TransferKeys.Pop3EmailPort, TestServers.Get(portKey));
        Settings.SetValue(TransferKeys.Pop3EmailUser, user);
        // Without an explicit password the real one from servers.env is used; the wrong-password
        // test passes its own.
        Settings.SetValue(TransferKeys.Pop3EmailPassword, PasswordHelper.Encode(password ?? TestServers.Get("EM_MAIL_PASSWORD")));
        Settings.SetValue(TransferKeys.EmailAuth, TransferKeys.EmailAuthUserPassword);
        Settings.SetValue(TransferKeys.EmailProtokoll, protocol);
    }

    private static ImapClient Mailbox(string user)
    {
        var client = new ImapClient();
        // Connects with STARTTLS using the shared mail password. This connection only prepares and
        // inspects mailboxes and does not depend on the service's settings.
        client.Connect(TestServers.Host, int.Parse(TestServers.Get("EM_IMAP_PORT")), SecureSocketOptions.StartTls);
        client.Authenticate(user, TestServers.Get("EM_MAIL_PASSWORD"));
        return client;
    }

    /// <summary>Empties the user's inbox, removes the program's "EinkaufsMonitor" folder, and delivers the given mails.</summary>
    private static void Deliver(string user, params MimeMessage[] mails)
    {
        using var client = Mailbox(user);
        var root = client.GetFolder(client.PersonalNamespaces[0]);
        // Deleting the EinkaufsMonitor folder first makes Count report -1 again, so each test can
        // tell whether the service created the folder.
        root.GetSubfolders().FirstOrDefault(f => f.Name == "EinkaufsMonitor")?.Delete();
        client.Inbox.Open(FolderAccess.ReadWrite);
        if (client.Inbox.Count > 0)
        {
            // Flags every message across the whole UID range as deleted and expunges them, so the
            // inbox holds only this test's mails. This is skipped when the inbox is already empty.
            client.Inbox.AddFlags(new UniqueIdRange(UniqueId.MinValue, UniqueId.MaxValue), MessageFlags.Deleted, true);
            client.Inbox.Expunge();
        }
        foreach (var mail in mails)
            client.Inbox.Append(mail);
        // Disconnecting with true logs out before the service opens its own session.
        client.Disconnect(true);
    }

    /// <summary>Mails left in the inbox, and in the program's folder "EinkaufsMonitor" (-1 when it does not exist).</summary>
    private static (int inbox, int processed) Count(string user)
    {
        using var client = Mailbox(user);
        client.Inbox.Open(FolderAccess.ReadOnly);
        var inbox = client.Inbox.Count;
        var processed = client.GetFolder(client.PersonalNamespaces[0]).GetSubfolders().FirstOrDefault(f => f.Name == "EinkaufsMonitor");
        processed?.Open(FolderAccess.ReadOnly);
        // processed is null when the folder does not exist, which gives -1. For example, (0, 2)
        // means an empty inbox and two mails in EinkaufsMonitor.
        return (inbox, processed?.Count ?? -1);
    }

    /// <summary>A mail with the given attachments: "x.pdf" an empty one-page PDF (PDFsharp), others a short text.</summary>
    private static MimeMessage Mail(string subject, params string[] attachments)
    {
        var body = new BodyBuilder { TextBody = "Anbei " + subject };
        foreach (var name in attachments)
            body.Attachments.Add(name, name.EndsWith(".pdf") ? Pdf() : System.Text.Encoding.ASCII.GetBytes("<Invoice>" + name + "</Invoice>"));
        var mail = new MimeMessage { Subject = subject, Body = body.ToMessageBody() };
        mail.From.Add(MailboxAddress.Parse("lieferant@example.test"));
        mail.To.Add(MailboxAddress.Parse("rechnung@example.test"));
        return mail;
    }

    /// <summary>
    /// A PDFsharp document with one empty page, saved to memory. Its length is the expected size of
    /// a saved PDF attachment.
    /// </summary>
    private static byte[] Pdf()
    {
        using var document = new PdfSharp.Pdf.PdfDocument();
        document.AddPage();
        using var stream = new MemoryStream();
        document.Save(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Two mails are delivered, one with RE-1.pdf and one with no attachment. The PDF must arrive
    /// in Belegeingang at its original size and in a dated download folder. Both mails, including
    /// the one without an attachment, must end up in EinkaufsMonitor, which gives (0, 2).
    /// </summary>
    [ServerFact("EM_IMAP_PORT")]
    public async Task Imap_saves_the_attachments_of_new_mails_into_the_inbox_and_moves_the_mails_into_a_new_EinkaufsMonitor_folder()
    {
        Deliver("imapuser", Mail("Rechnung 1", "RE-1.pdf"), Mail("Nur Text"));
        MailSettings(TransferKeys.EmailProtoImap, "EM_IMAP_PORT", "imapuser");

        await _email.HandleEMail();

        Assert.Empty(Errors);
        Assert.Equal(new[] { "RE-1.pdf" }, FilesIn("Belegeingang"));
        Assert.Equal(Pdf().Length, new FileInfo(Path.Combine(DataDir, "Belegeingang", "RE-1.pdf")).Length);
        // The download folder is named after today's date in yyyyMMdd form.
        Assert.Equal(new[] { "RE-1.pdf" }, FilesIn(Path.Combine("Transfer", "IMAP", "Download", DateTime.Now.ToString("yyyyMMdd"))));
        Assert.Equal((0, 2), Count("imapuser"));
    }

    [ServerFact("EM_IMAP_PORT")]
    public async Task An_attachment_that_could_not_be_put_into_the_inbox_arrives_there_on_the_next_run()
    {
        Deliver("imapuser", Mail("Rechnung 4", "RE-4.pdf"));
        MailSettings(TransferKeys.EmailProtoImap, "EM_IMAP_PORT", "imapuser");
        // a file in the way: the inbox folder cannot be made on the first run
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(Path.Combine(DataDir, "Belegeingang"), "");

        await _email.HandleEMail();
        // Removing the blocking file between the runs lets the second run create Belegeingang.
        // After both runs the test expects the attachment there and a single mail in
        // EinkaufsMonitor.
        File.Delete(Path.Combine(DataDir, "Belegeingang"));
        await _email.HandleEMail();

        Assert.Equal(new[] { "RE-4.pdf" }, FilesIn("Belegeingang"));
        Assert.Equal((0, 1), Count("imapuser"));
    }

    /// <summary>
    /// Needs both ports: POP3 for the service and IMAP for the helpers. popuser's mail carries
    /// RE-2.pdf and RE-2.xml, and lsuser's mail carries LS-7.pdf. LsEmailUser names the second
    /// mailbox, whose file must land in LS-Erfassung.
    /// </summary>
    [ServerFact("EM_POP3_PORT", "EM_IMAP_PORT")]
    public async Task Pop3_saves_an_invoice_with_its_XML_as_one_PDF_into_the_inbox_and_delivery_notes_of_the_second_mailbox_into_LS_Erfassung_and_deletes_the_mails()
    {
        Deliver("popuser", Mail("Rechnung 2", "RE-2.pdf", "RE-2.xml"));
        Deliver("lsuser", Mail("Lieferschein 7", "LS-7.pdf"));
        MailSettings(TransferKeys.EmailProtoPop3, "EM_POP3_PORT", "popuser");
        Settings.SetValue(TransferKeys.LsEmailUser, "lsuser");

        await _email.HandleEMail();

        Assert.Empty(Errors);
        Assert.Equal(new[] { "RE-2.pdf" }, FilesIn("Belegeingang"));
        // the invoice's PDF and XML became one PDF with the XML embedded
        Assert.Contains("xrechnung.xml", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(DataDir, "Belegeingang", "RE-2.pdf"))));
        Assert.Equal(new[] { "LS-7.pdf" }, FilesIn("LS-Erfassung"));
        // Both inboxes are empty and no EinkaufsMonitor folder exists (-1), so under POP3 the
        // mails were deleted rather than moved.
        Assert.Equal((0, -1), Count("popuser"));
        Assert.Equal((0, -1), Count("lsuser"));
    }

    [ServerFact("EM_IMAP_PORT")]
    public async Task A_wrong_password_is_logged_and_leaves_the_mail_on_the_server()
    {
        Deliver("imapuser", Mail("Rechnung 3", "RE-3.pdf"));
        MailSettings(TransferKeys.EmailProtoImap, "EM_IMAP_PORT", "imapuser", password: "falsch");

        await _email.HandleEMail();

        // Expects exactly one error, the generic IMAP one. The mail stays in the inbox (1) and no
        // EinkaufsMonitor folder is created (-1).
        Assert.Equal(new[] { "Fehler beim IMAP EMail Abruf." }, Errors);
        Assert.Empty(FilesIn("Belegeingang"));
        Assert.Equal((1, -1), Count("imapuser"));
    }
}
