// Stands in for an earlier Google sign-in: stores a token for the timeline in the Google plug-in's data store, where
// the real GoogleWebAuthorizationBroker finds it. The Calendar stand-in never sends it anywhere.
using System;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;

namespace PluginHost;

public static class GoogleSignIn
{
    public static void StoreToken(string contentDir, string timelineKey) =>
        new FileDataStore(contentDir, fullPath: true).StoreAsync(timelineKey, new TokenResponse
        {
            AccessToken = "signed-in", RefreshToken = "signed-in", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow
        }).GetAwaiter().GetResult();
}
