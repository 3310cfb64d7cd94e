using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.CyveTor.Client.Plugins;
using Finkit.CyveTor.Common;
using Finkit.CyveTor.Plugins.Activities;
using Finkit.CyveTor.Plugins.Groups;
using Finkit.CyveTor.Plugins.Timelines;
using Finkit.CyveTor.Shared.AppSettings;
using Finkit.CyveTor.Shared.DayStartShifting;
using Finkit.CyveTor.Shared.Time;
using CyveTor.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly Finkit.CyveTor.Plugins.ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly Finkit.CyveTor.Shared.AppSettings.GlobalAppSettings globalAppSettings;

        public GoogleCalendarActivityFetcher(
            Finkit.CyveTor.Plugins.ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter,
            Finkit.CyveTor.Shared.AppSettings.GlobalAppSettings globalAppSettings
        )
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Finkit.CyveTor.Plugins.Activities.Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, Finkit.CyveTor.Shared.CyveTorGrammar.DefaultNodeBehavior defaultNodeBehavior)
        {
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

            for (var day = endDate; day >= startDate; day--)
            {
                var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;

                foreach (var currentEvent in googleCalendarImporter.GetEvents(
                             googleCalendarTimeline.TimelineKey,
                             () => timelineEntityFactory.Create<Group>(timeline),
                             () => timelineEntityFactory.Create<Finkit.CyveTor.Plugins.Activities.Activity>(timeline),
                             googleCalendarTimeline.CalendarsToShow,
                             day.AsStartDateTime((TimeSpan)dayStartShift),
                             day.AsEndDateTime((TimeSpan)dayStartShift)).OrderByDescending(a => a.EndTime))
                {
                    yield return currentEvent;
                }
            }
        }
    }
}
