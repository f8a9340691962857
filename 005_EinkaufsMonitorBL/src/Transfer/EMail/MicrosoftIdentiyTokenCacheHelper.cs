using Microsoft.Identity.Client;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitorBL.Transfer.EMail;

/// <summary>
/// Keeps the MSAL token cache of each account in the settings, Base64-coded under its storage key
/// (e.g. TransferKeys.EmailSecretStore), in the hidden settings group, so a sign-in survives restarts.
/// </summary>
public class MicrosoftIdentiyTokenCacheHelper(ISettingsService settingsService) : IMicrosoftIdentiyTokenCacheHelper
{
    private const string HiddenGroup = "Hidden";

    private readonly ISettingsService _settingsService = settingsService;

    public void EnableSerialization(ITokenCache tokenCache, string storageKey)
    {
        tokenCache.SetBeforeAccess(args =>
        {
            // Read uncached, so a cache written by another instance is seen.
            var stored = _settingsService.GetValueUncached(storageKey, "");
            args.TokenCache.DeserializeMsalV3(string.IsNullOrEmpty(stored) ? null : Convert.FromBase64String(stored), true);
        });
        tokenCache.SetAfterAccess(args =>
        {
            if (args.HasStateChanged)
            {
                _settingsService.SetValue(storageKey, Convert.ToBase64String(args.TokenCache.SerializeMsalV3()), HiddenGroup);
            }
        });
    }

    public void ClearTokenCache(string storageKey)
    {
        _settingsService.SetValue(storageKey, "", HiddenGroup);
    }
}
