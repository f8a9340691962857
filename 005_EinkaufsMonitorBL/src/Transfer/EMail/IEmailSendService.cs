/*
 * Sends plain or HTML email, each with or without a cc address, and reports success as a bool.
 * SetSettingsKeys supplies the keys under which the email settings are looked up.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Transfer.EMail;

public interface IEmailSendService
{
    void SetSettingsKeys(EmailSettingsKeys keys);

    Task<bool> SendEmailAsync(
        string to,
        string subject,
        string body,
        IEnumerable<string> attachmentPaths = null,
        bool allowInteractive = false);

    /// <summary>
    /// The cc overload inserts cc after to; attachments default to null and interactive mode to
    /// false.
    /// </summary>
    Task<bool> SendEmailAsync(
        string to,
        string cc,
        string subject,
        string body,
        IEnumerable<string> attachmentPaths = null,
        bool allowInteractive = false);

    /// <summary>
    /// The HTML variants mirror the plain ones but take htmlBody instead of body.
    /// </summary>
    Task<bool> SendHtmlEmailAsync(
        string to,
        string subject,
        string htmlBody,
        IEnumerable<string> attachmentPaths = null,
        bool allowInteractive = false);

    Task<bool> SendHtmlEmailAsync(
        string to,
        string cc,
        string subject,
        string htmlBody,
        IEnumerable<string> attachmentPaths = null,
        bool allowInteractive = false);
}
