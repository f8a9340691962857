using Microsoft.Identity.Client;

namespace EinkaufsMonitorBL.Transfer.EMail;

/// <summary>
/// Helper to configure token cache serialization
/// </summary>
public interface IMicrosoftIdentiyTokenCacheHelper
{
    /// <summary>
    /// Keyed serialization to cope with multiple accounts.
    /// </summary>
    /// <param name="tokenCache"></param>
    /// <param name="storageKey">Benutzername / Email-Adresse</param>
    void EnableSerialization(ITokenCache tokenCache, string storageKey);

    /// <summary>
    /// The storage key separates the caches for each account.
    /// </summary>
    void ClearTokenCache(string storageKey);
}
