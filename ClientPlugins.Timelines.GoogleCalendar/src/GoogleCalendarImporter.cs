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
                .SelectMany(a =>
                {
                    var group = createGroup();
                    group.Color = a.Color;
                    group.DisplayName = a.Title;
                    group.DisplayKey = group.DisplayName;
                    group.SourceId = a.Id;

                    var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

                    return a.CalendarEvents
                        .Where(b =>
                        {
                            if (b.IsAllDay)
                            {
                                var startTime = b.StartTime;
                                var endTime = b.EndTime;

                                return !(DateTimeHelper.FromUnshiftedDateTime(startTime.DateTime) > from.AsStartDate(dayStartShift)) &&
                                       !(DateTimeHelper.FromUnshiftedDateTime(endTime.DateTime) < to.AsStartDate(dayStartShift));
                            }

                            return true;
                        })
                        .Select(b =>
                        {
                            var activity = createActivity();

                            activity.SourceId = $"{group.GroupId}-{b.Id}";
                            activity.DisplayName = b.Summary + (string.IsNullOrEmpty(b.Location) ? "" : $" ({b.Location})");

                            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(b.Description);

                            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(b.Description);

                            activity.Group = group;

                            if (b.IsAllDay)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                activity.StartTime = from > b.StartTime.DateTime ? from : b.StartTime.DateTime;
                                activity.EndTime = to < b.EndTime.DateTime ? to : b.EndTime.DateTime;
                            }

                            return activity;
                        });
                })
                .ToArray();
        }
    }
}
