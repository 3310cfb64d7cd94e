/*
 * Tests the OutlookCalendarTimeline source type in the test host: its options parse into
 * calendars, loading and fetching throw, and its wizard factory is registered. OutlookGroups is
 * tested on its own for mapping categories to groups and for the range of color numbers.
 */
using System;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Oblatix.CyveTor.Plugins.Groups;
using Xunit;

namespace Plugins.Tests;

public class OutlookCalendarTests
{
    private static Group Named(string name) => new() { DisplayName = name };

    [Fact]
    public void LoaderAndFetcherAreRegisteredAndReportThatOutlookIsMissing()
    {
        // OutlookCalendars is a JSON list of name and color pairs, and UseCategories is passed as
        // the text "true".
        var timeline = TestHost.Host.CreateTimeline("OutlookCalendarTimeline", new()
        {
            ["OutlookCalendars"] = """[{"Name":"Calendar","Color":0}]""", ["UseCategories"] = "true"
        });

        Assert.IsType<OutlookCalendarTimeline>(timeline);
        Assert.Equal("Calendar", ((OutlookCalendarTimeline)timeline).OutlookCalendars.Single().Name);
        // Both LoadDay and Fetch throw in the test host.
        Assert.ThrowsAny<Exception>(() => TestHost.Host.LoadDay(timeline, new DateTime(2026, 12, 18)));
        Assert.ThrowsAny<Exception>(() => TestHost.Host.Fetch(timeline, new DateTime(2026, 12, 18), new DateTime(2026, 12, 18)));
        Assert.IsType<AddOutlookCalendarSourceTimelineViewModel>(TestHost.Host.Registry.AddTimelineViewModelFactories["OutlookCalendarTimeline"]());
    }

    [Fact]
    public void ActivityGroupIsTheFirstKnownCategoryElseTheDefault()
    {
        var groups = new OutlookGroups { Named("Red"), Named("Blue") };
        // Before a default group is set, looking up even a known category throws.
        Assert.Throws<Exception>(() => groups.GetGroup("Red"));

        var calendar = Named("Calendar");
        groups.SetDefaultGroup(calendar);
        // Setting the same group again adds nothing, so the count stays at three.
        groups.SetDefaultGroup(calendar);

        Assert.Equal(3, groups.Count);
        Assert.Same(calendar, groups.GetGroup(""));
        // Categories are split at ";" and trimmed, and the first entry decides. Blue wins here
        // although Red comes first in the collection.
        Assert.Equal("Blue", groups.GetGroup(" Blue ; Red").DisplayName);
        // Green is unknown, so the default comes back even though Red, later in the string, is a
        // known group.
        Assert.Same(calendar, groups.GetGroup("Green;Red"));
    }

    [Fact]
    public void OutlookColorOutOfRangeIsRefused()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
    }
}
