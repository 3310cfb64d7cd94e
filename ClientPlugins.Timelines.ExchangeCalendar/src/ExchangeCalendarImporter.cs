/*
 * Turns calendar entries for a date range into activities that all share one group created per
 * call. GetEvents chooses the source from the timeline. A stored username and password go to the
 * legacy Exchange web service and ProcessEventsLegacy. Otherwise an access token goes to the
 * Office 365 service and ProcessEvents, which also needs the mailbox time zone. Both paths skip
 * all-day events that do not start at the shifted range start, and they fit timed events to the
 * requested range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using CyveTor.Office365Calendar;
using CyveTor.Office365Calendar.Models;
using CalendarItemType = Exchange365WS.CalendarItemType;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        public static Activity[] GetEvents(
            ExchangeCalendarTimeline timeline,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from, 
            DateTime to, 
            Office365CalendarService office365CalenderService,
            Func<string, string> decryptPassword,
            TimeSpan dayStartShift)
        {
            // Legacy credentials come from the timeline's property bag. Both must be present, and
            // when they are they take priority over an access token.
            var legacyUsernameExists = timeline.Properties.TryGetValue(nameof(ExchangeCalendarTimeline.Username), out var username);
            var legacyPasswordExists = timeline.Properties.TryGetValue(nameof(ExchangeCalendarTimeline.Password), out var password);
            if (legacyUsernameExists && legacyPasswordExists)
            {
                // The stored password goes through decryptPassword before it is sent.
                var calendarItems = ExchangeCalendarService.GetCalendarItems((string)username, decryptPassword((string)password),
                    from, to);
                return ProcessEventsLegacy(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
            }

            if (timeline.AccessToken != null)
            {
                // .Result blocks until each asynchronous call finishes, so a failed request
                // surfaces here as an exception.
                var calendarItems = office365CalenderService.GetCalendarItems(from, to, timeline).Result;
                var timezoneSetting = office365CalenderService.GetTimezoneSetting(timeline).Result;
                return ProcessEvents(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift, timezoneSetting);
            }

            // Reached when the timeline has neither both legacy credentials nor an access token.
            throw new Exception(Properties.Resources.CyveTor_Plugin_ExchangeCalendar_BadTimeline);
        }

        private static Activity[] ProcessEvents(Func<Activity> getNewActivity,
            Func<Group> getNewGroup, CalendarItem[] items, DateTime from, DateTime to, TimeSpan dayStartShift, Office365TimeZone office365TimeZone)
        {
            var results = new List<Activity>();

            // The time zone id reported by Office 365 must match a time zone known to the system,
            // or FindSystemTimeZoneById throws.
            var timezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(office365TimeZone.TimeZone);
            
            // One group per call, shared by every activity returned. Its display name and key copy
            // the SourceId taken from settings.
            var group = getNewGroup();
            group.SourceId = Properties.Settings.Default.ExchangeCalendarSourceId;
            group.DisplayName = group.SourceId;
            group.DisplayKey = group.DisplayName;
            group.Color = ColorHelper.RgbValuesToColor(48, 92, 167);

            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];

                // An all-day event is kept only when its start equals the range start after
                // day-start shifting, so it appears only in the range that begins on its day.
                if (item.IsAllDay && !(from.GetShiftedTime(dayStartShift) == item.Start.DateTime))
                    continue;

                // GetTimes receives the shifted range bounds, and a null result means the timed
                // event is dropped below.
                var eventWithTime = CalendarItemService.GetTimes(item, timezoneInfo, from.GetShiftedTime(dayStartShift), to.GetShiftedTime(dayStartShift));
                
                if (!item.IsAllDay && (eventWithTime == null))
                {
                    continue;
                }

                var activity = getNewActivity();
                activity.SourceId = item.Id;
                // The name is built from the subject, then the location in parentheses, then the
                // comma-joined categories in parentheses. For example, "Sync" in "Room 2" with
                // categories Red and Blue gives "Sync (Room 2) (Red, Blue)".
                activity.DisplayName = item.Subject + 
                                            (!string.IsNullOrEmpty(item.Location?.DisplayName) ? " (" + item.Location.DisplayName + ")" : "") + 
                                            ((item.Categories != null && item.Categories.Count > 0) ? " (" + string.Join(", ", item.Categories) + ")" : "");
                var detailsText = item.Subject;

                activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(detailsText);
                activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(detailsText);

                activity.Group = group;

                // All-day events span the unshifted from..to range and are marked inactive;
                // eventWithTime is not read for them.
                if (item.IsAllDay)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    activity.StartTime = eventWithTime.StartTime;
                    activity.EndTime = eventWithTime.EndTime;
                }

                results.Add(activity);
            }

            return results.ToArray();
        }

        private static Activity[] ProcessEventsLegacy(Func<Activity> getNewActivity,
            Func<Group> getNewGroup, CalendarItemType[] items, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var results = new List<Activity>();

            var group = getNewGroup();
            group.Color = ColorHelper.RgbValuesToColor(48, 92, 167);
            group.DisplayName = Properties.Resources.DefaultGroupName;
            group.DisplayKey = group.DisplayName;
            // In this path the group's SourceId is the resource default group name, not the
            // settings value that ProcessEvents uses.
            group.SourceId = Properties.Resources.DefaultGroupName;

            foreach (CalendarItemType item in items)
            {
                // Legacy times are converted to local time before they are compared with the
                // shifted range start.
                if
                (item.IsAllDayEvent && !(from.GetShiftedTime(dayStartShift) == item.Start.ToLocalTime()))
                    continue;

                var activity = getNewActivity();

                activity.SourceId = item.ItemId.Id;

                activity.DisplayName = item.Subject +
                                           (!string.IsNullOrEmpty(item.Location) ? " (" + item.Location + ")" : "") +
                                           ((item.Categories == null || item.Categories.Length == 0) ? "" : " (" + string.Join(", ", item.Categories) + ")");
                var detailsText = item.Subject;

                activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(detailsText);
                activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(detailsText);

                activity.Group = group;

                if (item.IsAllDayEvent)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    // Timed events are clamped to the unshifted range. For example, with from at
                    // 08:00, an event running 07:30–09:00 local becomes 08:00–09:00.
                    activity.StartTime = from > item.Start.ToLocalTime() ? from : item.Start.ToLocalTime();
                    activity.EndTime = to < item.End.ToLocalTime() ? to : item.End.ToLocalTime();
                }

                results.Add(activity);
            }

            return results.ToArray();
        }
    }
}
