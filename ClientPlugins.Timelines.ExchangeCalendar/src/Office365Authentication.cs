/*
 * Gets Microsoft Graph tokens through MSAL and hands each result, with the serialized MSAL token
 * cache, to the shared Office365Credentials. RefreshTokenSilentlyAsync is the entry point. It
 * loads the saved cache into _tokenCache, builds a client that deserializes that cache before
 * access, and silently acquires a token for the first cached account. It falls back to interactive
 * sign-in when asked to or when MSAL requires UI. The after-access callback re-serializes the
 * cache into _tokenCache, so the bytes passed on reflect the newest token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class AuthenticationConstants
    {
        public const string ClientId = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// The interactive and silent flows both request this same scope array.
        /// </summary>
        public static string[] GraphScopes = {"User.Read", "Calendars.Read"};

        public const string ReplyUri = @"http://localhost";
    }
    public class Office365Authentication
    {
        private readonly Office365Credentials _globalCredentials;

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            _globalCredentials = globalCredentials;
        }

        /// <summary>
        /// This client has no before-access hook, so its cache starts empty and holds only what
        /// this sign-in produces.
        /// </summary>
        public async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            var publicClientApplication = PublicClientApplicationBuilder
                .Create(AuthenticationConstants.ClientId)
                .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();
            // Registered before acquiring, so _tokenCache already holds the new serialized cache
            // when SetGlobalCredentials reads it.
            publicClientApplication.UserTokenCache.SetAfterAccess(SaveTokenCallback);
            AuthenticationResult authenticationResult = await publicClientApplication
                .AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync(cancellationToken);

            _globalCredentials.SetGlobalCredentials(authenticationResult, _tokenCache, MsalCacheFormat);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken)
        {
            try
            {
                _tokenCache = _globalCredentials.SerializedTokenCache;
                if (shouldAuthenticate)
                {
                    await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                    return;
                }

                // Unlike the interactive client, no authority is configured here.
                var publicClientApplication = PublicClientApplicationBuilder
                    .Create(AuthenticationConstants.ClientId)
                    .WithRedirectUri(AuthenticationConstants.ReplyUri)
                    .Build();
                // Filling the cache before access lets GetAccountsAsync see previously signed-in
                // accounts.
                publicClientApplication.UserTokenCache.SetBeforeAccess(DeserializeTokenCache);
                var accounts = await publicClientApplication
                    .GetAccountsAsync().ConfigureAwait(false);

                publicClientApplication.UserTokenCache.SetAfterAccess(SaveTokenCallback);
                // With no cached account, FirstOrDefault yields null and MSAL throws
                // MsalUiRequiredException, which the catch below turns into interactive sign-in.
                var authenticationResult = await publicClientApplication
                    .AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
                    .ExecuteAsync();

                _globalCredentials.SetGlobalCredentials(authenticationResult, _tokenCache, MsalCacheFormat);
            }
            catch (MsalUiRequiredException)
            {
                await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any other error is logged and rethrown; an exception thrown from the interactive
                // fallback above is not caught by this block.
                ApplicationLog.WriteError(e);
                throw;
            }
        }

        private byte[] _tokenCache;

        /// <summary>
        /// Tries the MSAL v3 layout first, then the ADAL v3 layout; failures are only logged, so
        /// the flow continues with whatever the cache holds.
        /// </summary>
        private void DeserializeTokenCache(TokenCacheNotificationArgs args)
        {
            if (_tokenCache != null)
                try
                {
                    // False keeps any existing cache contents instead of clearing them first.
                    args.TokenCache.DeserializeMsalV3(_tokenCache, false);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                    //msal token cache: try old adal v3
                    try
                    {
                        args.TokenCache.DeserializeAdalV3(_tokenCache);
                    }
                    catch (Exception eAdal)
                    {
                        ApplicationLog.WriteError(eAdal);
                    }
                }
        }

        private void SaveTokenCallback(TokenCacheNotificationArgs args)
        {
            // Re-serializes only on change, so read-only access keeps the previous bytes.
            if (args.HasStateChanged) _tokenCache = args.TokenCache.SerializeMsalV3();
        }

        private const string MsalCacheFormat = "MsalV3";
    }
}
