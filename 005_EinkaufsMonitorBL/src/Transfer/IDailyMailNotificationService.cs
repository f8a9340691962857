using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Transfer;

/// <summary>
/// Prüft ob täglich eine E-Mail versandfertig gemacht werden soll.
/// </summary>
public interface IDailyMailNotificationService
{
	/// <summary>Markiert den heutigen täglichen Benachrichtigungsversand als erledigt.</summary>
    void MarkNotificationsSentForToday();

    /// <summary>
    /// Check ShouldSendNotifications first, then mark the day sent, so mails go out only once per
    /// day.
    /// </summary>
    Task SendDailyNotificationsAsync();

	bool ShouldSendNotifications();
}
