/*
 * Converts Google calendar events in a time range into timeline activities. Each calendar becomes
 * one group and each kept event becomes an activity in that group. The caller's factories create
 * every group and activity, and this class only fills in their fields.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using CyveTor.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            _googleCalendarService = googleCalendarService;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Waits on the fetch task through Result, so the call blocks until every calendar has
        /// returned. The activities from all calendars are flattened into one array.
        /// </summary>
        public Activity[] GetEvents(
            string timelineKey,
            Func<Group> createGroup,
            Func<Activity> createActivity,
            string[] calendarIds,
            DateTime from,
            DateTime to)
        {
            return _googleCalendarService
                .GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(calendar =>
                {
                    var group = createGroup();
                    group.Color = calendar.Color;
                    group.DisplayName = calendar.Title;
                    group.DisplayKey = group.DisplayName;
                    group.SourceId = calendar.Id;

                    // Read once per calendar from a fresh settings snapshot. The shift decides
                    // which calendar day from and to fall on.
                    var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

                    return calendar.CalendarEvents
                        .Where(calendarEvent =>
                        {
                            // An all-day event passes only if it starts on or before the day of
                            // from and ends on or after the day of to, so one covering only part
                            // of the range is dropped. Timed events always pass.
                            if (calendarEvent.IsAllDay)
                            {
                                return !(DateTimeHelper.FromUnshiftedDateTime(calendarEvent.StartTime.DateTime) > from.AsStartDate(dayStartShift)) &&
                                       !(DateTimeHelper.FromUnshiftedDateTime(calendarEvent.EndTime.DateTime) < to.AsStartDate(dayStartShift));
                            }

                            return true;
                        })
                        .Select(calendarEvent =>
                        {
                            var activity = createActivity();

                            // Prefixing the group id keeps ids from different calendars distinct,
                            // even when their event ids repeat.
                            activity.SourceId = $"{group.GroupId}-{calendarEvent.Id}";
                            // For example, summary Standup with location Room 4 gives Standup
                            // (Room 4). An empty location adds nothing.
                            activity.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : $" ({calendarEvent.Location})");

                            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(calendarEvent.Description);

                            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(calendarEvent.Description);

                            activity.Group = group;

                            // All-day activities fill the whole requested range and are marked
                            // inactive.
                            if (calendarEvent.IsAllDay)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Timed events are clipped to the range: with from at 9:00 and an
                                // event from 8:30 to 9:30, the activity runs from 9:00 to 9:30.
                                activity.StartTime = from > calendarEvent.StartTime.DateTime ? from : calendarEvent.StartTime.DateTime;
                                activity.EndTime = to < calendarEvent.EndTime.DateTime ? to : calendarEvent.EndTime.DateTime;
                            }

                            return activity;
                        });
                })
                .ToArray();
        }
    }
}
