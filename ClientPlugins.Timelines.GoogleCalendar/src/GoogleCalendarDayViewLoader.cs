/*
 * Loads Google Calendar events for a day view on a background work item and reports them through a
 * callback. BeginLoad returns at once, and the queued delegate walks the requested timelines. For
 * each timeline it fetches the events in the given local time range from the importer and calls
 * onLoadComplete with a one-entry dictionary. A failure for one timeline is reported with a null
 * result and its exception, and the remaining timelines are still loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Helpers;
using CyveTor.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
        }

        /// <summary>
        /// The callback runs on the worker thread, not the caller's, and fires once per timeline,
        /// so results arrive piece by piece. Only the dictionary's keys are read here, not its
        /// values.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(delegate
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            // Each result carries the fetched events, an empty folder array and
                            // null as its third argument, so this loader never supplies folders.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(
                                        googleCalendarImporter.GetEvents(
                                            ((GoogleCalendarTimeline)a).TimelineKey,
                                            () => timelineEntityFactory.Create<Group>(timeline),
                                            () => timelineEntityFactory.Create<Activity>(timeline),
                                            ((GoogleCalendarTimeline)a).CalendarsToShow,
                                            fromLocalTime,
                                            toLocalTime),
                                        new Folder[0],
                                        null)), null);
                        }
                        catch (Exception ex)
                        {
                            // Reports just this timeline as failed, keyed to a null result, and
                            // the loop then moves on to the next timeline.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only if something outside the per-timeline try throws, such as
                    // walking the keys. Every key is then reported with a null result and the same
                    // exception, including any timelines already reported.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
