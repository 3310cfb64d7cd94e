/*
 * Reads delimited text files as timelines. Each test writes a file under the test root, passes its
 * path and its column settings serialized to JSON as timeline options, and checks what LoadDay or
 * Fetch produce. Three settings objects cover a combined date-time layout, separate date and time
 * columns, and a start with a duration. The other tests round-trip the settings through the import
 * wizard model and create a timeline through the add-timeline wizard's private CreateTimeline.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard;
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard.ImportDelimitedFile;
using Newtonsoft.Json;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Xunit;

namespace Plugins.Tests;

public class FileSourceTests
{
    private static readonly DateTime Day = new(2026, 12, 18);

    /// <summary>
    /// Used with ";"-separated files whose columns 0 to 3 hold task, group, start and end, each
    /// date and time in one field.
    /// </summary>
    private static readonly CsvFileSourceSettingsDto DateTimeColumns = new(0, 1, 2, null, null, 3, null, null, null,
        "yyyy-MM-dd HH:mm", null, null, null, null, ";", true, true);

    /// <summary>
    /// Six ","-separated columns: task, group, start date, start time, end date and end time.
    /// </summary>
    private static readonly CsvFileSourceSettingsDto SeparateColumns = new(0, 1, null, 2, 3, null, 4, 5, null,
        null, "dd.MM.yyyy", "HH:mm", null, null, ",", false, false);

    /// <summary>
    /// Tab-separated: task in column 0, column 1 unused, start date and time in 2 and 3, and a
    /// duration in 4 with "," as decimal separator.
    /// </summary>
    private static readonly CsvFileSourceSettingsDto DurationColumn = new(0, null, null, 2, 3, null, null, null, 4,
        null, "dd.MM.yyyy", "HH:mm", null, ",", "\t", false, true);

    private static Timeline Timeline(CsvFileSourceSettingsDto settings, string content)
    {
        // Each call gets a new file name, so timelines from different tests never read each
        // other's file.
        var file = Path.Combine(TestHost.Root, Guid.NewGuid() + ".csv");
        File.WriteAllText(file, content);
        return TestHost.Host.CreateTimeline("CyveTor/File", new() { ["SourceAddress"] = file, ["CsvSourceSettings"] = JsonConvert.SerializeObject(settings) });
    }

    private static string Show(Activity a) => $"{a.Group.DisplayName}: {a.DisplayName} {a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm}";

    [Fact]
    public void DayViewShowsTheDaysRowsInTheirGroups()
    {
        // The rows cover a header, a ";" inside quotes, a doubled quote, a row on the previous day
        // and a start that is not a date.
        var timeline = Timeline(DateTimeColumns, """"
            Task;Project;Start;End
            "Write report; draft";Docs;2026-12-18 09:00;2026-12-18 11:30
            Review;Docs;2026-12-18 23:00;2026-12-19 01:00
            "Call ""Bob""";Sales;2026-12-18 14:00;2026-12-18 15:00
            Yesterday;Sales;2026-12-17 10:00;2026-12-17 11:00
            Broken;Sales;not a date;2026-12-18 12:00
            """");

        var activities = TestHost.Host.LoadDay(timeline, Day).Activities;

        // The quoted ";" stays in the name and the doubled quote becomes one quote. Review is cut
        // at midnight. Yesterday and Broken are dropped without failing the load.
        Assert.Equal(new[] { "Docs: Write report; draft 18 09:00-18 11:30", "Docs: Review 18 23:00-19 00:00", "Sales: Call \"Bob\" 18 14:00-18 15:00" },
            activities.Select(Show));
        // Rows with the same group name share one Group object.
        Assert.Same(activities[0].Group, activities[1].Group);
    }

    [Fact]
    public void SeparateDateAndTimeColumnsWithoutQuotesOrHeader()
    {
        // Read without quote handling, the second row splits at its comma into seven fields. Its
        // start date column then holds "Ops", so the row is dropped.
        var timeline = Timeline(SeparateColumns, """
            Plan,Ops,17.12.2026,22:00,18.12.2026,01:00
            "Quoted, split",Ops,18.12.2026,10:00,18.12.2026,11:00
            """);

        var activities = TestHost.Host.Fetch(timeline, Day.AddDays(-1), Day);

        // Plan crosses midnight and comes back as two pieces, with the 18th first.
        Assert.Equal(new[] { "Ops: Plan 18 00:00-18 01:00", "Ops: Plan 17 22:00-18 00:00" }, activities.Select(Show));
    }

    [Fact]
    public void DurationIsHoursWithTheSeparatorOrInItsFormat()
    {
        // Design's "1,5" is a decimal hour count, while Test's "02:30" is a clock-style duration.
        var content = "Task\t\tDate\tFrom\tHours\nDesign\t\t18.12.2026\t08:15\t1,5\nTest\t\t18.12.2026\t13:00\t02:30\n";

        // Without DurationFormat, "1,5" reads as 1.5 hours, so 08:15 plus 1:30 gives 09:45.
        // "02:30" is not read, so Test is dropped.
        Assert.Equal(new[] { "Design 08:15-09:45" },
            TestHost.Host.LoadDay(Timeline(DurationColumn, content), Day).Activities.Select(a => $"{a.DisplayName} {a.StartTime:HH:mm}-{a.EndTime:HH:mm}"));
        // With the "hh\:mm" format the roles swap: Test runs 13:00 to 15:30 and Design is dropped.
        Assert.Equal(new[] { "Test 13:00-15:30" },
            TestHost.Host.LoadDay(Timeline(DurationColumn with { DurationFormat = @"hh\:mm" }, content), Day).Activities
                .Select(a => $"{a.DisplayName} {a.StartTime:HH:mm}-{a.EndTime:HH:mm}"));
        // "," is no thousands separator: with "." it makes the row unreadable.
        Assert.Empty(TestHost.Host.LoadDay(Timeline(DurationColumn with { DurationDecimalSeparator = "." }, content), Day).Activities);
    }

    [Fact]
    public void ConfigureFileSettingsRoundTrip()
    {
        // For each layout, initializing the wizard model and reading it back yields an equal
        // settings record.
        foreach (var settings in new[] { DateTimeColumns, SeparateColumns, DurationColumn })
        {
            using var model = new ImportDelimitedFileWizardViewModel();
            model.Initialize(new CsvFileSourceViewModelSettings("/data/work.csv", settings));

            Assert.Equal(new CsvFileSourceViewModelSettings("/data/work.csv", settings), model.GetSettings());
        }

        using var changed = new ImportDelimitedFileWizardViewModel();
        changed.Initialize(new CsvFileSourceViewModelSettings("/data/work.csv", SeparateColumns));
        // Switching the end to a duration clears the end date and end time indices and leaves the
        // rest unchanged.
        changed.EndValueColumnType = EndValueColumnTypeEnum.Duration;
        changed.DurationIndex = 6;
        Assert.Equal(SeparateColumns with { EndDateIndex = null, EndTimeIndex = null, DurationIndex = 6 }, changed.GetSettings().Settings);
    }

    [Fact]
    public void AddTimelineWizardCreatesTheFileTimeline()
    {
        var wizard = (AddFileSourceTimelineViewModel)TestHost.Host.Registry.AddTimelineViewModelFactories["CyveTor/File"]();
        wizard.State = new TimelineEditorWizardState();
        // OnViewLoaded runs before the private CreateTimeline, which is reached by reflection.
        wizard.OnViewLoaded(false);
        var createTimeline = typeof(AddFileSourceTimelineViewModel).GetMethod("CreateTimeline", BindingFlags.NonPublic | BindingFlags.Instance);

        Assert.True((bool)createTimeline.Invoke(wizard, new object[] { new CsvFileSourceViewModelSettings("/data/work.csv", DateTimeColumns) }));

        var timeline = Assert.IsType<FileSourceTimeline>(Assert.Single(wizard.State.AddedTimelines));
        // The new timeline keeps the path and settings and gets the generic group type name and a
        // fixed display name string.
        Assert.Equal(("/data/work.csv", DateTimeColumns, "CyveTor/Generic/Group", "CyveTor.Plugin.CustomFileSource.Name"),
            (timeline.SourceAddress, timeline.CsvSourceSettings, timeline.GenericTypeName, timeline.DisplayName));
    }
}
