/*
 * Obtains a MailKit OAuth2 SASL mechanism and the user mail for a storage key, and clears that
 * key's token cache.
 */
using MailKit.Security;
using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Transfer.EMail;

public interface IMicrosoftIdentityHandler
{
    Task<(SaslMechanismOAuth2 oauth2, string userMail)> GetOAuth2Async(string userEmail, bool useInteractivity, string storageKey);

    void ClearTokenCache(string storageKey);
}
