/*
 * Loads the activities of file source timelines, both for the day view and for a day-by-day
 * enumeration, and both paths go through FileSourceImporter.GetEvents. The loader reads on a
 * queued work item and reports each timeline separately through the callback, passing a null
 * result with the exception on failure. The fetcher walks from the last day down to the first and
 * yields each day's activities, latest end first.
 */
namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

public class FileSourceDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory timelineEntityFactory;

    public FileSourceDayViewLoader(ITimelineEntityFactory timelineEntityFactory)
    {
        this.timelineEntityFactory = timelineEntityFactory;
    }

    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
        Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        // The whole loop runs on one queued work item, so the callbacks run on that thread.
        ThreadHelper.QueueUserWorkItem(() =>
        {
            // The timestamp values are not used; each timeline's file is read in full every time.
            foreach (var timeline in timelinesWithTimestamps.Keys)
            {
                try
                {
                    var activities = FileSourceImporter.GetEvents((FileSourceTimeline)timeline,
                        () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline),
                        fromLocalTime, toLocalTime);
                    // One callback per timeline, each with a one-entry dictionary: three timelines
                    // give three calls. The result has no folders.
                    onLoadComplete(new Dictionary<Timeline, DayViewLoadResult> { [timeline] = new(activities, new Folder[0], null) }, null);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    // A failing timeline is reported with a null result, and the loop goes on to
                    // the next one.
                    onLoadComplete(new Dictionary<Timeline, DayViewLoadResult> { [timeline] = null }, ex);
                }
            }
        });
    }
}

public class FileSourceActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GlobalAppSettings globalAppSettings;

    public FileSourceActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.globalAppSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
    {
        var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

        // Days run downward: with startDate 3 and endDate 5 the order is 5, 4, 3. Enumeration is
        // lazy, so each day's file read happens only when that day is reached. An activity that
        // crosses a day boundary is clipped to each day and appears once per day it touches.
        for (var day = endDate; day >= startDate; day--)
        {
            foreach (var activity in FileSourceImporter.GetEvents((FileSourceTimeline)timeline,
                         () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline),
                         day.AsStartDateTime(dayStartShift), day.AsEndDateTime(dayStartShift)).OrderByDescending(a => a.EndTime))
            {
                yield return activity;
            }
        }
    }
}
