/*
 * Reads a file source timeline's delimited file and turns the rows that overlap a range into
 * activities, grouped by a group column or by the timeline's name. The whole file is read as
 * UTF-8, and each physical line is one row. Each row is split by the settings, its start and end
 * are parsed, and it is dropped when it falls outside the range, otherwise clipped to it. Rows
 * that fail to parse are logged and skipped; missing settings or an unreadable file throw to the
 * caller.
 */
using System.IO;
using System.Globalization;
using System.Text;
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard.ImportDelimitedFile;

namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

/// <summary>
/// Turns the rows of a file source timeline's delimited file into activities of a range, one group per group value.
/// </summary>
public static class FileSourceImporter
{
    public static Activity[] GetEvents(FileSourceTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to)
    {
        var settings = timeline.CsvSourceSettings ?? throw new InvalidOperationException("The file source timeline has no file settings.");
        var groups = new Dictionary<string, Group>();
        var result = new List<Activity>();
        // This lies outside the per-row try, so an I/O error ends the call; the day-view loader
        // then reports it for that timeline.
        var lines = File.ReadAllLines(timeline.SourceAddress, Encoding.UTF8);

        // The header is skipped when present. Blank lines are skipped too, but they still count in
        // row numbers.
        for (var row = settings.HasHeader ? 1 : 0; row < lines.Length; row++)
        {
            if (string.IsNullOrWhiteSpace(lines[row]))
                continue;

            try
            {
                var fields = SplitRow(lines[row], settings);
                var start = GetStart(fields, settings);
                var end = GetEnd(fields, settings, start);
                // Half-open overlap: a row ending exactly at from, or starting exactly at to, is
                // left out.
                if (start >= to || end <= from)
                    continue;

                // Rows with the same group value share one Group object within this call; its
                // colour is derived from the name through RandomColorGenerator.
                var groupName = settings.GroupIndex is { } groupIndex ? fields[groupIndex] : timeline.DisplayString;
                if (!groups.TryGetValue(groupName, out var group))
                {
                    group = getNewGroup();
                    group.DisplayName = groupName;
                    group.DisplayKey = group.DisplayName;
                    group.SourceId = groupName;
                    group.Color = RandomColorGenerator.GetRandomColor(groupName);
                    groups.Add(groupName, group);
                }

                var activity = getNewActivity();
                // The 1-based physical line, header included: array index 4 gives "path:5".
                activity.SourceId = $"{timeline.SourceAddress}:{row + 1}";
                // Without a title column, the activity takes the group's name.
                activity.DisplayName = settings.TitleIndex is { } titleIndex ? fields[titleIndex] : groupName;
                activity.Group = group;
                activity.StartTime = start < from ? from : start;
                activity.EndTime = end > to ? to : end;
                result.Add(activity);
            }
            catch (Exception ex) when (ex is FormatException or IndexOutOfRangeException or ArgumentException or OverflowException)
            {
                ApplicationLog.WriteError("Skipped row {0} of {1}: {2}", row + 1, timeline.SourceAddress, ex.Message);
            }
        }

        return result.ToArray();
    }

    /// <summary>The row's fields; with quotes, a field in quotes may hold the delimiter and "" stands for a quote.</summary>
    private static string[] SplitRow(string line, CsvFileSourceSettingsDto settings)
    {
        // The delimiter defaults to a comma and may be longer than one character.
        var delimiter = string.IsNullOrEmpty(settings.Delimiter) ? "," : settings.Delimiter;
        if (!settings.HasFieldsEnclosedInQuotes)
            return line.Split(delimiter);

        var fields = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            if (line[i] == '"')
            {
                // Inside quotes, a doubled quote stands for one literal quote, and any other quote
                // opens or closes quoting. With a comma delimiter, the line a,"b,""c""",d splits
                // into a, b,"c" and d.
                if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                    field.Append(line[++i]);
                else
                    quoted = !quoted;
            }
            else if (!quoted && string.CompareOrdinal(line, i, delimiter, 0, delimiter.Length) == 0)
            {
                fields.Add(field.ToString());
                field.Clear();
                // Skips the rest of a multi-character delimiter; the loop's increment moves past
                // its last character.
                i += delimiter.Length - 1;
            }
            else
            {
                field.Append(line[i]);
            }
        }

        // The last field is always added, so a trailing delimiter yields a final empty field.
        fields.Add(field.ToString());
        return fields.ToArray();
    }

    /// <summary>
    /// The start is either one date-time column, or a date column's date plus a time column's time
    /// of day: a time of "14:30" gives 14:30 on that date.
    /// </summary>
    private static DateTime GetStart(string[] fields, CsvFileSourceSettingsDto settings) =>
        settings.GetStartValueColumnType() == StartValueColumnTypeEnum.DateTime
            ? ParseDateTime(fields[settings.StartDateTimeIndex!.Value], settings.DateTimeFormat)
            : ParseDateTime(fields[settings.StartDateIndex!.Value], settings.DateFormat).Date
              + ParseDateTime(fields[settings.StartTimeIndex!.Value], settings.TimeFormat).TimeOfDay;

    /// <summary>
    /// The end is the start plus a duration, or separate date and time columns, or, for any other
    /// column type, a single date-time column.
    /// </summary>
    private static DateTime GetEnd(string[] fields, CsvFileSourceSettingsDto settings, DateTime start) =>
        settings.GetEndValueColumnType() switch
        {
            EndValueColumnTypeEnum.Duration => start + ParseDuration(fields[settings.DurationIndex!.Value], settings),
            EndValueColumnTypeEnum.DateTimeSeparate => ParseDateTime(fields[settings.EndDateIndex!.Value], settings.DateFormat).Date
                                                       + ParseDateTime(fields[settings.EndTimeIndex!.Value], settings.TimeFormat).TimeOfDay,
            _ => ParseDateTime(fields[settings.EndDateTimeIndex!.Value], settings.DateTimeFormat)
        };

    /// <summary>
    /// Values are trimmed first. Without a format, invariant-culture DateTime.Parse is used; with
    /// one, the value must match it exactly.
    /// </summary>
    private static DateTime ParseDateTime(string value, string? format) =>
        string.IsNullOrEmpty(format)
            ? DateTime.Parse(value.Trim(), CultureInfo.InvariantCulture)
            : DateTime.ParseExact(value.Trim(), format, CultureInfo.InvariantCulture);

    /// <summary>A duration in its format, else a decimal number of hours written with the given decimal separator.</summary>
    private static TimeSpan ParseDuration(string value, CsvFileSourceSettingsDto settings)
    {
        // A format follows TimeSpan's custom format syntax, such as hh\:mm.
        if (!string.IsNullOrEmpty(settings.DurationFormat))
            return TimeSpan.ParseExact(value.Trim(), settings.DurationFormat, CultureInfo.InvariantCulture);

        var separator = string.IsNullOrEmpty(settings.DurationDecimalSeparator) ? "." : settings.DurationDecimalSeparator;
        // The separator is swapped for "." before parsing, so with "," the value "1,5" becomes 1.5
        // hours, or 90 minutes. Thousands separators are not allowed, so with "." a value of
        // "1,500" throws FormatException and the row is skipped.
        return TimeSpan.FromHours((double)decimal.Parse(value.Trim().Replace(separator, "."), NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture));
    }
}
