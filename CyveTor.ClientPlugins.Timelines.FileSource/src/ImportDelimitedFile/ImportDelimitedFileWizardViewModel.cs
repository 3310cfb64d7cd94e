/*
 * Holds the configure-file window's choices and converts them to and from the saved CSV source
 * settings. Initialize fills the properties from stored settings, the window edits them, and
 * GetSettings builds new settings from them. The properties keep every index the user entered,
 * even for column kinds not chosen; only GetSettings drops the unused ones.
 */
namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard.ImportDelimitedFile;

/// <summary>
/// The model of the configure-file window: which file, how it is delimited and which columns hold what.
/// </summary>
public class ImportDelimitedFileWizardViewModel : IDisposable
{
    public string? FilePath { get; set; }
    /// <summary>
    /// A comma unless Initialize overwrites it with the stored value.
    /// </summary>
    public string? Delimiter { get; set; } = ",";
    public bool HasFieldsEnclosedInQuotes { get; set; }
    public bool HasHeader { get; set; }
    public int? TitleIndex { get; set; }
    public int? GroupIndex { get; set; }
    public StartValueColumnTypeEnum StartValueColumnType { get; set; }
    public EndValueColumnTypeEnum EndValueColumnType { get; set; }
    public int? StartDateTimeIndex { get; set; }
    public int? StartDateIndex { get; set; }
    public int? StartTimeIndex { get; set; }
    public int? EndDateTimeIndex { get; set; }
    public int? EndDateIndex { get; set; }
    public int? EndTimeIndex { get; set; }
    public int? DurationIndex { get; set; }
    public string? DateTimeFormat { get; set; }
    public string? DateFormat { get; set; }
    public string? TimeFormat { get; set; }
    public string? DurationFormat { get; set; }
    public string? DurationDecimalSeparator { get; set; }

    public void Initialize(CsvFileSourceViewModelSettings? settings)
    {
        // With no stored settings every property keeps its default, so a new source starts with a
        // comma delimiter and no file.
        if (settings == null)
            return;

        var s = settings.Settings;
        FilePath = settings.CsvFilePath;
        Delimiter = s.Delimiter;
        HasFieldsEnclosedInQuotes = s.HasFieldsEnclosedInQuotes;
        HasHeader = s.HasHeader;
        TitleIndex = s.TitleIndex;
        GroupIndex = s.GroupIndex;
        StartValueColumnType = s.GetStartValueColumnType();
        EndValueColumnType = s.GetEndValueColumnType();
        StartDateTimeIndex = s.StartDateTimeIndex;
        StartDateIndex = s.StartDateIndex;
        StartTimeIndex = s.StartTimeIndex;
        EndDateTimeIndex = s.EndDateTimeIndex;
        EndDateIndex = s.EndDateIndex;
        EndTimeIndex = s.EndTimeIndex;
        DurationIndex = s.DurationIndex;
        DateTimeFormat = s.DateTimeFormat;
        DateFormat = s.DateFormat;
        TimeFormat = s.TimeFormat;
        DurationFormat = s.DurationFormat;
        DurationDecimalSeparator = s.DurationDecimalSeparator;
    }

    /// <summary>The chosen file and settings; the indexes of the columns that the chosen kinds don't use are null.</summary>
    public CsvFileSourceViewModelSettings GetSettings()
    {
        var separateStart = StartValueColumnType == StartValueColumnTypeEnum.DateTimeSeparate;
        var separateEnd = EndValueColumnType == EndValueColumnTypeEnum.DateTimeSeparate;
        var duration = EndValueColumnType == EndValueColumnTypeEnum.Duration;
        // Example: a separate start with StartDateTimeIndex 2, StartDateIndex 0 and StartTimeIndex
        // 1 gives null, 0, 1, and a Duration end keeps only DurationIndex of the four end indexes.
        // The format strings pass through whatever the kinds are, and a null FilePath becomes an
        // empty string. The arguments are positional, so their order must match the settings
        // constructor.
        return new CsvFileSourceViewModelSettings(FilePath ?? string.Empty, new CsvFileSourceSettingsDto(
            TitleIndex,
            GroupIndex,
            separateStart ? null : StartDateTimeIndex,
            separateStart ? StartDateIndex : null,
            separateStart ? StartTimeIndex : null,
            separateEnd || duration ? null : EndDateTimeIndex,
            separateEnd ? EndDateIndex : null,
            separateEnd ? EndTimeIndex : null,
            duration ? DurationIndex : null,
            DateTimeFormat,
            DateFormat,
            TimeFormat,
            DurationFormat,
            DurationDecimalSeparator,
            Delimiter,
            HasFieldsEnclosedInQuotes,
            HasHeader));
    }

    /// <summary>
    /// Nothing is held that needs releasing; the empty method only satisfies IDisposable.
    /// </summary>
    public void Dispose()
    {
    }
}
