/*
 * Reads the calendar list, the colour palette and events through the Google Calendar v3 client,
 * and groups the events by calendar. GetCalendarEventsAsync fetches the calendar list once and
 * keeps the requested ids that it finds there. For each kept calendar it reads every page of
 * events in the window and picks the calendar's colour. Event times are turned into local offsets,
 * with all-day events marked by their date-only start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Oblatix.CyveTor.Shared.Helpers;

namespace CyveTor.GoogleCalendar
{
    /// <summary>
    /// Reads calendars, colours and events through the Google Calendar v3 client.
    /// </summary>
    public static class GoogleApiService
    {
        public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to,
            string[] calendarIds, IDictionary<string, ColorDefinition> colors)
        {
            var calendars = (await GetCalendarListAsync(service).ConfigureAwait(false)).Items;
            var groups = new List<CalendarEventGroup>();
            // Groups follow the order of calendarIds. Ids not in the list are dropped, a null
            // array gives no groups, and an id given twice produces two groups.
            foreach (var calendar in (calendarIds ?? Array.Empty<string>()).Select(id => calendars.FirstOrDefault(c => c.Id == id)).Where(c => c != null))
            {
                var events = new List<CalendarEvent>();
                string pageToken = null;
                // The first request goes without a page token; the loop ends when a page returns
                // no next token.
                do
                {
                    var request = service.Events.List(calendar.Id);
                    request.TimeMinDateTimeOffset = from;
                    request.TimeMaxDateTimeOffset = to;
                    // SingleEvents makes the API expand recurring events into separate instances.
                    request.SingleEvents = true;
                    request.PageToken = pageToken;
                    var page = await request.ExecuteAsync().ConfigureAwait(false);
                    events.AddRange(page.Items.Select(ToCalendarEvent));
                    pageToken = page.NextPageToken;
                } while (pageToken != null);

                // A ColorId found in the palette wins; otherwise the calendar's own background
                // colour is used, as is also the case when no palette is given.
                var color = calendar.ColorId != null && colors != null && colors.TryGetValue(calendar.ColorId, out var definition)
                    ? definition.Background
                    : calendar.BackgroundColor;
                groups.Add(new CalendarEventGroup
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = ColorHelper.ToArgb(color),
                    CalendarEvents = events.ToArray()
                });
            }

            return groups.ToArray();
        }

        public static Task<CalendarList> GetCalendarListAsync(CalendarService service) => service.CalendarList.List().ExecuteAsync();

        /// <summary>
        /// Only the palette's calendar section is returned, keyed by colour id.
        /// </summary>
        public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service) =>
            (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;

        // All-day events come as dates, timed ones as date-times.
        private static CalendarEvent ToCalendarEvent(Event e) => new CalendarEvent
        {
            Id = e.Id,
            Summary = e.Summary,
            Location = e.Location,
            Description = e.Description,
            IsAllDay = e.Start.Date != null,
            StartTime = ToLocalTime(e.Start),
            EndTime = ToLocalTime(e.End)
        };

        /// <summary>
        /// An all-day date is parsed by DateTime.Parse with the current culture and takes the local
        /// offset, so it starts at local midnight. Google gives such an event's end as the
        /// following date, so a one-day event runs from midnight to midnight. Timed values are
        /// shifted to the local offset.
        /// </summary>
        private static DateTimeOffset ToLocalTime(EventDateTime time) =>
            time.Date != null ? new DateTimeOffset(DateTime.Parse(time.Date)) : time.DateTimeDateTimeOffset.Value.ToLocalTime();
    }

    /// <summary>
    /// One calendar's events, together with its title and its colour as an ARGB int.
    /// </summary>
    public class CalendarEventGroup
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Color { get; set; }
        public CalendarEvent[] CalendarEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public bool IsAllDay { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
    }
}
