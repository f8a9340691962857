using Microsoft.Identity.Client;

namespace EinkaufsMonitor.BL.Transfer.EMail;

/// <summary>
/// Persists the MSAL token cache so that sign-ins survive restarts.
/// </summary>
public interface IMicrosoftIdentiyTokenCacheHelper
{
    /// <summary>
    /// Enables the serialization of the token cache
    /// </summary>
    void EnableSerialization(ITokenCache tokenCache);
}
