using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>
/// Encapsulates a bunch of credentials for Office365 usage.
/// </summary>
/// <remarks>
/// They can be resolved in 2 ways: from another plugin instance within the currently running CyveTor instance, or from ExchangeCalendarTimeline options within a timeline.
/// See <see cref="SetGlobalCredentialsFromTimelineOptions"/> and <see cref="SetGlobalCredentials"/>.
/// </remarks>
public class Office365Credentials
{
    internal DateTimeOffset ValidUntilUtc { get; private set; }

    internal string AccessToken { get; private set; }

    internal string Email { get; private set; }

    internal byte[] SerializedTokenCache { get; private set; }

    internal string SerializedTokenCacheFormat { get; private set; }

    public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email,
        byte[] serializedTokenCache)
    {
        ValidUntilUtc = validUntilUtc;
        AccessToken = accessToken;
        Email = email;
        SerializedTokenCache = serializedTokenCache;
    }

    public Office365Credentials()
    {
    }

    /// <summary>
    /// Sets global credentials for Office365 usage from an authentication result.
    /// </summary>
    /// <param name="authResult">Result of a successful authentication.</param>
    /// <param name="serializedTokenCache">Serialized token cache.</param>
    /// <param name="serializedTokenCacheFormat">Format of the serialized token cache.</param>
    public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache,
        string serializedTokenCacheFormat)
    {
        ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
        Email = authResult.Account.Username;
        AccessToken = authResult.AccessToken;
        SerializedTokenCacheFormat = serializedTokenCacheFormat;
        SerializedTokenCache = serializedTokenCache;
    }

    /// <summary>
    /// Fetches global credentials for Office365 usage from a timeline's options.
    /// </summary>
    /// <param name="timeline">Exchange calendar timeline with all the options needed to parse the Office365Credentials.</param>
    public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
    {
        try
        {
            ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
        }
        catch (FormatException)
        {
            ValidUntilUtc = DateTimeOffset.MinValue;
        }

        AccessToken = timeline.AccessToken;
        SerializedTokenCache = timeline.SerializedTokenCache.Select(x => (byte)x).ToArray();
        SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
    }
}
