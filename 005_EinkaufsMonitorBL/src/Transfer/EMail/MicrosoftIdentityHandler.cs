using MailKit.Security;
using Microsoft.Identity.Client;

namespace EinkaufsMonitorBL.Transfer.EMail;

/// <summary>
/// Office-365 sign-in (MSAL, public client) for the mailbox (IMAP/POP3) and for sending (SMTP).
/// A token comes from the cache of the storage key, silently refreshed; only with useInteractivity
/// may the browser sign-in open. Without a token and without interactivity the mechanism is null.
/// </summary>
public class MicrosoftIdentityHandler(IMicrosoftIdentiyTokenCacheHelper tokenCacheHelper) : IMicrosoftIdentityHandler
{
    /// <summary>
    /// Application (client) id of the program's Azure app registration; it is not part of the sources.
    /// </summary>
    private const string ClientId = "";

    private static readonly string[] Scopes =
    {
        "https://outlook.office.com/IMAP.AccessAsUser.All",
        "https://outlook.office.com/POP.AccessAsUser.All",
        "https://outlook.office.com/SMTP.Send",
    };

    private readonly IMicrosoftIdentiyTokenCacheHelper _tokenCacheHelper = tokenCacheHelper;

    public async Task<(SaslMechanismOAuth2 oauth2, string userMail)> GetOAuth2Async(string userEmail, bool useInteractivity, string storageKey)
    {
        var app = PublicClientApplicationBuilder.Create(ClientId)
            .WithAuthority(AadAuthorityAudience.AzureAdMultipleOrgs)
            .WithRedirectUri("http://localhost")
            .Build();
        _tokenCacheHelper.EnableSerialization(app.UserTokenCache, storageKey);

        var accounts = await app.GetAccountsAsync();
        var account = accounts.FirstOrDefault(a => string.Equals(a.Username, userEmail, StringComparison.OrdinalIgnoreCase))
                      ?? accounts.FirstOrDefault();

        AuthenticationResult result;
        try
        {
            result = await app.AcquireTokenSilent(Scopes, account).ExecuteAsync();
        }
        catch (MsalUiRequiredException)
        {
            if (!useInteractivity)
            {
                return (null, null);
            }

            result = await app.AcquireTokenInteractive(Scopes)
                .WithLoginHint(userEmail)
                .WithPrompt(Prompt.SelectAccount)
                .ExecuteAsync();
        }

        // The account actually signed in may differ from the configured address.
        var userMail = result.Account.Username;
        return (new SaslMechanismOAuth2(userMail, result.AccessToken), userMail);
    }

    public void ClearTokenCache(string storageKey)
    {
        _tokenCacheHelper.ClearTokenCache(storageKey);
    }
}
