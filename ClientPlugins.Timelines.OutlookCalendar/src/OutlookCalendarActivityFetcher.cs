/*
 * Lists the activities of a timeline's Outlook calendars one day at a time, starting with the
 * latest day, so the whole sequence runs backward in time. For each day it works out start and end
 * times from the day number and the global day start shift, then asks OutlookCalendarImporter for
 * that day's events. The method is an iterator, so the importer is only called for a day when the
 * consumer reaches that day.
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
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.CyveTorGrammar;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GlobalAppSettings globalAppSettings;

    public OutlookCalendarActivityFetcher(
        ITimelineEntityFactory timelineEntityFactory,
        GlobalAppSettings globalAppSettings)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.globalAppSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(
        Timeline timeline,
        int startDate,
        int endDate,
        string query,
        DefaultNodeBehavior defaultNodeBehavior)
    {
        // Because this is an iterator, the shift is read on the first MoveNext rather than at the
        // call. It is read once, so all days in one enumeration use the same shift.
        var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

        // Runs from endDate down to startDate inclusive. For example, startDate 5 and endDate 7
        // give days 7, 6 and 5. If startDate is greater than endDate, nothing is yielded.
        for (var day = endDate; day >= startDate; day--)
        {
            // Throws InvalidCastException for any other timeline type, but only once at least one
            // day is enumerated.
            var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

            var enumerable =
                OutlookCalendarImporter
                    .GetEvents(
                        outlookCalendarTimeline.OutlookCalendars,
                        outlookCalendarTimeline.UseCategories,
                        () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                        () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                        WindowsDayStartShiftHelper.AsStartDateTime(day, dayStartShift),
                        WindowsDayStartShiftHelper.AsEndDateTime(day, dayStartShift),
                        dayStartShift);

            // Sorting buffers all of the day's events before the first one is yielded.
            foreach (var activity in enumerable.OrderByDescending(a => a.EndTime))
            {
                yield return activity;
            }
        }
    }
}
