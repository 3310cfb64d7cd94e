/*
 * Supplies activities for a Google Calendar timeline one day at a time, newest day first.
 * Enumerate reads the day-start shift from the global settings and uses it to turn each day number
 * into a start and end time. It asks the importer for that window's events and yields them sorted
 * by end time, latest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;
using CyveTor.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter,
            GlobalAppSettings globalAppSettings
        )
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Runs lazily as an iterator, so nothing happens until the caller starts enumerating, not
        /// even the settings read. If startDate is greater than endDate, the loop body never runs
        /// and the sequence is empty.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

            // Counts down, so startDate 10 and endDate 12 query days 12, 11, then 10 in that
            // order.
            for (var day = endDate; day >= startDate; day--)
            {
                // The cast throws InvalidCastException for any other Timeline type, raised on the
                // first day's iteration rather than when Enumerate is called.
                var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;

                // The factory lambdas let the importer create Group and Activity entities bound to
                // this timeline; sorting is applied to each day's events separately, not across
                // days.
                foreach (var currentEvent in googleCalendarImporter.GetEvents(
                             googleCalendarTimeline.TimelineKey,
                             () => timelineEntityFactory.Create<Group>(timeline),
                             () => timelineEntityFactory.Create<Activity>(timeline),
                             googleCalendarTimeline.CalendarsToShow,
                             day.AsStartDateTime(dayStartShift),
                             day.AsEndDateTime(dayStartShift)).OrderByDescending(a => a.EndTime))
                {
                    yield return currentEvent;
                }
            }
        }
    }
}
