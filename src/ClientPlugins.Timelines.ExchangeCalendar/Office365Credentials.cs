/*
 * Holds Office 365 sign-in state for the Exchange calendar timeline: token expiry, access token,
 * account email and a serialized token cache with its format. It is filled from an MSAL
 * authentication result or from values stored on a timeline. Only the constructors and the two Set
 * methods change it.
 */
using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365Credentials
{
    internal DateTimeOffset ValidUntilUtc { get; private set; }
    internal string? AccessToken { get; private set; }
    internal string? Email { get; private set; }
    internal byte[]? SerializedTokenCache { get; private set; }
    internal string? SerializedTokenCacheFormat { get; private set; }

    public Office365Credentials(
        DateTimeOffset validUntilUtc,
        string? accessToken,
        string? email,
        byte[]? serializedTokenCache
    )
    {
        ValidUntilUtc = validUntilUtc;
        AccessToken = accessToken;
        Email = email;
        SerializedTokenCache = serializedTokenCache;
    }

    public Office365Credentials()
    {
    }

    public void SetGlobalCredentials(
        AuthenticationResult authResult,
        byte[] serializedTokenCache,
        string serializedTokenCacheFormat
    )
    {
        // ExpiresOn is converted to UTC to match the property's UTC meaning.
        ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
        AccessToken = authResult.AccessToken;
        Email = authResult.Account.Username;
        SerializedTokenCache = serializedTokenCache;
        SerializedTokenCacheFormat = serializedTokenCacheFormat;
    }

    public void SetGlobalCredentialsFromTimelineOptions(
        ExchangeCalendarTimeline timeline
    )
    {
        try
        {
            // If the string cannot be parsed, this falls back to the earliest representable time.
            ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
        }
        catch (FormatException)
        {
            ValidUntilUtc = DateTimeOffset.MinValue;
        }

        // Email is not read from the timeline, so it keeps its current value.
        AccessToken = timeline.AccessToken;
        // Each stored element is cast to byte to rebuild the cache.
        SerializedTokenCache = timeline.SerializedTokenCache.Select(b => (byte) b).ToArray();
        SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
    }
}
