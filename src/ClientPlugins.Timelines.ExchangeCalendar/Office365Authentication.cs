/*
 * Acquires Microsoft Graph tokens through MSAL public client applications and passes each result,
 * together with the serialized token cache, to the shared Office365Credentials. AuthenticateAsync
 * always prompts the user. RefreshTokenSilentlyAsync first loads the cache bytes stored in the
 * credentials, then rebuilds an application from them and tries to get a token silently. When MSAL
 * reports that user interaction is required, it falls back to the interactive path. The
 * _serializedCache field carries the cache bytes between the MSAL callbacks and
 * SetGlobalCredentials.
 */
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private const string TokenCacheFormat = "MsalV3";
        private readonly Office365Credentials _globalCredentials;
        /// <summary>
        /// Holds the last serialized MSAL cache. OnBeforeTokenCacheAccess reads it, and
        /// OnTokenCacheStateChanged replaces it whenever MSAL changes the cache.
        /// </summary>
        private byte[]? _serializedCache;

        public Office365Authentication(Office365Credentials globalCredentials) => _globalCredentials = globalCredentials;

        public async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            var pca = PublicClientApplicationBuilder
                    .Create(AuthenticationConstants.ClientId)
                    .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
                    .WithRedirectUri(AuthenticationConstants.ReplyUri)
                    .Build();

            // Registered before the token request, so the new cache is captured into
            // _serializedCache before SetGlobalCredentials reads it.
            pca.UserTokenCache.SetAfterAccess(OnTokenCacheStateChanged);

            var authResult = await pca
                .AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync(cancellationToken);

            _globalCredentials.SetGlobalCredentials(
                authResult, _serializedCache, TokenCacheFormat);
        }

        public async Task RefreshTokenSilentlyAsync(
            bool shouldAuthenticate, CancellationToken cancellationToken)
        {
            AuthenticationResult authResult;

            try
            {
                // Loaded before the shouldAuthenticate branch. The interactive path registers no
                // before-access hook, though, so the loaded bytes are not fed into MSAL there.
                _serializedCache = _globalCredentials.SerializedTokenCache;

                if (shouldAuthenticate)
                {
                    await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                    return;
                }

                var pca = PublicClientApplicationBuilder
                        .Create(AuthenticationConstants.ClientId)
                        .WithRedirectUri(AuthenticationConstants.ReplyUri)
                        .Build();

                // Rehydrate token cache.
                pca.UserTokenCache.SetBeforeAccess(OnBeforeTokenCacheAccess);

                // Reading the accounts fires the before-access hook, which deserializes the stored
                // cache so that its accounts become visible.
                var accounts = await pca.GetAccountsAsync().ConfigureAwait(false);

                // Attached only after the accounts are read, so that changes made by the silent
                // request update _serializedCache.
                pca.UserTokenCache.SetAfterAccess(OnTokenCacheStateChanged);

                authResult = await pca
                    .AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
                    .ExecuteAsync();

                _globalCredentials.SetGlobalCredentials(authResult, _serializedCache, TokenCacheFormat);
            }
            // On failure ask user to authenticate
            // https://github.com/Azure-Samples/active-directory-dotnetcore-daemon-v2/blob/master/1-Call-MSGraph/active-directory-dotnet-daemon-v2/Program.cs
            catch (MsalUiRequiredException)
            {
                await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and then rethrown to the caller.
                Oblatix.CyveTor.Shared.Logging.ApplicationLog.WriteError(ex);
                throw;
            }
        }

        #region Private Functions

        private void OnBeforeTokenCacheAccess(TokenCacheNotificationArgs args)
        {
            if (_serializedCache == null)
                return;

            try
            {
                // Passing false merges the stored bytes into the cache rather than clearing it
                // first.
                args.TokenCache.DeserializeMsalV3(_serializedCache, false);
            }
            catch (Exception x)
            {
                Oblatix.CyveTor.Shared.Logging.ApplicationLog.WriteError(x);

                // Fallback for cache in old format.
                try
                {
                    // If this also fails, the error is only logged and the cache stays empty,
                    // which makes the silent request require user interaction.
                    args.TokenCache.DeserializeAdalV3(_serializedCache);
                }
                catch (Exception ex)
                {
                    Oblatix.CyveTor.Shared.Logging.ApplicationLog.WriteError(ex);
                }
            }
        }

        private void OnTokenCacheStateChanged(TokenCacheNotificationArgs args)
        {
            // Re-serializes only when MSAL reports a change, so otherwise the previous bytes are
            // kept.
            if (args.HasStateChanged)
                _serializedCache = args.TokenCache.SerializeMsalV3();
        }

        #endregion
    }
}
