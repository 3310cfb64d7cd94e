/*
 * Fetches calendar items and the calendar time zone setting through DataAccessApi, after checking
 * that the shared credentials hold an access token that won't expire within a margin. Both public
 * methods first await AuthenticateIfNeeded and then pass the shared credentials' access token to
 * the data call. When renewal happens and a timeline was supplied, the token data is copied onto
 * that timeline and saved through the timelines message client. The timestamp returned by that
 * save is then written back to the timeline.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Client.Timelines.Messaging;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using CyveTor.Office365Calendar;
using CyveTor.Office365Calendar.Models;
namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarService
{
    private readonly Office365Authentication authentication;
    private readonly Office365Credentials _globCredentials;
    private readonly TimelinesMessageClient _timelinesMessageClient;
    private readonly DataAccessApi _dataAccessApi;

    public Office365CalendarService(
        Office365Credentials globCredentials,
        Office365Authentication authentication,
        TimelinesMessageClient timelinesMessageClient,
        DataAccessApi dataAccessApi)
    {
        _globCredentials = globCredentials;
        this.authentication = authentication;
        _timelinesMessageClient = timelinesMessageClient;
        _dataAccessApi = dataAccessApi;
    }

    public async Task<CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
    {
        await AuthenticateIfNeeded(timeline, CancellationToken.None).ConfigureAwait(false);
        return await _dataAccessApi.GetCalendarItems(_globCredentials.AccessToken, from, to).ConfigureAwait(false);
    }

    public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline timeline = null)
    {
        await AuthenticateIfNeeded(timeline, CancellationToken.None).ConfigureAwait(false);
        return await _dataAccessApi.GetCalendarTimeZoneSetting(_globCredentials.AccessToken).ConfigureAwait(false);
    }

    private async Task AuthenticateIfNeeded(ExchangeCalendarTimeline timeline, CancellationToken cancellationToken = default)
    {
        // Recalculate tokens only in case they are missing or about to expire.
        if (_globCredentials.ValidUntilUtc < DateTimeOffset.UtcNow.AddMinutes(DataTables.GetDouble(2)))
        {
            // With no serialized token cache a full authentication runs; otherwise a silent
            // refresh is tried with shouldAuthenticate set to false.
            if (_globCredentials.SerializedTokenCache == null)
            {
                await authentication.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await authentication.RefreshTokenSilentlyAsync(shouldAuthenticate: false, cancellationToken).ConfigureAwait(false);
            }

            // Token data is saved only when renewal ran and a timeline was given, so a still-valid
            // token leaves the timeline unchanged.
            if (timeline != null)
            {
                SaveTokenInformation(timeline);
            }
        }
    }

    private void SaveTokenInformation(ExchangeCalendarTimeline timeline)
    {
        timeline.AccessToken = _globCredentials.AccessToken;
        timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_globCredentials.ValidUntilUtc);
        // Each cache element is cast to int, so the timeline stores an int array.
        timeline.SerializedTokenCache = _globCredentials.SerializedTokenCache.Select(t => (int)t).ToArray();
        timeline.SerializedTokenCacheFormat = _globCredentials.SerializedTokenCacheFormat;
        // Blocks until the save completes and keeps the returned timestamp on the timeline.
        timeline.Timestamp = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result.Timestamp;
    }
}
