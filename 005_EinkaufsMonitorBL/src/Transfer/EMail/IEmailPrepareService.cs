/*
 * Prepares an email from attachment paths; subject and body are optional and default to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Transfer.EMail;

public interface IEmailPrepareService
{
    Task<EmailPrepareResult> PrepareEmailAsync(
        IEnumerable<string> attachmentPaths,
        string subject = null,
        string body = null);
}
