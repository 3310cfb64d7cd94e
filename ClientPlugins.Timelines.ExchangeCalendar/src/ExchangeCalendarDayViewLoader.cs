/*
 * Loads Exchange calendar activities for the day view inside a work item queued through
 * ThreadHelper. BeginLoad converts the requested local time span into day numbers in the app's
 * time zone, fetches each timeline's events through the private Enumerate, and reports the whole
 * dictionary to onLoadComplete in one call. On an exception it logs the error and calls
 * onLoadComplete with every timeline mapped to a default result, together with the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarDayViewLoader(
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

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // All loading and the completion callback run inside the queued work item, so
            // onLoadComplete is invoked from that work item rather than directly by the caller of
            // BeginLoad.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    var fromTime = OffsetDateTime.Create(fromLocalTime, globalAppSettings.TimeZoneInfo);
                    var toTime = OffsetDateTime.Create(toLocalTime, globalAppSettings.TimeZoneInfo);
                    // The span is widened to whole days: the start snaps to its day's start and
                    // the end to its day's end before both become the day numbers Enumerate
                    // expects.
                    var fromDate = fromTime.ToDayStartDateTime().ToNetTime(globalAppSettings.TimeZoneInfo);
                    var endDate = toTime.ToDayEndDateTime().ToNetTime(globalAppSettings.TimeZoneInfo);

                    var result = new Dictionary<Timeline, DayViewLoadResult>();
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        var entries = Enumerate(timeline, fromDate, endDate);
                        // Day view results carry no folders, and the third argument is left null.
                        result[timeline] = new DayViewLoadResult(entries, new Folder[0], null);
                    }

                    onLoadComplete(result, null);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    // Keeps one entry per requested timeline even on failure, each holding
                    // default(DayViewLoadResult).
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => default(DayViewLoadResult)), ex);
                }
            });
        }

        private Activity[] Enumerate(Timeline timeline, int startDate, int endDate)
        {
            var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
            if (exchangeTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
            // Unlike the activity fetcher, days are walked in ascending order and events keep the
            // importer's order; ToArray forces every request to finish on the worker before the
            // result is handed back.
            var results = Enumerable.Range(startDate, endDate - startDate + 1).SelectMany(day => ExchangeCalendarImporter.GetEvents(exchangeTimeline,
                () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline),
                day.AsStartDateTime(dayStartShift), day.AsEndDateTime(dayStartShift), office365CalenderService, iIpe.Decrypt, dayStartShift));
            return results.ToArray();
    	}
    }
}
