/*
 * Supplies activities for an Exchange calendar timeline across a range of day numbers, newest day
 * first. Enumerate casts the timeline and, when it has an access token, passes it to
 * SetGlobalCredentialsFromTimelineOptions. It reads the day-start shift once, then asks
 * ExchangeCalendarImporter for each day's events between that day's shifted start and end. Because
 * Enumerate is an iterator, none of this runs until the caller starts iterating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPE iIpe,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
            this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            // Factories handed to the importer; each invocation creates a fresh Group or Activity
            // bound to this timeline.
            Func<Group> group = () => timelineEntityFactory.Create<Group>(timeline);
            Func<Activity> calendarEvent = () => timelineEntityFactory.Create<Activity>(timeline);
            
            // Throws InvalidCastException, on first iteration, if the timeline is not an
            // ExchangeCalendarTimeline.
            var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
            if (exchangeTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
            // Days 10..12 give Range(10, 3) = 10, 11, 12, reversed to 12, 11, 10; each day's
            // events are sorted by EndTime descending, so output runs newest first. An endDate of
            // startDate - 1 yields nothing, and a smaller endDate makes the count negative so
            // Range throws.
            var enumerable = Enumerable.Range(startDate, endDate - startDate + 1).Reverse().SelectMany(day => ExchangeCalendarImporter.GetEvents(exchangeTimeline,
                group, calendarEvent, day.AsStartDateTime(dayStartShift), day.AsEndDateTime(dayStartShift), office365CalenderService, iIpe.Decrypt, dayStartShift)
                .OrderByDescending(a => a.EndTime));

            foreach (var activity in enumerable)
            {
                yield return activity;
            }
        }
    }
}
