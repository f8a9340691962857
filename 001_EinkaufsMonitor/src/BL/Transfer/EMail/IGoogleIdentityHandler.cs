/*
 * Obtains a MailKit OAuth2 SASL mechanism for a Google account, optionally interactive.
 */
using MailKit.Security;

namespace EinkaufsMonitor.BL.Transfer.EMail;

public interface IGoogleIdentityHandler
{
    Task<SaslMechanismOAuth2> GetOAuth2Async(string userEmail, bool useInteractivity);
}
