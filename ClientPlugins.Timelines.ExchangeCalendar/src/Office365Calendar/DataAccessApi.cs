/*
 * Fetches calendar events and the mailbox time zone from Microsoft Graph, and turns an event's
 * start and end into local times clipped to a range. DataAccessApi builds each URL from a base
 * address that it reads from the app settings on every call. It sends GET requests with a bearer
 * token through one shared HttpClient and reads the JSON replies without regard to property-name
 * case. The calendar view is read page by page, following each page's next link until a page has
 * none. CalendarItemService.GetTimes takes one of those items and a fallback zone, and returns
 * local times cut to the range, or null when the item does not overlap it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using CyveTor.Office365Calendar.Models;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Office365Calendar
{
    /// <summary>
    /// Reads the signed-in user's calendar through Microsoft Graph. The service's address is the setting
    /// <see cref="BaseAddressSetting"/>, by default the real service.
    /// </summary>
    public class DataAccessApi
    {
        /// <summary>
        /// The setting is read again on every request, so a changed address applies to the next
        /// call without a new instance.
        /// </summary>
        public const string BaseAddressSetting = "Office365GraphAddress";
        private const string DefaultBaseAddress = "https://graph.microsoft.com/v1.0/";

        /// <summary>
        /// One client serves all instances and calls; the token goes on each request message rather
        /// than on the client's default headers, so calls with different tokens do not share one.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Graph sends camelCase names such as "value", and these must match the Pascal-case
        /// properties below.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly GlobalAppSettings _globalAppSettings;

        public DataAccessApi(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>The events that overlap the range, all pages of the calendar view.</summary>
        public async Task<CalendarItem[]> GetCalendarItems(string accessToken, DateTime from, DateTime to)
        {
            var items = new List<CalendarItem>();
            // The times are escaped because a positive offset such as "+02:00" would otherwise
            // reach the query as a space; $top=50 asks for at most 50 events per page.
            var url = BaseAddress() + "me/calendarView?startDateTime=" + Uri.EscapeDataString(ToIso8601(from))
                      + "&endDateTime=" + Uri.EscapeDataString(ToIso8601(to)) + "&$top=50";
            // A next link is a complete URL and is used as it is; the loop ends on the first page
            // that lacks one.
            while (url != null)
            {
                var page = await Get<CalendarViewPage>(accessToken, url).ConfigureAwait(false);
                // A page without a "value" array adds nothing instead of throwing.
                items.AddRange(page.Value ?? new List<CalendarItem>());
                url = page.NextLink;
            }

            return items.ToArray();
        }

        /// <summary>The mailbox's time zone.</summary>
        public async Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
        {
            // The reply is an object whose "value" holds the zone name, so it is read through
            // ValueOf<string>.
            var setting = await Get<ValueOf<string>>(accessToken, BaseAddress() + "me/mailboxSettings/timeZone").ConfigureAwait(false);
            return new Office365TimeZone { TimeZone = setting.Value };
        }

        private string BaseAddress() => (_globalAppSettings.GetSnapshot().Get<string>(BaseAddressSetting) ?? DefaultBaseAddress).TrimEnd('/') + "/";

        /// <summary>
        /// The offset comes from the value's Kind: Utc gives "+00:00", while Local and Unspecified
        /// take the local zone's offset, so a local time at UTC+2 ends in "+02:00".
        /// </summary>
        private static string ToIso8601(DateTime time) => new DateTimeOffset(time).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

        private static async Task<T> Get<T>(string accessToken, string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await Http.SendAsync(request).ConfigureAwait(false);
            // The body is read before the status check so that the exception message can carry
            // Graph's error text.
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Microsoft Graph answered {(int)response.StatusCode}: {body}");
            return JsonSerializer.Deserialize<T>(body, JsonOptions);
        }

        private class CalendarViewPage : ValueOf<List<CalendarItem>>
        {
            [System.Text.Json.Serialization.JsonPropertyName("@odata.nextLink")]
            public string NextLink { get; set; }
        }

        private class ValueOf<T>
        {
            public T Value { get; set; }
        }
    }

    public static class CalendarItemService
    {
        /// <summary>
        /// The item's start and end in local time, clipped to the range; null when it lies outside. Times are read in the
        /// item's own time zone, else in the mailbox's.
        /// </summary>
        public static EventWithTime GetTimes(CalendarItem item, TimeZoneInfo timeZone, DateTime from, DateTime to)
        {
            var start = ToLocalTime(item.Start, timeZone);
            var end = ToLocalTime(item.End, timeZone);
            // The range is half-open. With a range of 9:00–10:00, an event from 8:00 to 9:00
            // returns null, and an event from 8:30 to 9:30 becomes 9:00–9:30.
            if (start >= to || end <= from)
                return null;

            return new EventWithTime
            {
                StartTime = start < from ? from : start,
                EndTime = end > to ? to : end
            };
        }

        private static DateTime ToLocalTime(DateTimeTimeZone time, TimeZoneInfo timeZone)
        {
            // An unknown zone id makes FindSystemTimeZoneById throw TimeZoneNotFoundException, and
            // that exception leaves GetTimes.
            var zone = string.IsNullOrEmpty(time.TimeZone) ? timeZone : TimeZoneInfo.FindSystemTimeZoneById(time.TimeZone);
            // ConvertTime rejects a value whose Kind disagrees with the source zone. Forcing
            // Unspecified makes the wall-clock value be read in that zone, whatever Kind the
            // deserializer set.
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), zone, TimeZoneInfo.Local);
        }
    }
}

namespace CyveTor.Office365Calendar.Models
{
    /// <summary>
    /// Shape of one event as Graph returns it; the start and end are wall-clock times paired with a
    /// zone name.
    /// </summary>
    public class CalendarItem
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public Location Location { get; set; }
        public List<string> Categories { get; set; }
        public bool IsAllDay { get; set; }
        public DateTimeTimeZone Start { get; set; }
        public DateTimeTimeZone End { get; set; }
    }

    public class Location
    {
        public string DisplayName { get; set; }
    }

    public class DateTimeTimeZone
    {
        public DateTime DateTime { get; set; }
        public string TimeZone { get; set; }
    }

    public class Office365TimeZone
    {
        public string TimeZone { get; set; }
    }

    public class EventWithTime
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
