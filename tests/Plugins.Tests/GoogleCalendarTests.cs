/*
 * Drives the GoogleCalendar source type from google-calendar.json in TestHost.StubData, which
 * holds two calendars, a color palette and each calendar's events. Timeline() writes that file,
 * creates a timeline showing only the "work" calendar, and stores a sign-in token under the
 * timeline's key so LoadDay and Fetch can read the events. Other tests shift the start of the day
 * through a shared setting, overwrite the file to provoke errors, and open the add-timeline wizard
 * from its registered factory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Xunit;

namespace Plugins.Tests;

public class GoogleCalendarTests
{
    private static readonly DateTime Day = new(2026, 12, 18);

    /// <summary>
    /// Produces a {"dateTime": ...} object holding a local time in round-trip form.
    /// </summary>
    private static string At(int day, int hour) => $"{{\"dateTime\":\"{new DateTimeOffset(new DateTime(2026, 12, day, hour, 0, 0)):o}\"}}";

    private static Timeline Timeline()
    {
        // w2 crosses midnight into the 18th, w3 and w4 are date-only all-day events, w5 lies two
        // days later, and h1 belongs to the calendar that is not shown.
        var events = $$$"""
            "work": [
              {"id":"w1","summary":"Standup","location":"Room 4","description":"daily","start":{{{At(18, 9)}}},"end":{{{At(18, 10)}}}},
              {"id":"w2","summary":"Night shift","start":{{{At(17, 22)}}},"end":{{{At(18, 2)}}}},
              {"id":"w3","summary":"Offsite","start":{"date":"2026-12-18"},"end":{"date":"2026-12-19"}},
              {"id":"w4","summary":"Yesterday","start":{"date":"2026-12-17"},"end":{"date":"2026-12-18"}},
              {"id":"w5","summary":"Later","start":{{{At(20, 9)}}},"end":{{{At(20, 10)}}}}],
            "home": [{"id":"h1","summary":"Dentist","start":{{{At(18, 16)}}},"end":{{{At(18, 17)}}}}]
            """;
        // Work names palette entry "1" and also has its own background color, and the tests expect
        // the palette color.
        File.WriteAllText(Path.Combine(TestHost.StubData, "google-calendar.json"), $$$"""
            {"calendars":[{"id":"work","summary":"Work","colorId":"1","backgroundColor":"#336699"},{"id":"home","summary":"Home","backgroundColor":"#aa3300"}],
             "colors":{"1":{"background":"#a4bdfc"}}, "events":{ {{{events}}} }}
            """);
        var timeline = TestHost.Host.CreateTimeline("CyveTor/GoogleCalendar", new() { ["CalendarsToShow"] = "work" });
        // The token is stored under the timeline's key, so the timeline has to exist first.
        PluginHost.GoogleSignIn.StoreToken(TestHost.Host.Contexts["ClientPlugins.Timelines.GoogleCalendar"].ContentDir, timeline.TimelineKey);
        return timeline;
    }

    private static string Show(Activity a) => $"{a.DisplayName} {a.StartTime:dd HH}-{a.EndTime:dd HH}{(a.IsActive ? "" : " inactive")}";

    [Fact]
    public void DayViewShowsCheckedCalendarsEventsClippedToTheDay()
    {
        var activities = TestHost.Host.LoadDay(Timeline(), Day).Activities;

        // Dentist is missing because only "work" is in CalendarsToShow. The date-only Offsite is
        // inactive and spans the whole day. Night shift keeps only 00 to 02.
        Assert.Equal(new[] { "Standup (Room 4) 18 09-18 10", "Night shift 18 00-18 02", "Offsite 18 00-19 00 inactive" }, activities.Select(Show));
        // The group takes the calendar's summary as both name and key. Its color is palette entry
        // "#a4bdfc" with full alpha, 0xFFA4BDFC, not the calendar's own "#336699".
        Assert.All(activities, a => Assert.Equal(("Work", "Work", unchecked((int)0xFFA4BDFC)), (a.Group.DisplayName, a.Group.DisplayKey, a.Group.Color)));
        // The details repeat the display name, location included, then the description on a new
        // line.
        Assert.Equal("Standup (Room 4)" + Environment.NewLine + "daily", activities[0].DetailsDescription);
    }

    [Fact]
    public void FetcherGivesEachDayNewestFirst()
    {
        var activities = TestHost.Host.Fetch(Timeline(), Day.AddDays(-1), Day);

        // For the 17th, Night shift adds its 22 to 00 piece, and the all-day Yesterday appears,
        // which the day view of the 18th left out.
        Assert.Equal(new[] { "Offsite 18 00-19 00 inactive", "Standup (Room 4) 18 09-18 10", "Night shift 18 00-18 02",
            "Night shift 17 22-18 00", "Yesterday 17 00-18 00 inactive" }, activities.Select(Show));
    }

    [Fact]
    public void DayStartShiftMovesTheDay()
    {
        // A six-hour shift makes the day run from 18 06:00 to 19 06:00. Night shift, ending at 02,
        // falls outside, and Offsite is moved onto the shifted day rather than cut.
        TestHost.Host.Settings.Set("DayStartShift", (TimeSpan?)TimeSpan.FromHours(6));
        try
        {
            var activities = TestHost.Host.LoadDay(Timeline(), Day).Activities;

            Assert.Equal(new[] { "Standup (Room 4) 18 09-18 10", "Offsite 18 06-19 06 inactive" }, activities.Select(Show));
        }
        finally
        {
            // The setting lives on the shared host, so it is reset even when an assertion fails.
            TestHost.Host.Settings.Set("DayStartShift", null);
        }
    }

    [Fact]
    public void LoaderReportsErrorOfATimeline()
    {
        var timeline = Timeline();
        // The file is broken only after the timeline and its token exist, so the failure comes
        // from reading events.
        File.WriteAllText(Path.Combine(TestHost.StubData, "google-calendar.json"), "not json");

        Assert.ThrowsAny<Exception>(() => TestHost.Host.LoadDay(timeline, Day));
    }

    [Fact]
    public void AddTimelineWizardIsReachableFromItsRegisteredFactory()
    {
        var wizard = TestHost.Host.Registry.AddTimelineViewModelFactories["CyveTor/GoogleCalendar"]();

        var model = Assert.IsType<AddGoogleCalendarTimelineViewModel>(wizard);
        Assert.Equal("CyveTor/GoogleCalendar", model.Title);
        // Authorize can run as soon as the wizard is created.
        Assert.True(model.AuthorizeCommand.CanExecute);
    }

    [Fact]
    public void EditedTimelineWhoseCalendarsFailToLoadShowsTheErrorAndDoesNotFinish()
    {
        var wizard = (AddGoogleCalendarTimelineViewModel)TestHost.Host.Registry.AddTimelineViewModelFactories["CyveTor/GoogleCalendar"]();
        wizard.State = new TimelineEditorWizardState { EditedTimeline = Timeline() };
        File.WriteAllText(Path.Combine(TestHost.StubData, "google-calendar.json"), "not json");

        // The calendars load after this call returns, so the test waits up to ten seconds for
        // Error to be set.
        wizard.OnViewLoaded(false);

        Assert.True(SpinWait.SpinUntil(() => wizard.Error != null, TimeSpan.FromSeconds(10)));
        var finish = typeof(AddGoogleCalendarTimelineViewModel).GetMethod("CanMoveToNextPageInternal", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.False((bool)finish.Invoke(wizard, null));
        // Once loading has failed, the error left on the wizard is the empty-selection message,
        // and no timeline is recorded as updated.
        Assert.Equal("Please select at least one calendar", wizard.Error.Message);
        Assert.Empty(wizard.State.UpdatedTimelines);
    }
}
