/*
 * Loads Outlook calendar events for a day view inside work queued through ThreadHelper, so
 * BeginLoad returns before any loading happens. Results come back only through onLoadComplete. The
 * callback is called once per timeline with a one-entry dictionary. That entry holds either a
 * result built from the importer's events between fromLocalTime and toLocalTime, or a default
 * result together with the exception. Only the dictionary keys are used; the timestamp values are
 * never read.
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
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GlobalAppSettings globalAppSettings;

    public OutlookCalendarDayViewLoader(
        ITimelineEntityFactory timelineEntityFactory,
        GlobalAppSettings globalAppSettings)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.globalAppSettings = globalAppSettings;
    }

    public void BeginLoad(
        Dictionary<Timeline, object> timelinesWithTimestamps,
        DateTime fromLocalTime,
        DateTime toLocalTime,
        Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        ThreadHelper.QueueUserWorkItem(
            () =>
            {
                try
                {
                    // Each timeline is loaded and reported on its own, so one failing calendar
                    // does not stop the others from being delivered.
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var timelineObject = (OutlookCalendarTimeline)timeline;
                            // The cast and the importer call both run inside ToDictionary's value
                            // selector, so their exceptions reach the per-timeline catch below.
                            // The day start shift is read again for each timeline.
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(
                                    a => a,
                                    a => new DayViewLoadResult(
                                        OutlookCalendarImporter.GetEvents(
                                            timelineObject.OutlookCalendars,
                                            timelineObject.UseCategories,
                                            () => timelineEntityFactory.Create<Group>(timelineObject),
                                            () => timelineEntityFactory.Create<Activity>(timelineObject),
                                            fromLocalTime,
                                            toLocalTime,
                                            globalAppSettings.GetSnapshot().GetDayStartShift()),
                                        new Folder[0],
                                        null)),
                                null);
                        }
                        catch (Exception exception)
                        {
                            ApplicationLog.WriteError(exception);
                            // A failed timeline is reported as a default DayViewLoadResult, with
                            // the exception passed as the second argument.
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(a => a, a => default(DayViewLoadResult)),
                                exception);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // This catch reports every timeline in the dictionary with default results.
                    // Timelines that were already delivered can therefore be reported a second
                    // time.
                    ApplicationLog.WriteError(exception);
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(a => a, a => default(DayViewLoadResult)),
                        exception);
                }
            });
    }
}
