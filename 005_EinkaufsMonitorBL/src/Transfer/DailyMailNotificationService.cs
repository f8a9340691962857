/*
 * Sends each active user with a usable e-mail address a daily HTML report of invoices that are
 * still waiting for review. A caller polls ShouldSendNotifications, which only reads state: an
 * active flag, a stored "sent today" date, an in-memory 12-hour guard, a 15-minute error back-off
 * and a configured time of day. When it returns true, the caller calls
 * SendDailyNotificationsAsync. That method loads the last twelve months of invoices once into a
 * shared field and marks the day as sent before any mail goes out. It then splits the invoices for
 * each user into own, substitute and role-based overview lists, renders and sends them, and
 * finally drops the shared list. The sent date and the last error time are written through the
 * settings service, and the checks re-read both uncached.
 */
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Setting.MailNotification;
using EinkaufsMonitorBL.Transfer.EMail;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Helper;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitorBL.Transfer;

public class DailyMailNotificationService : IDailyMailNotificationService
{
    private readonly IBelegDbService _belegDbService;
    private readonly IUserService _userService;
    private readonly IEmailSendService _emailSendService;
    private readonly ISettingsService _settingsService;
    private readonly ISysLogService _sysLogService;
    private readonly IMandantenService _mandantenService;
    /// <summary>
    /// Filled by LoadAlleRechnungen at the start of a run, read by
    /// GetRechnungenZurPruefungKategorisiert for every user, and set back to null in the finally
    /// block of SendDailyNotificationsAsync, so it only holds data during one run.
    /// </summary>
    private List<BelegData> _alleRechnungen;
    /// <summary>
    /// Category tag passed with every log entry written by this class.
    /// </summary>
    private const string DAILY_MAIL = "DAILY-MAIL";

    // Lokale Variable zur Vermeidung von Wiederholungen
    private DateTime _lastSendMarked = DateTime.MinValue;

    // Minimaler Abstand zwischen zwei Auslösungen
    private const int MIN_SEND_INTERVAL_HOURS = 12;

    public DailyMailNotificationService(
        IBelegDbService belegDbService,
        IUserService userService,
        IEmailSendService emailSendService,
        ISettingsService settingsService,
        ISysLogService sysLogService,
        IMandantenService mandantenService)
    {
        _belegDbService = belegDbService;
        _userService = userService;
        _emailSendService = emailSendService;
        _settingsService = settingsService;
        _sysLogService = sysLogService;
        _mandantenService = mandantenService;
    }

    /// <summary>
    /// Outcomes of one pass: with no eligible users, the error marker is set and the day stays
    /// unmarked. With no invoices, the day is marked as sent. Otherwise the day is marked before
    /// the loop, and one user's failure is counted without stopping the others. An exception
    /// reaching the outer catch sets the error marker, and if that happens after marking, the day
    /// marker still blocks further runs until the date changes.
    /// </summary>
    public async Task SendDailyNotificationsAsync()
    {
        try
        {
            _sysLogService.Info(DAILY_MAIL, "Starte tägliche E-Mail-Benachrichtigungen.");

            var userWithMail = GetUsersWithValidEmail();
            if (userWithMail.Count == 0)
            {
                _sysLogService.Info(DAILY_MAIL, "Keine Benutzer mit gültiger E-Mail-Adresse gefunden.");
                // Because the day marker is not written here, ShouldSendNotifications allows
                // another attempt on the same day once WasErrorInLast15Minutes stops returning
                // true.
                SetLastErrorTimestamp(); // Setze Error-Marker, um 15 Minuten zu warten
                _sysLogService.Debug(DAILY_MAIL, "Fehler-Zeitstempel gesetzt - keine gültigen Benutzer. Nächster Versuch in 15 Minuten.");
                return;
            }

            _sysLogService.Debug(DAILY_MAIL, $"Gefunden: {userWithMail.Count} Benutzer mit gültiger E-Mail-Adresse.");

            // Alle Rechnungen aus der DB laden
            LoadAlleRechnungen();

            // LoadAlleRechnungen swallows load errors and leaves an empty list, so a failed
            // database read also ends here and marks the day as sent instead of setting the error
            // marker.
            if (_alleRechnungen == null || _alleRechnungen.Count == 0)
            {
                _sysLogService.Info(DAILY_MAIL, "Keine Rechnungen gefunden - keine E-Mails versendet.");

                // Markiere als versendet, da wir E-Mail-Versand versucht haben (auch wenn keine Rechnungen)
                // So stellen wir sicher, dass der Dienst am selben Tag nicht wiederholt wird
                MarkNotificationsSentForToday();
                return;
            }

            // SOFORT markieren, dass wir heute E-Mails versenden werden
            // So wird der Dienst beim nächsten Durchlauf den gleichen Tag überspringen
            MarkNotificationsSentForToday();

            // Counters only feed the final log lines; successCount counts users who were mailed,
            // and users skipped for having no invoices count neither as success nor as error.
            int successCount = 0;
            int errorCount = 0;
            int totalRechnungen = 0;

            // Each user has an own try/catch; SendNotificationEmailAsync rethrows after logging,
            // so a failed send is logged twice, counted here, and the loop moves on to the next
            // user.
            foreach (var user in userWithMail)
            {
                try
                {
                    // Rechnungen kategorisiert abrufen (Eigene, Vertretung, Abteilungsleitung, Geschäftsführung)
                    var rechnungenKategorien = GetRechnungenZurPruefungKategorisiert(user);

                    // Wenn keine Rechnungen gefunden wurden, überspringe diesen Benutzer (keine Mail versenden)
                    if (rechnungenKategorien.GesamtAnzahl == 0)
                    {
                        // A user is skipped when the categorized lists add up to no entries
                        // according to GesamtAnzahl, for example when the personal review type is
                        // set to none and the user has no overview role.
                        _sysLogService.Debug(DAILY_MAIL, $"Keine Rechnungen zur Prüfung für Benutzer {user.UserName} gefunden - keine E-Mail versendet.");
                        continue;
                    }

                    // Summed per user, so an invoice that appears for several users (owner,
                    // substitute, department head) is counted once for each of them.
                    totalRechnungen += rechnungenKategorien.GesamtAnzahl;

                    await SendNotificationEmailAsync(user, rechnungenKategorien);
                    successCount++;
                    _sysLogService.Debug(DAILY_MAIL, $"E-Mail erfolgreich versendet an: {user.Email} ({rechnungenKategorien.GesamtAnzahl} Rechnungen)");
                }
                catch (Exception ex)
                {
                    errorCount++;
                    _sysLogService.Error(DAILY_MAIL, $"Fehler beim Versenden der E-Mail an {user.Email}", ExHelper.GetExtendedMessage("", ex));
                }
            }

            // Error-Marker löschen, da der Vorgang erfolgreich abgeschlossen wurde
            ClearLastErrorTimestamp();

            // Wenn insgesamt keine Rechnungen gefunden wurden, dann wird keine Mail verschickt
            if (totalRechnungen == 0)
            {
                // Reached only when every user was skipped; by then the day is already marked and
                // the error marker already cleared, so no retry happens today.
                _sysLogService.Info(DAILY_MAIL, "Keine Rechnungen zur Prüfung für alle Benutzer gefunden - keine E-Mails versendet.");
                return;
            }

            // Error count here covers send failures only; users whose categorization failed
            // internally come back with empty lists and are skipped silently.
            _sysLogService.Info(DAILY_MAIL, $"Tägliche E-Mail-Benachrichtigungen abgeschlossen. Erfolgreich: {successCount}, Fehler: {errorCount}");
        }
        catch (Exception ex)
        {
            // Fehlerbehandlung: Setze Error-Marker, um 15 Minuten zu warten
            SetLastErrorTimestamp();

            // Written after SetLastErrorTimestamp, which catches its own failures, so this log
            // entry is still written if storing the marker fails.
            _sysLogService.Error(DAILY_MAIL, "Unerwarteter Fehler bei täglichen E-Mail-Benachrichtigungen.", ExHelper.GetExtendedMessage("", ex));
        }
        finally
        {
            // Rechnungen-Cache leeren nach Abschluss
            _alleRechnungen = null;
        }
    }

    /// <summary>
    /// Prüft, ob die Benachrichtigungen jetzt versendet werden sollen.
    /// </summary>
    public bool ShouldSendNotifications()
    {
        // Prüfe, ob der Dienst aktiv ist
        if (!IsServiceActive())
        {
            // Checks run in a fixed order and the first failing one returns false; none of them
            // writes any marker, so polling often is harmless.
            return false;
        }

        // Prüfe, ob heute bereits versendet wurde (mit direktem DB-Read)
        if (WereNotificationsSentToday())
        {
            // WereNotificationsSentToday also returns true when the stored date cannot be read, so
            // a failing settings read blocks sending for that poll.
            return false;
        }

        // Zusätzliche Sicherheit: Prüfe lokale Variable
        if (_lastSendMarked != DateTime.MinValue)
        {
            // Example: marked at 07:00 and polled at 18:00 gives 11 hours, below 12, so false even
            // if the stored date was reset; after a process restart the field is MinValue again
            // and this check is skipped.
            var hoursSinceLastSend = (DateTime.Now - _lastSendMarked).TotalHours;

            if (hoursSinceLastSend < MIN_SEND_INTERVAL_HOURS)
            {
                return false;
            }
        }

        // 15-Minuten-Error-Check: Kürzlich aufgetretener Fehler?
        if (WasErrorInLast15Minutes())
        {
            // A recent failure within 15 minutes suppresses the attempt even when the target time
            // has passed and nothing was sent today.
            return false;
        }

        // Prüfe, ob die Zielzeit erreicht wurde
        if (!IsTargetTimeReached())
        {
            // Only the time of day is compared, so any poll after the target time on an unmarked
            // day qualifies; with a target of 08:00 a first poll at 14:30 still sends that day.
            return false;
        }

        // True only means the caller may start a run; SendDailyNotificationsAsync writes the day
        // marker itself.
        return true;
    }

    /// <summary>
    /// Markiert Benachrichtigungen als für heute versendet.
    /// </summary>
    public void MarkNotificationsSentForToday()
    {
        // Stored as a local yyyy-MM-dd string; WereNotificationsSentToday compares it by exact
        // string equality against the same format, so both places must keep one format.
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        // If this write throws, the method leaves before the in-memory guard is set, and inside
        // SendDailyNotificationsAsync the exception reaches the outer catch, which sets the error
        // marker.
        _settingsService.SetValue(MailNotificationKeys.DailyMailLastNotificationDate, today);
        // Second, process-local guard used by ShouldSendNotifications for the 12-hour interval,
        // independent of the stored date.
        _lastSendMarked = DateTime.Now;

        _sysLogService.Debug(DAILY_MAIL, $"Benachrichtigungen für heute ({today}) als versendet markiert.");
    }

    /// <summary>
    /// Prüft, ob der Dienst aktiv ist.
    /// </summary>
    private bool IsServiceActive()
    {
        try
        {
            return _settingsService.GetBoolValue(MailNotificationKeys.DailyMailServiceActive);
        }
        catch (Exception)
        {
            // Bei Ausnahme: Dienst als inaktiv betrachten (Sicherer Default)
            return false;
        }
    }

    /// <summary>
    /// Returns the stored review type only when it equals one of the four known constants; an
    /// empty, unknown or differently cased value, or a read failure, yields defaultValue.
    /// </summary>
    private string GetPruefungsart(string settingKey, string defaultValue)
    {
        try
        {
            var v = _settingsService.GetValue(settingKey, "");
            if (v == MailNotificationKeys.DailyMailPruefungsartKeine || v == MailNotificationKeys.DailyMailPruefungsartSachlich
                || v == MailNotificationKeys.DailyMailPruefungsartFachlich || v == MailNotificationKeys.DailyMailPruefungsartBeides)
            {
                return v;
            }

            return defaultValue;
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Matches when the configured review type is still open on the invoice; the "none" type and
    /// any unknown value match nothing, so the personal lists stay empty.
    /// </summary>
    private static bool MatchesPruefungsart(BelegData b, string pruefungsart)
    {
        // Open means exactly NichtGeprueft; every other status counts as done for the daily mail.
        var sachlichOffen = b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft;
        var fachlichOffen = b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft;

        if (pruefungsart == MailNotificationKeys.DailyMailPruefungsartSachlich)
        {
            return sachlichOffen;
        }
        if (pruefungsart == MailNotificationKeys.DailyMailPruefungsartFachlich)
        {
            return fachlichOffen;
        }
        if (pruefungsart == MailNotificationKeys.DailyMailPruefungsartBeides)
        {
            return sachlichOffen || fachlichOffen;
        }
        return false;
    }

    /// <summary>
    /// Decides whether an invoice gets a row in the role overview, given whether it is already in
    /// the personal lists and which review types each block shows.
    /// </summary>
    private static bool BenoetigtUebersichtsZeile(BelegData b, bool bereitsInPersoenlicherListe, string persoenlichePruefungsart, string uebersichtPruefungsart)
    {
        var sachlichOffen = b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft;
        var fachlichOffen = b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft;

        // Relevant nur die Prüfungsart, die in der Übersicht angezeigt wird
        var sachlichInUebersicht = sachlichOffen && (uebersichtPruefungsart == MailNotificationKeys.DailyMailPruefungsartSachlich || uebersichtPruefungsart == MailNotificationKeys.DailyMailPruefungsartBeides);
        var fachlichInUebersicht = fachlichOffen && (uebersichtPruefungsart == MailNotificationKeys.DailyMailPruefungsartFachlich || uebersichtPruefungsart == MailNotificationKeys.DailyMailPruefungsartBeides);
        // Invoices with no open review of the kind the overview shows never get an overview row,
        // whatever the personal block contains.
        if (!sachlichInUebersicht && !fachlichInUebersicht)
        {
            return false;
        }

        // Invoices not already listed personally need no further check.
        if (!bereitsInPersoenlicherListe)
        {
            return true;
        }

        // Steht die Rechnung bereits im persönlichen Block, nur zeigen,
        // wenn sie in der Übersicht mindestens eine Prüfung hat,
        // die im persönlichen Block nicht enthalten ist
        var persoenlichDecktSachlichAb = persoenlichePruefungsart == MailNotificationKeys.DailyMailPruefungsartSachlich
                                         || (persoenlichePruefungsart == MailNotificationKeys.DailyMailPruefungsartBeides && sachlichOffen);
        var persoenlichDecktFachlichAb = persoenlichePruefungsart == MailNotificationKeys.DailyMailPruefungsartFachlich
                                         || (persoenlichePruefungsart == MailNotificationKeys.DailyMailPruefungsartBeides && fachlichOffen);

        // Example: personal type sachlich, overview type beides. An invoice with both reviews open
        // that is already in the personal list gets a row, because the open fachlich review is not
        // covered. With only sachlich open it gets none, because the personal block already shows
        // that review.
        return (sachlichInUebersicht && !persoenlichDecktSachlichAb)
               || (fachlichInUebersicht && !persoenlichDecktFachlichAb);
    }

    /// <summary>
    /// Prüft, ob heute bereits Benachrichtigungen versendet wurden.
    /// </summary>
    private bool WereNotificationsSentToday()
    {
        // Lese frisch aus der DB (Cache umgangen), um Doppelversand zu verhindern.
        // Bei Fehler: Fail-Safe, Versand überspringen statt riskieren.
        try
        {
            // Uncached read, so a marker written by another run or process is seen on the next
            // poll.
            var lastNotificationDate = _settingsService.GetValueUncached(MailNotificationKeys.DailyMailLastNotificationDate, "");
            var today = DateTime.Now.ToString("yyyy-MM-dd");

            // An empty stored value never equals today's date; after midnight the new date no
            // longer matches, which opens the next day.
            return lastNotificationDate == today;
        }
        catch (Exception ex)
        {
            _sysLogService.Error(DAILY_MAIL, "Fehler beim Lesen des Versand-Markers - E-Mail-Versand wird übersprungen.", ExHelper.GetExtendedMessage("", ex));
            return true;
        }
    }

    /// <summary>
    /// Prüft, ob die Zielzeit erreicht wurde.
    /// </summary>
    private bool IsTargetTimeReached()
    {
        var targetTime = GetTargetTime();
        var now = DateTime.Now;
        var currentTime = now.TimeOfDay;

        // Stays true from the target time until midnight, so the date marker and interval checks
        // are what limit sending to one run a day.
        return currentTime >= targetTime;
    }

    /// <summary>
    /// Liest die Zielzeit aus den Einstellungen.
    /// </summary>
    private TimeSpan GetTargetTime()
    {
        try
        {
            var timeString = _settingsService.GetValue(MailNotificationKeys.DailyMailTargetDaytime, "");

            // TimeSpan.TryParse accepts values such as "06:30" and also a bare number as days,
            // e.g. "7" becomes seven days, which no time of day reaches, so IsTargetTimeReached
            // would then stay false.
            if (TimeSpan.TryParse(timeString, out var targetTime))
            {
                return targetTime;
            }

            // Default: 08:00
            return new TimeSpan(8, 0, 0);
        }
        catch (Exception)
        {
            return new TimeSpan(8, 0, 0);
        }
    }

    /// <summary>
    /// Holt alle Benutzer mit gültiger E-Mail-Adresse.
    /// </summary>
    private List<User> GetUsersWithValidEmail()
    {
        try
        {
            // Inactive users and users without a usable address are filtered out here, so later
            // steps can use user.Email directly.
            var allUsers = _userService.GetAllUser();

            // Filter: Nur aktive Benutzer mit gültiger E-Mail-Adresse
            var usersWithValidEmail = allUsers
                .Where(u => u.Active &&
                            !string.IsNullOrWhiteSpace(u.Email) &&
                            IsValidEmail(u.Email))
                .ToList();

            return usersWithValidEmail;
        }
        catch (Exception ex)
        {
            _sysLogService.Error(DAILY_MAIL, "Fehler beim Abrufen der Benutzer.", ExHelper.GetExtendedMessage("", ex));
            // An empty list on failure makes SendDailyNotificationsAsync treat it as "no users"
            // and set the error marker, so the run is retried after 15 minutes.
            return new List<User>();
        }
    }

    /// <summary>
    /// Prüft, ob eine E-Mail-Adresse gültig ist (einfache Validierung).
    /// </summary>
    private bool IsValidEmail(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return false;
        }

        try
        {
            // Validierung über MailAddress
            var addr = new System.Net.Mail.MailAddress(email);
            // MailAddress also accepts forms with a display name, whose Address part then differs
            // from the input; the equality check rejects those, so only a bare address passes.
            return addr.Address == email;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Ermittelt alle Rechnungen zur Prüfung für einen bestimmten Benutzer.
    /// Sortiert nach Skontodatum bzw. Fälligkeitsdatum.
    /// </summary>
    private RechnungenKategorien GetRechnungenZurPruefungKategorisiert(User user)
    {
        // Created before the try so the catch can return whatever was filled before the failure,
        // which may be a partial result.
        var kategorien = new RechnungenKategorien();

        try
        {
            _sysLogService.Debug(DAILY_MAIL, $"Ermittle Rechnungen zur Prüfung für Benutzer: {user.UserName}");

            // Prüfe ob Rechnungen geladen wurden
            if (_alleRechnungen == null || _alleRechnungen.Count == 0)
            {
                _sysLogService.Debug(DAILY_MAIL, "Keine Rechnungen verfügbar.");
                // Defensive check for calls outside a run, when the shared list is null.
                return kategorien;
            }

            // Filter: Nur Rechnungen im Prüfstatus 0 und Projekt-Nr gültig und KWP-Sachbearbeiter gesetzt
            var filtered = _alleRechnungen
                .Where(r => r.EingangStatus == 0
                            && r.KwpProjektValid
                            && !string.IsNullOrEmpty(r.GetKwpSachbearb()))
                .ToList();

            // Persönliche Prüfpflichten (konfigurierbar: Sachlich / Fachlich / Beides / Keine)
            var persoenlichePruefungsart = GetPruefungsart(MailNotificationKeys.DailyMailPersoenlichePruefungsart, MailNotificationKeys.DailyMailPruefungsartSachlich);
            // Falls back to sachlich when the personal setting is missing or invalid, and the
            // chosen type is stored so the mail body can label the block.
            kategorien.PersoenlichePruefungsart = persoenlichePruefungsart;

            // With "none", both personal lists keep their initial contents and only the overview
            // can produce rows.
            if (persoenlichePruefungsart != MailNotificationKeys.DailyMailPruefungsartKeine)
            {
                // Filtered once for both personal lists, so own and substitute invoices use the
                // same review-type rule.
                var persoenlichefiltered = filtered.Where(b => MatchesPruefungsart(b, persoenlichePruefungsart)).ToList();

                // Eigene Rechnungen: Sachbearb = eigenes Kürzel
                kategorien.EigeneRechnungen = persoenlichefiltered
                    .Where(b => b.GetKwpSachbearb() == user.Abbreviation)
                    .OrderBy(b => b.SkontoDatum1 ?? b.FaelligkeitsDatum ?? DateTime.MaxValue)
                    .ToList();

                // Vertretungs-Rechnungen: Sachbearb = Kürzel von Personen, die man vertritt
                var vertretungen = GetVertretungenForUser(user);
                // Abbreviations are compared exactly with GetKwpSachbearb; an invoice whose clerk
                // is the user and who is also listed in the user's own Substitutes appears in both
                // lists.
                if (vertretungen.Count > 0)
                {
                    // Example for the order used here and below: an invoice with a discount date
                    // on the 5th comes before one with no discount date but due on the 10th;
                    // invoices with neither date sort last via DateTime.MaxValue.
                    kategorien.VertretungsRechnungen = persoenlichefiltered
                        .Where(b => vertretungen.Contains(b.GetKwpSachbearb()))
                        .OrderBy(b => b.SkontoDatum1 ?? b.FaelligkeitsDatum ?? DateTime.MaxValue)
                        .ToList();
                }
            }

            _sysLogService.Debug(DAILY_MAIL, $"Für Benutzer {user.UserName}: Persönliche Prüfungsart '{persoenlichePruefungsart}' " +
                $"(Eigene: {kategorien.EigeneRechnungen.Count}, Vertretung: {kategorien.VertretungsRechnungen.Count})");

            // Übersichts-Rechnungen basierend auf Benutzerrollen (Abteilungsleitung / Geschäftsführung)
            List<BelegData> uebersichtRechnungen = null;
            string uebersichtPruefungsart = null;
            // Null roles become an empty string so the Contains checks below cannot throw.
            var userRoles = user.UserRoles ?? string.Empty;

            if (string.IsNullOrWhiteSpace(userRoles))
            {
                _sysLogService.Debug(DAILY_MAIL, $"Benutzer {user.UserName} hat keine Rollen zugewiesen - keine Rollen-Übersicht.");
            }

            // Role detection is a substring match on the roles string; Geschäftsführung is checked
            // first, so a user holding both roles only gets the company-wide view.
            if (userRoles.Contains("Geschäftsführung"))
            {
                // The overview type defaults to fachlich, unlike the personal default of sachlich.
                uebersichtPruefungsart = GetPruefungsart(MailNotificationKeys.DailyMailGeschaeftsfuehrungPruefungsart, MailNotificationKeys.DailyMailPruefungsartFachlich);
                uebersichtRechnungen = filtered; // Alle Rechnungen (firmenweit), unabhaengig von der Abteilung
                kategorien.UebersichtScopeLabel = "Firmenweite Übersicht";
            }
            else if (userRoles.Contains("Abteilungsleitung"))
            {
                uebersichtPruefungsart = GetPruefungsart(MailNotificationKeys.DailyMailAbteilungsleitungPruefungsart, MailNotificationKeys.DailyMailPruefungsartFachlich);
                // Department scope keeps only invoices whose department number is in the user's
                // Departments.
                uebersichtRechnungen = filtered.Where(b => user.Departments.Contains(b.KwpAbtNr)).ToList();
                kategorien.UebersichtScopeLabel = "Übersicht Ihrer Abteilung";
            }

            // Übersicht befüllen, sofern der Benutzer für sie in Frage kommt und die
            // konfigurierte Prüfart nicht auf 'Keine' steht
            if (uebersichtRechnungen != null && uebersichtPruefungsart != MailNotificationKeys.DailyMailPruefungsartKeine)
            {
                // Eigene + Vertretungs-Rechnungen nur zeigen, wenn die Übersicht
                // zusätzliche offene Prüfungen enthält
                var bereitsGezeigt = new HashSet<BelegData>(kategorien.EigeneRechnungen.Concat(kategorien.VertretungsRechnungen));

                // The overview holds the same instances taken from the shared list, so the set
                // above recognises invoices already placed in the personal lists. The overview
                // type is only set here, so it stays unset when the user has no overview.
                kategorien.UebersichtPruefungsart = uebersichtPruefungsart;
                // Rows filtered by BenoetigtUebersichtsZeile so an invoice appears in the overview
                // only when it adds a review the personal block does not show.
                kategorien.UebersichtRechnungen = uebersichtRechnungen
                    .Where(b => BenoetigtUebersichtsZeile(b, bereitsGezeigt.Contains(b), persoenlichePruefungsart, uebersichtPruefungsart))
                    .OrderBy(b => b.SkontoDatum1 ?? b.FaelligkeitsDatum ?? DateTime.MaxValue)
                    .ToList();
            }

            return kategorien;
        }
        catch (Exception ex)
        {
            _sysLogService.Error(DAILY_MAIL, $"Fehler beim Ermitteln der Rechnungen zur Prüfung für Benutzer {user.UserName}.", ExHelper.GetExtendedMessage("", ex));
            // Errors are logged and swallowed here, so the caller sees an empty or partial result
            // and skips the user instead of counting an error.
            return kategorien;
        }
    }

    /// <summary>
    /// Ermittelt alle Benutzer, die von einem bestimmten Benutzer vertreten werden (Substitute).
    /// Gibt die Kürzel (Abbreviation) der vertretenen Benutzer zurück.
    /// </summary>
    private List<string> GetVertretungenForUser(User user)
    {
        var vertretungen = new List<string>();

        // No substitutes configured gives an empty list, which skips the substitute list entirely.
        if (user == null || string.IsNullOrEmpty(user.Substitutes))
        {
            return vertretungen;
        }

        // Substitutes ist ein String mit Semikolon-getrennten Einträgen
        var vertretungsNamen = user.Substitutes.Split(';');

        // Example: "XY; ZW;;" splits into four parts, and trimming plus dropping empty parts
        // leaves XY and ZW.
        foreach (var name in vertretungsNamen)
        {
            var trimmedName = name.Trim();
            if (!string.IsNullOrEmpty(trimmedName))
            {
                vertretungen.Add(trimmedName);
            }
        }

        return vertretungen;
    }

    /// <summary>
    /// Sendet eine Benachrichtigungs-E-Mail an einen Benutzer.
    /// </summary>
    private async Task SendNotificationEmailAsync(User user, RechnungenKategorien rechnungen)
    {
        try
        {
            // Erstelle E-Mail-Betreff
            string subject = GetEmailSubject(rechnungen);

            // Erstelle E-Mail-Inhalt
            string body = await CreateEmailBodyAsync(user, rechnungen);

            // Sende E-Mail als HTML
            var success = await _emailSendService.SendHtmlEmailAsync(user.Email, subject, body);

            // A false return is turned into an exception so the caller's per-user catch counts it
            // as an error.
            if (!success)
            {
                throw new Exception("E-Mail konnte nicht versendet werden - SendEmailAsync returnierte false");
            }
        }
        catch (Exception ex)
        {
            _sysLogService.Error(DAILY_MAIL, $"Fehler beim Erstellen/Versenden der E-Mail für {user.Email}", ExHelper.GetExtendedMessage("", ex));
            // Rethrown so SendDailyNotificationsAsync can count the failure and continue with the
            // next user.
            throw;
        }
    }

    /// <summary>
    /// Text placed before "Prüfung" in headings and summary lines; an unknown, "none" or unset type
    /// gives an empty label.
    /// </summary>
    private static string GetPruefungsArtLabel(string pruefungsart)
    {
        if (pruefungsart == MailNotificationKeys.DailyMailPruefungsartSachlich)
        {
            return "Sachliche";
        }
        if (pruefungsart == MailNotificationKeys.DailyMailPruefungsartFachlich)
        {
            return "Fachliche";
        }
        if (pruefungsart == MailNotificationKeys.DailyMailPruefungsartBeides)
        {
            return "Sachliche und Fachliche";
        }
        return string.Empty;
    }

    /// <summary>
    /// Used only in the extra column that appears when a block shows both review types.
    /// </summary>
    private static string GetOffenePruefungLabel(BelegData b)
    {
        var sachlichOffen = b.GetSachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft;
        var fachlichOffen = b.GetFachlichStatus(out _, out _) == PruefungStatus.NichtGeprueft;

        if (sachlichOffen && fachlichOffen)
        {
            return "Sachlich, Fachlich";
        }
        if (sachlichOffen)
        {
            return "Sachlich";
        }
        if (fachlichOffen)
        {
            return "Fachlich";
        }
        return "-";
    }

    /// <summary>
    /// Erstellt den Betreff der E-Mail.
    /// </summary>
    private string GetEmailSubject(RechnungenKategorien rechnungen)
    {
        var today = DateTime.Now.ToString("dd.MM.yyyy");

        var mandantName = _mandantenService.CurrentMandant?.MandantenName;
        // Example: a tenant named Nord produces "Mandant:Nord " in the subject, before the date in
        // parentheses; without a tenant name the prefix is empty.
        var mandantPrefix = string.IsNullOrEmpty(mandantName) ? string.Empty : "Mandant:" + mandantName + " ";

        return $"EM-Rechnungsprüfung {mandantPrefix}({today})";
    }

    /// <summary>
    /// Erstellt den E-Mail-Inhalt mit HTML-Formatierung.
    /// </summary>
    private async Task<string> CreateEmailBodyAsync(User user, RechnungenKategorien rechnungen)
    {
        // Contains no await, so it completes synchronously; the whole body is assembled by string
        // concatenation in block order: summary, own, substitute, overview, footer.
        try
        {
            var today = DateTime.Now.ToString("dd.MM.yyyy");
            // The greeting uses the first name when present, otherwise the user name.
            var userName = !string.IsNullOrEmpty(user.FirstName) ? user.FirstName : user.UserName;

            var mandantName = _mandantenService.CurrentMandant?.MandantenName;
            var mandantPrefix = string.IsNullOrEmpty(mandantName) ? string.Empty : "Mandant:" + mandantName + " ";

            var persoenlicheLabel = GetPruefungsArtLabel(rechnungen.PersoenlichePruefungsart);
            var uebersichtLabel = GetPruefungsArtLabel(rechnungen.UebersichtPruefungsart);
            // When the personal type is beides, an extra "Offene Prüfung(en)" column names which
            // reviews are still open per row; the overview has its own flag below.
            var persoenlichKombiniert = rechnungen.PersoenlichePruefungsart == MailNotificationKeys.DailyMailPruefungsartBeides;
            var uebersichtKombiniert = rechnungen.UebersichtPruefungsart == MailNotificationKeys.DailyMailPruefungsartBeides;

            // HTML-Inhalt mit Tabelle erstellen
            string html = $@"
<html>
<head>
    <style>
        body {{ font-family: Arial, sans-serif; margin: 20px; }}
        h1 {{ color: #2c3e50; }}
        h2 {{ color: #34495e; }}
        h3 {{ color: #7f8c8d; margin-top: 20px; }}
        table {{ border-collapse: collapse; width: 100%; margin: 10px 0; }}
        th, td {{ border: 1px solid #ddd; padding: 8px; text-align: left; }}
        th {{ background-color: #f2f2f2; }}
        .summary {{ background-color: #e8f4f8; padding: 15px; border-left: 4px solid #3498db; margin: 15px 0; }}
        .category {{ background-color: #f9f9f9; padding: 10px; margin: 15px 0; border-left: 4px solid #95a5a6; }}
        .footer {{ margin-top: 30px; font-size: 0.9em; color: #7f8c8d; }}
    </style>
</head>
<body>
    <h2>Rechnungsprüfungsreport {mandantPrefix}</h2>
    <p>Hallo {userName},</p>
    <p>hier ist Ihr Überblick über ausstehende Rechnungsprüfungen vom {today}.</p>
    
    <div class='summary'>
        <h3>Übersicht</h3>
        <ul>";

            // Übersicht anzeigen
            if (rechnungen.EigeneRechnungen.Count > 0)
            {
                // Summary items appear only for non-empty lists, matching the tables that follow.
                html += $@"
            <li><strong>{persoenlicheLabel} Prüfung Rechnungen zugeordnet:</strong> {rechnungen.EigeneRechnungen.Count}</li>";
            }
            if (rechnungen.VertretungsRechnungen.Count > 0)
            {
                html += $@"
            <li><strong>{persoenlicheLabel} Prüfung Rechnungen in Vertretung:</strong> {rechnungen.VertretungsRechnungen.Count}</li>";
            }
            if (rechnungen.UebersichtRechnungen.Count > 0)
            {
                html += $@"
            <li><strong>{uebersichtLabel} Prüfung Rechnungen ({rechnungen.UebersichtScopeLabel}):</strong> {rechnungen.UebersichtRechnungen.Count}</li>";
            }

            html += @"
        </ul>
    </div>";

            // Eigene Rechnungen anzeigen
            if (rechnungen.EigeneRechnungen.Count > 0)
            {
                // The own-invoice table has no clerk column, since every row belongs to the
                // recipient.
                html += $@"
    <div class='category'>
        <h2>{persoenlicheLabel} Prüfung offen</h2>
    </div>
    <table>
        <tr>
            <th>Rechnungsnummer</th>
            <th>Betrag</th>
            <th>Skonto</th>
            <th>Fälligkeit</th>
            <th>Datum</th>
            <th>Projekt/Bestellung</th>
            <th>Lieferant</th>{(persoenlichKombiniert ? "\n            <th>Offene Prüfung(en)</th>" : "")}
        </tr>";

                foreach (var b in rechnungen.EigeneRechnungen)
                {
                    // Example: project 4711 and order 815 give "P: 4711<br/>B: 815"; only one of
                    // them gives just that part; neither gives an empty cell.
                    var projectBestellInfo   = string.Empty;
                    if (!string.IsNullOrEmpty(b.ProjektNummer))
                    {
                        projectBestellInfo = "P: " + b.ProjektNummer;
                    }
                    if (!string.IsNullOrEmpty(b.BestellNummer))
                    {
                        if (!string.IsNullOrEmpty(projectBestellInfo))
                        {
                            projectBestellInfo += "<br/>";
                        }
                        projectBestellInfo += "B: " + b.BestellNummer;
                    }

                    var skontoDate = b.SkontoDatum1.HasValue ? b.SkontoDatum1.Value.ToString("dd.MM.yyyy") : "-";
                    // Amounts use the :C format and therefore the current culture's currency
                    // symbol and separators.
                    html += $@"
        <tr>
            <td>{b.BelegNummer}</td>
            <td>{b.NettoGesamtBetrag:C}</td>
            <td>{skontoDate}</td>
            <td>{(b.FaelligkeitsDatum.HasValue ? b.FaelligkeitsDatum.Value.ToString("dd.MM.yyyy") : "-")}</td>
            <td>{b.BelegDatum:dd.MM.yyyy}</td>
            <td>{projectBestellInfo}</td>
            <td>{b.LieferantAdressKuerzel}</td>{(persoenlichKombiniert ? "\n            <td>" + GetOffenePruefungLabel(b) + "</td>" : "")}
        </tr>";
                }
                html += "</table>";
            }

            // Vertretungs-Rechnungen anzeigen
            if (rechnungen.VertretungsRechnungen.Count > 0)
            {
                // Unlike the own table, this one adds a Prüfer column, because the rows belong to
                // the people the user stands in for.
                html += $@"
    <div class='category'>
        <h2>Vertretungs-Rechnungen</h2>
        <p style='font-size: 0.9em;'>Sie vertreten die Prüfer dieser Rechnungen.</p>
    </div>
    <table>
        <tr>
            <th>Rechnungsnummer</th>
            <th>Betrag</th>
            <th>Skonto</th>
            <th>Fälligkeit</th>
            <th>Datum</th>
            <th>Projekt/Bestellung</th>
            <th>Lieferant</th>
            <th>Prüfer</th>{(persoenlichKombiniert ? "\n            <th>Offene Prüfung(en)</th>" : "")}
        </tr>";

                foreach (var b in rechnungen.VertretungsRechnungen)
                {
                    var projectBestellInfo   = string.Empty;
                    if (!string.IsNullOrEmpty(b.ProjektNummer))
                    {
                        projectBestellInfo = "P: " + b.ProjektNummer;
                    }
                    if (!string.IsNullOrEmpty(b.BestellNummer))
                    {
                        if (!string.IsNullOrEmpty(projectBestellInfo))
                        {
                            projectBestellInfo += "<br/>";
                        }
                        projectBestellInfo += "B: " + b.BestellNummer;
                    }

                    var sachbearbKuerzel = b.GetKwpSachbearb();
                    var skontoDate = b.SkontoDatum1.HasValue ? b.SkontoDatum1.Value.ToString("dd.MM.yyyy") : "-";
                    html += $@"
        <tr>
            <td>{b.BelegNummer}</td>
            <td>{b.NettoGesamtBetrag:C}</td>
            <td>{skontoDate}</td>
            <td>{(b.FaelligkeitsDatum.HasValue ? b.FaelligkeitsDatum.Value.ToString("dd.MM.yyyy") : "-")}</td>
            <td>{b.BelegDatum:dd.MM.yyyy}</td>
            <td>{projectBestellInfo}</td>
            <td>{b.LieferantAdressKuerzel}</td>
            <td>{(string.IsNullOrEmpty(sachbearbKuerzel) ? "-" : sachbearbKuerzel)}</td>{(persoenlichKombiniert ? "\n            <td>" + GetOffenePruefungLabel(b) + "</td>" : "")}
        </tr>";
                }
                html += "</table>";
            }

            // Übersicht (Abteilungsleitung/Geschäftsführung) anzeigen
            if (rechnungen.UebersichtRechnungen.Count > 0)
            {
                // The overview block uses its own label and combined flag, so its columns can
                // differ from those of the personal tables.
                html += $@"
    <div class='category'>
        <h2>{uebersichtLabel} Prüfung offen</h2>
        <p style='font-size: 0.9em;'>{rechnungen.UebersichtScopeLabel}</p>
    </div>
    <table>
        <tr>
            <th>Rechnungsnummer</th>
            <th>Betrag</th>
            <th>Skonto</th>
            <th>Fälligkeit</th>
            <th>Datum</th>
            <th>Projekt/Bestellung</th>
            <th>Lieferant</th>
            <th>Sachbearbeiter</th>{(uebersichtKombiniert ? "\n            <th>Offene Prüfung(en)</th>" : "")}
        </tr>";

                foreach (var b in rechnungen.UebersichtRechnungen)
                {
                    var projectBestellInfo   = string.Empty;
                    if (!string.IsNullOrEmpty(b.ProjektNummer))
                    {
                        projectBestellInfo = "P: " + b.ProjektNummer;
                    }
                    if (!string.IsNullOrEmpty(b.BestellNummer))
                    {
                        if (!string.IsNullOrEmpty(projectBestellInfo))
                        {
                            projectBestellInfo += "<br/>";
                        }
                        projectBestellInfo += "B: " + b.BestellNummer;
                    }

                    var sachbearbKuerzel = b.GetKwpSachbearb();
                    var skontoDate = b.SkontoDatum1.HasValue ? b.SkontoDatum1.Value.ToString("dd.MM.yyyy") : "-";
                    html += $@"
        <tr>
            <td>{b.BelegNummer}</td>
            <td>{b.NettoGesamtBetrag:C}</td>
            <td>{skontoDate}</td>
            <td>{(b.FaelligkeitsDatum.HasValue ? b.FaelligkeitsDatum.Value.ToString("dd.MM.yyyy") : "-")}</td>
            <td>{b.BelegDatum:dd.MM.yyyy}</td>
            <td>{projectBestellInfo}</td>
            <td>{b.LieferantAdressKuerzel}</td>
            <td>{(string.IsNullOrEmpty(sachbearbKuerzel) ? "-" : sachbearbKuerzel)}</td>{(uebersichtKombiniert ? "\n            <td>" + GetOffenePruefungLabel(b) + "</td>" : "")}
        </tr>";
                }
                html += "</table>";
            }

            // Footer closes the document; every branch above appends complete tables, so the
            // markup stays balanced.
            html += @"
    <div class='footer'>
        <p>Diese E-Mail wurde automatisch vom EinkaufsMonitor-System generiert.</p>
        <p>Bei Fragen wenden Sie sich bitte an Ihren Systemadministrator.</p>
    </div>
</body>
</html>";

            return html;
        }
        catch (Exception ex)
        {
            // If building the HTML throws, a short plain-text message with the total count is
            // returned, and the caller still sends it through SendHtmlEmailAsync.
            _sysLogService.Error(DAILY_MAIL, "Fehler beim Erstellen des E-Mail-Bodys.", ExHelper.GetExtendedMessage("", ex));

            // Fallback: Einfacher Text
            var userName = !string.IsNullOrEmpty(user.FirstName) ? user.FirstName : user.UserName;
            return $"Hallo {userName},\n\n" +
                   $"es sind {rechnungen.GesamtAnzahl} Rechnung(en) zur Prüfung vorhanden.\n\n" +
                   "Bitte loggen Sie sich in den EinkaufsMonitor ein, um die Rechnungen zu prüfen.\n\n" +
                   "Diese E-Mail wurde automatisch generiert.";
        }
    }

    /// <summary>
    /// Prüft, ob in den letzten 15 Minuten ein Fehler aufgetreten ist.
    /// </summary>
    private bool WasErrorInLast15Minutes()
    {
        try
        {
            // Uncached, so an error recorded by another run is seen immediately.
            var lastErrorDateString = _settingsService.GetValueUncached(MailNotificationKeys.DailyMailLastErrorDate, "");
            if (string.IsNullOrEmpty(lastErrorDateString))
            {
                return false;
            }

            if (DateTime.TryParse(lastErrorDateString, out DateTime lastErrorDate))
            {
                var minutesSinceLastError = (DateTime.Now - lastErrorDate).TotalMinutes;
                // Example: error stored at 10:00:00; a poll at 10:14 gives 14 minutes and blocks,
                // a poll at 10:16 passes. A timestamp in the future gives a negative value and
                // also blocks.
                return minutesSinceLastError < 15;
            }

            // An unparseable stored value counts as no recent error.
            return false;
        }
        catch (Exception)
        {
            // Read errors count as no recent error, unlike WereNotificationsSentToday, which
            // blocks on read errors.
            return false;
        }
    }

    /// <summary>
    /// Setzt den Error-Timestamp auf die aktuelle Zeit.
    /// </summary>
    private void SetLastErrorTimestamp()
    {
        try
        {
            // Written with seconds so WasErrorInLast15Minutes can parse it back with
            // DateTime.TryParse.
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            _settingsService.SetValue(MailNotificationKeys.DailyMailLastErrorDate, now);
            _sysLogService.Debug(DAILY_MAIL, $"Fehler-Zeitstempel gesetzt: {now}");
        }
        catch (Exception ex)
        {
            // Failures are only logged, so a run that could not store its error marker may be
            // retried on the next poll.
            _sysLogService.Error(DAILY_MAIL, "Fehler beim Setzen des Error-Zeitstempels.", ExHelper.GetExtendedMessage("", ex));
        }
    }

    /// <summary>
    /// Löscht den gespeicherten Error-Timestamp (bei erfolgreicher Operation).
    /// </summary>
    private void ClearLastErrorTimestamp()
    {
        try
        {
            // Storing an empty value makes WasErrorInLast15Minutes return false at its first
            // check.
            _settingsService.SetValue(MailNotificationKeys.DailyMailLastErrorDate, "");
        }
        catch (Exception ex)
        {
            _sysLogService.Error(DAILY_MAIL, "Fehler beim Löschen des Error-Zeitstempels.", ExHelper.GetExtendedMessage("", ex));
        }
    }

    /// <summary>
    /// Lädt alle Rechnungen einmal aus der DB.
    /// </summary>
    private void LoadAlleRechnungen()
    {
        try
        {
            // Nur Rechnungen der letzten 12 Monate laden (ab Monatsanfang)
            var dateMinus12Months = DateTime.Now.AddMonths(-12);
            // The start is the first day of the month twelve months back, so a run on the 18th of
            // a month covers about twelve and a half months.
            var startDate = new DateTime(dateMinus12Months.Year, dateMinus12Months.Month, 1);

            // Hole alle Rechnungen ab dem Stichdatum aus DB
            var rechnungenFromDb = _belegDbService.GetRechnungAbStartDatum(startDate);

            // Konvertiere zu BelegData
            _alleRechnungen = rechnungenFromDb.Select(b => new BelegData(b)).ToList();

            _sysLogService.Debug(DAILY_MAIL, $"Rechnungen geladen: {_alleRechnungen.Count} ab {startDate:yyyy-MM-dd}");
        }
        catch (Exception ex)
        {
            _sysLogService.Error(DAILY_MAIL, "Fehler beim Laden der Rechnungen.", ExHelper.GetExtendedMessage("", ex));
            // Replaced with an empty list rather than null, so the caller sees "no invoices" and
            // marks the day as sent.
            _alleRechnungen = new List<BelegData>();
        }
    }
}
