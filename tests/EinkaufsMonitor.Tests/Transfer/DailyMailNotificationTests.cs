/*
 * Drives DailyMailNotificationService end to end against a local SMTP server. The constructor
 * writes the SMTP and daily-mail settings, and helpers create users and invoices in the temp
 * database. Each test runs the service the way the transfer loop does, then inspects the .eml
 * files the server wrote and the error log.
 */
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Setting;
using EinkaufsMonitorBL.Setting.MailNotification;
using EinkaufsMonitorBL.Transfer;
using EinkaufsMonitorBL.Transfer.EMail;
using MimeKit;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitor.Tests.Transfer;

/// <summary>
/// DailyMailNotificationService as the transfer loop calls it (ShouldSendNotifications, then
/// SendDailyNotificationsAsync), sending through EmailSendService to the local SMTP server (aiosmtpd, STARTTLS),
/// which stores every mail as a file.
/// </summary>
public class DailyMailNotificationTests : TransferTestBase
{
    private readonly BelegDbService _belege;

    public DailyMailNotificationTests()
    {
        _belege = new BelegDbService(Storage);
        // The SMTP settings point at the local server listed in servers.env. The password is left
        // out here because each test sets its own, either the right one or a wrong one.
        Settings.SetValue(MailNotificationKeys.SmtpServer, TestServers.Host);
        Settings.SetValue(MailNotificationKeys.SmtpPort, TestServers.Get("EM_SMTP_PORT"));
        Settings.SetValue(MailNotificationKeys.SmtpUser, TestServers.Get("EM_SMTP_USER"));
        Settings.SetValue(MailNotificationKeys.SmtpFromAddress, "einkaufsmonitor@example.test");
        Settings.SetValue(MailNotificationKeys.SmtpAuth, TransferKeys.EmailAuthUserPassword);
        Settings.SetValue(MailNotificationKeys.DailyMailServiceActive, "true");
        // A target time of midnight means the daily send time has already passed whenever the test
        // runs.
        Settings.SetValue(MailNotificationKeys.DailyMailTargetDaytime, "00:00");
    }

    /// <summary>
    /// Every call builds a new instance, so a second run cannot see the first run's in-memory
    /// state.
    /// </summary>
    private DailyMailNotificationService NewService() => new(_belege, Users,
        new EmailSendService(Settings, new MicrosoftIdentityHandler(new MicrosoftIdentiyTokenCacheHelper(Settings)), SysLog, null),
        Settings, SysLog, Mandanten);

    private string User(string name, string kuerzel, bool active = true)
    {
        // The address contains the per-test Id, so mails left in the shared SMTP output folder by
        // other tests never match this user.
        var mail = $"{name}-{Id}@example.test";
        Users.Save(new User { UserName = name, FirstName = name, Abbreviation = kuerzel, Email = mail, Active = active });
        return mail;
    }

    /// <summary>An invoice of this month in the state KWP gives it: valid project, clerk set, not yet checked.</summary>
    private void Rechnung(string nummer, string sachbearbeiter, PruefungStatus sachlich = PruefungStatus.NichtGeprueft)
    {
        var beleg = new Beleg { BelegNummer = nummer, BelegArt = BelegArtHandler.FromBelegArt(BelegArt.Rechnung), BelegDatum = DateTime.Today };
        beleg.SetKwpProjektValid(true);
        beleg.SetKwpSachbearb(sachbearbeiter);
        // For NichtGeprueft no sachlich status is set at all, which gives an invoice that nobody
        // has checked yet.
        if (sachlich != PruefungStatus.NichtGeprueft)
            beleg.SetSachlichStatus(sachlich, "", "test");
        _belege.SaveBelegToDB(beleg);
    }

    /// <summary>The mails the SMTP server received for this address.</summary>
    private static MimeMessage[] MailsTo(string address) => Directory.GetFiles(TestServers.Get("EM_SMTP_OUT"), "*.eml")
        .Select(f => MimeMessage.Load(f))
        .Where(m => m.To.Mailboxes.Any(a => a.Address == address))
        .ToArray();

    /// <summary>
    /// Mirrors the transfer loop: sending happens only when ShouldSendNotifications allows it,
    /// which is what lets the tests check the once-a-day rule.
    /// </summary>
    private async Task RunAsTheTransferLoop(DailyMailNotificationService service)
    {
        if (service.ShouldSendNotifications())
            await service.SendDailyNotificationsAsync();
    }

    /// <summary>
    /// Setup: RE-4711 is open for ME, RE-4712 is already sachlich approved for ME, and RE-4713
    /// belongs to the inactive AL. SZ has no invoice. Two runs in a row must give ME exactly one
    /// mail listing only RE-4711, and nobody else any mail.
    /// </summary>
    [ServerFact("EM_SMTP_PORT")]
    public async Task Each_user_gets_one_mail_of_his_open_invoices_and_none_a_second_time_the_same_day()
    {
        // The password is stored in the form PasswordHelper.Encode produces.
        Settings.SetValue(MailNotificationKeys.SmtpPassword, PasswordHelper.Encode(TestServers.Get("EM_SMTP_PASSWORD")));
        var meier = User("meier", "ME");
        var schulz = User("schulz", "SZ");
        var inaktiv = User("alt", "AL", active: false);
        Rechnung("RE-4711", "ME");
        Rechnung("RE-4712", "ME", sachlich: PruefungStatus.Freigegeben);
        Rechnung("RE-4713", "AL");

        await RunAsTheTransferLoop(NewService());
        await RunAsTheTransferLoop(NewService());

        Assert.Empty(Errors);
        var mail = Assert.Single(MailsTo(meier));
        Assert.StartsWith("EM-Rechnungsprüfung ", mail.Subject);
        // The subject ends with today's date in brackets, written with a two-digit day and month.
        Assert.EndsWith($"({DateTime.Now:dd.MM.yyyy})", mail.Subject);
        Assert.Contains("RE-4711", mail.HtmlBody);
        Assert.DoesNotContain("RE-4712", mail.HtmlBody);
        Assert.Empty(MailsTo(schulz));
        Assert.Empty(MailsTo(inaktiv));
        // The last-notification date is stored as yyyy-MM-dd and read uncached, so the value the
        // service persisted is what gets checked.
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Settings.GetValueUncached(MailNotificationKeys.DailyMailLastNotificationDate, ""));
    }

    /// <summary>
    /// Expects no mail at all, one general send error, and one error that names the recipient's
    /// address.
    /// </summary>
    [ServerFact("EM_SMTP_PORT")]
    public async Task A_wrong_SMTP_password_sends_nothing_and_is_logged_for_the_user()
    {
        Settings.SetValue(MailNotificationKeys.SmtpPassword, PasswordHelper.Encode("falsch"));
        var meier = User("meier", "ME");
        Rechnung("RE-5000", "ME");

        await RunAsTheTransferLoop(NewService());

        Assert.Empty(MailsTo(meier));
        Assert.Contains("Fehler beim E-Mail-Versand", Errors);
        Assert.Contains($"Fehler beim Versenden der E-Mail an {meier}", Errors);
    }
}
