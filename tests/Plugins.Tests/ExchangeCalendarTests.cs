/*
 * Tests the ExchangeCalendar source type through the shared test host on two sign-in paths: a
 * token path that reads graph.json and a user name and password path that reads exchange.json,
 * both in TestHost.StubData. Each test writes its data file, creates a timeline with matching
 * options, then checks the day view from LoadDay, the range from Fetch, or the errors either one
 * raises. The last test drives the add-timeline wizard through its private validation method and
 * inspects the timeline it saves.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Xunit;

namespace Plugins.Tests;

public class ExchangeCalendarTests
{
    private static readonly DateTime Day = new(2026, 12, 18);
    /// <summary>
    /// Events are written in the machine's local zone, so the "dd HH:mm" times that Show prints
    /// match the literal times in the data.
    /// </summary>
    private static readonly string Zone = TimeZoneInfo.Local.Id;

    /// <summary>
    /// Start and end are the tail after "2026-12-", so "18T09:00" becomes "2026-12-18T09:00:00".
    /// Extra text goes in just before "start", so it must end with a comma.
    /// </summary>
    private static string Event(string id, string subject, bool allDay, string start, string end, string extra = "") =>
        $$$"""{"id":"{{{id}}}","subject":"{{{subject}}}","isAllDay":{{{(allDay ? "true" : "false")}}},{{{extra}}}"start":{"dateTime":"2026-12-{{{start}}}:00","timeZone":"{{{Zone}}}"},"end":{"dateTime":"2026-12-{{{end}}}:00","timeZone":"{{{Zone}}}"}}""";

    /// <summary>
    /// The data file always holds access token "token-1". Any other token, such as "expired",
    /// disagrees with it, and the tests expect that to surface as a 401. ValidUntilUtc lies far
    /// ahead, so the token is never treated as run out.
    /// </summary>
    private static Timeline Office365Timeline(string accessToken = "token-1")
    {
        // There are four events and a page size of 2. g1 carries a location and categories, g2
        // crosses midnight, g3 is all-day and g4 falls on the day before.
        File.WriteAllText(Path.Combine(TestHost.StubData, "graph.json"), $$"""
            {"accessToken":"token-1","timeZone":"{{Zone}}","pageSize":2,"events":[
              {{Event("g1", "Planning", false, "18T09:00", "18T10:30", "\"location\":{\"displayName\":\"Room 2\"},\"categories\":[\"Blue\",\"Project\"],")}},
              {{Event("g2", "Late call", false, "18T23:00", "19T01:00")}},
              {{Event("g3", "Holiday", true, "18T00:00", "19T00:00")}},
              {{Event("g4", "Earlier", false, "17T09:00", "17T10:00")}}]}
            """);
        return TestHost.Host.CreateTimeline("CyveTor/ExchangeCalendar", new()
        {
            ["AccessToken"] = accessToken, ["ValidUntilUtc"] = "2099-01-01T00:00:00Z", ["SerializedTokenCache"] = "[1,2]"
        });
    }

    private static Timeline LegacyTimeline(string data)
    {
        File.WriteAllText(Path.Combine(TestHost.StubData, "exchange.json"), data);
        // Giving Username and Password without AccessToken selects the path that reads
        // exchange.json.
        return TestHost.Host.CreateTimeline("CyveTor/ExchangeCalendar", new() { ["Username"] = "u@example.com", ["Password"] = "secret" });
    }

    /// <summary>
    /// Round-trip ("o") text of a local time with its offset, so the legacy data reads back as the
    /// same local hours.
    /// </summary>
    private static string At(int day, int hour) => new DateTimeOffset(new DateTime(2026, 12, day, hour, 0, 0)).ToString("o");

    private static string Show(Activity a) => $"{a.DisplayName} {a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm}{(a.IsActive ? "" : " inactive")}";

    [Fact]
    public void DayViewShowsOffice365EventsClippedToTheDayOrReportsTheError()
    {
        var activities = TestHost.Host.LoadDay(Office365Timeline(), Day).Activities;

        // The location and categories are appended to the subject in parentheses. Late call, 23:00
        // to 01:00, is cut at midnight, and g4 from the 17th is left out.
        Assert.Equal(new[] { "Planning (Room 2) (Blue, Project) 18 09:00-18 10:30", "Late call 18 23:00-19 00:00", "Holiday 18 00:00-19 00:00 inactive" },
            activities.Select(Show));
        // On this path groups are named "ExchangeCalendar", without the space the legacy path
        // uses.
        Assert.All(activities, a => Assert.Equal("ExchangeCalendar", a.Group.DisplayName));
        // The 401 may sit in an inner exception, so the base exception's message is checked.
        Assert.Contains("401", Assert.ThrowsAny<Exception>(() => TestHost.Host.LoadDay(Office365Timeline("expired"), Day)).GetBaseException().Message);
    }

    [Fact]
    public void FetcherGivesEachDayNewestFirstAndRefusesATimelineWithoutCredentials()
    {
        // Fetching the 17th to the 18th lists day 18 before day 17. Within day 18, the two items
        // ending at midnight come before Planning.
        var activities = TestHost.Host.Fetch(Office365Timeline(), Day.AddDays(-1), Day);

        Assert.Equal(new[] { "Late call 18 23:00-19 00:00", "Holiday 18 00:00-19 00:00 inactive", "Planning (Room 2) (Blue, Project) 18 09:00-18 10:30",
            "Earlier 17 09:00-17 10:00" }, activities.Select(Show));
        // A timeline with no options has neither kind of credential, and Fetch refuses it with a
        // message naming both.
        var bare = TestHost.Host.CreateTimeline("CyveTor/ExchangeCalendar", new());
        Assert.Contains("neither a sign-in token nor a user name and password", Assert.ThrowsAny<Exception>(() => TestHost.Host.Fetch(bare, Day, Day)).Message);
        Assert.Contains("401", Assert.ThrowsAny<Exception>(() => TestHost.Host.Fetch(Office365Timeline("expired"), Day, Day)).GetBaseException().Message);
    }

    [Fact]
    public void LegacyEventsComeFromExchangeWebServices()
    {
        // x3 runs from 22:00 on the 17th to 02:00 on the 18th, and x4 lies on the 16th. This
        // format marks all-day items with isAllDayEvent.
        var timeline = LegacyTimeline($$"""
            {"items":[{"id":"x1","subject":"Budget","location":"HQ","categories":["Finance"],"start":"{{At(18, 13)}}","end":"{{At(18, 14)}}"},
                      {"id":"x2","subject":"Company day","isAllDayEvent":true,"start":"{{At(18, 0)}}","end":"{{At(19, 0)}}"},
                      {"id":"x3","subject":"Overnight","start":"{{At(17, 22)}}","end":"{{At(18, 2)}}"},
                      {"id":"x4","subject":"Old","start":"{{At(16, 13)}}","end":"{{At(16, 14)}}"}]}
            """);

        var activities = TestHost.Host.LoadDay(timeline, Day).Activities;

        // Overnight keeps only its part after midnight, 00:00 to 02:00, and Old does not appear.
        Assert.Equal(new[] { "Budget (HQ) (Finance) 18 13:00-18 14:00", "Company day 18 00:00-19 00:00 inactive", "Overnight 18 00:00-18 02:00" },
            activities.Select(Show));
        Assert.Equal("Exchange Calendar", activities[0].Group.DisplayName);
    }

    [Fact]
    public void LegacyErrorResponseFailsWithItsCodeAndMessage()
    {
        // The data holds an error object instead of items.
        var timeline = LegacyTimeline("""{"error":{"code":"ErrorAccessDenied","message":"Access is denied."}}""");

        var error = Assert.ThrowsAny<Exception>(() => TestHost.Host.Fetch(timeline, Day, Day));

        Assert.Contains("Response code: ErrorAccessDenied, Message: Access is denied.", error.Message);
    }

    [Fact]
    public void WizardSavesTheTimelineWithTheCredentialsTokens()
    {
        var wizard = (AddExchangeCalendarSourceTimelineViewModel)TestHost.Host.Registry.AddTimelineViewModelFactories["CyveTor/ExchangeCalendar"]();
        wizard.State = new TimelineEditorWizardState();
        // ValidateCredentials is private, so the test reaches it by reflection.
        var validate = typeof(AddExchangeCalendarSourceTimelineViewModel).GetMethod("ValidateCredentials", BindingFlags.NonPublic | BindingFlags.Instance);
        // The wizard takes its token, cache and expiry from these global credentials. Using
        // token-2 makes the copied token distinguishable from the data file's token-1.
        TestHost.Host.Container.Resolve<Office365Credentials>().SetGlobalCredentialsFromTimelineOptions((ExchangeCalendarTimeline)Office365Timeline("token-2"));

        // With IsAuthSuccess unset and no title, validation refuses and stores no timeline, which
        // the single-item check below relies on.
        Assert.False((bool)validate.Invoke(wizard, null));
        wizard.IsAuthSuccess = true;
        wizard.Title = "Work calendar";
        Assert.True((bool)validate.Invoke(wizard, null));

        var saved = Assert.IsType<ExchangeCalendarTimeline>(Assert.Single(wizard.State.AddedTimelines));
        // Besides the title and token, the saved timeline gets the source type name and an update
        // interval of one second.
        Assert.Equal(("Work calendar", "token-2", "CyveTor/ExchangeCalendar", TimeSpan.FromSeconds(1)),
            (saved.DisplayName, saved.AccessToken, saved.SourceTypeName, saved.UpdateInterval));
        // The option text "[1,2]" comes back as the values 1 and 2.
        Assert.Equal(new[] { 1, 2 }, saved.SerializedTokenCache);
        Assert.Equal(DateTimeOffset.Parse("2099-01-01T00:00:00Z"), DateTimeOffset.Parse(saved.ValidUntilUtc));
    }
}
