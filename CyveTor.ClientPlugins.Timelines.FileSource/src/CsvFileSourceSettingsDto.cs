namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

/// <param name="TitleIndex">index of column containing a title</param>
/// <param name="GroupIndex">index of column containing a group</param>
/// <param name="StartDateTimeIndex">index of column containing a start date and time</param>
/// <param name="StartDateIndex">index of column containing a start date</param>
/// <param name="StartTimeIndex">index of column containing a start time</param>
/// <param name="EndDateTimeIndex">index of column containing a end date and time</param>
/// <param name="EndDateIndex">index of column containing a end date</param>
/// <param name="EndTimeIndex">index of column containing a end time</param>
/// <param name="DurationIndex">index of column containing a duration</param>
/// <param name="DateTimeFormat">format of date and time column</param>
/// <param name="DateFormat">format of date column</param>
/// <param name="TimeFormat">format of time column</param>
/// <param name="DurationFormat">format of duration column</param>
/// <param name="DurationDecimalSeparator">decimal separator used in duration column</param>
/// <param name="Delimiter">delimiter used in the file</param>
public record CsvFileSourceSettingsDto
(
    int? TitleIndex,
    int? GroupIndex,
    int? StartDateTimeIndex,
    int? StartDateIndex,
    int? StartTimeIndex,
    int? EndDateTimeIndex,
    int? EndDateIndex,
    int? EndTimeIndex,
    int? DurationIndex,
    string? DateTimeFormat,
    string? DateFormat,
    string? TimeFormat,
    string? DurationFormat,
    string? DurationDecimalSeparator,
    string? Delimiter,
    bool HasFieldsEnclosedInQuotes,
    bool HasHeader
);
