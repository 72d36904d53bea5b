/*
 * Signs a user in through an Azure AD B2C authority using MSAL. The constructor builds one public
 * client application from the configuration, and SignInAsync clears that application's cached
 * accounts before prompting interactively for a token for the configured scope.
 */
using ICON_BIM_Desktop.Model;
using Microsoft.Identity.Client;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ICON_BIM_Desktop.Services
{
    public class EntraAuthService
    {
        private readonly IPublicClientApplication _app;
        private readonly GarbelioIdentityServiceAuthConfiguration config;

        public EntraAuthService(GarbelioIdentityServiceAuthConfiguration config)
        {
            this.config = config;
            // The authority is the destination URL and the policy joined by one slash, so neither
            // part should carry its own slash at the join.
            string authority = config.destinationUrl + "/" + config.policy;

            _app = PublicClientApplicationBuilder.Create(config.client_id)
                .WithB2CAuthority(authority)
                .WithRedirectUri("http://localhost")
                .Build();
        }

        public async Task<AuthenticationResult> SignInAsync()
        {
            // Remove existing account to force new login
            var accounts = await _app.GetAccountsAsync();
            foreach (var account in accounts)
            {
                await _app.RemoveAsync(account);
            }

            // ForceLogin makes the page ask for credentials even when a browser session exists, so
            // clearing the cache and this prompt together rule out a silent sign-in.
            return await _app.AcquireTokenInteractive(new[] { config.scope })
                .WithPrompt(Prompt.ForceLogin)
                .WithExtraQueryParameters(new Dictionary<string, string>() { { "domain_hint", "commonaad" } })
                .ExecuteAsync();
        }
    }
}
