// Stand-in for the Google Calendar API v3 client (Google.Apis.Calendar.v3, not served here): the members the Google
// calendar part calls, answering from google-calendar.json in the stand-ins' data folder:
// {"calendars": [{"id", "summary", "description", "colorId", "backgroundColor"}],
//  "colors": {"<colorId>": {"background", "foreground"}},
//  "events": {"<calendarId>": [{"id", "summary", "location", "description",
//                               "start": {"date": "yyyy-MM-dd"} or {"dateTime": "<ISO 8601 with offset>"}, "end": {...}}]}}
// Events are those that overlap the requested range.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Stubs.Outside;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public CalendarService(BaseClientService.Initializer initializer)
        {
            // The initializer is ignored, so no credential or HTTP client is used. The data file
            // is read once, here, rather than on each request.
            var file = StubData.PathOf("google-calendar.json");
            var data = JsonSerializer.Deserialize<CalendarData>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            CalendarList = new CalendarListResource(data.Calendars);
            Colors = new ColorsResource(data.Colors);
            Events = new EventsResource(data.Events);
        }

        public CalendarListResource CalendarList { get; }
        public ColorsResource Colors { get; }
        public EventsResource Events { get; }

        private class CalendarData
        {
            public List<CalendarListEntry> Calendars { get; set; } = new();
            public Dictionary<string, ColorDefinition> Colors { get; set; } = new();
            public Dictionary<string, List<Event>> Events { get; set; } = new();
        }
    }

    public class Request<T>(Func<T> execute)
    {
        public Task<T> ExecuteAsync() => Task.FromResult(execute());
    }

    public class CalendarListResource(List<CalendarListEntry> calendars)
    {
        public Request<Data.CalendarList> List() => new(() => new Data.CalendarList { Items = calendars });
    }

    public class ColorsResource(Dictionary<string, ColorDefinition> colors)
    {
        public Request<Colors> Get() => new(() => new Colors { Calendar = colors });
    }

    public class EventsResource(Dictionary<string, List<Event>> events)
    {
        public ListRequest List(string calendarId) => new(events.GetValueOrDefault(calendarId) ?? new List<Event>());

        public class ListRequest(List<Event> events)
        {
            public DateTimeOffset? TimeMinDateTimeOffset { get; set; }
            public DateTimeOffset? TimeMaxDateTimeOffset { get; set; }
            public bool? SingleEvents { get; set; }
            public string PageToken { get; set; }

            /// <summary>
            /// PageToken and SingleEvents are not read and NextPageToken is never set. Every
            /// overlapping event therefore comes in one page, unlike the real API, which pages its
            /// results.
            /// </summary>
            public Task<Events> ExecuteAsync() => Task.FromResult(new Events
            {
                Items = events.Where(e => (TimeMaxDateTimeOffset == null || Time(e.Start) < TimeMaxDateTimeOffset)
                                          && (TimeMinDateTimeOffset == null || Time(e.End) > TimeMinDateTimeOffset)).ToList()
            });

            private static DateTimeOffset Time(EventDateTime time) =>
                time.Date != null ? new DateTimeOffset(DateTime.Parse(time.Date)) : time.DateTimeDateTimeOffset.Value;
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string ColorId { get; set; }
        public string BackgroundColor { get; set; }
    }

    public class Colors
    {
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        public string Background { get; set; }
        public string Foreground { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
        public string NextPageToken { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        public string Date { get; set; }

        [JsonPropertyName("dateTime")]
        public DateTimeOffset? DateTimeDateTimeOffset { get; set; }
    }
}
