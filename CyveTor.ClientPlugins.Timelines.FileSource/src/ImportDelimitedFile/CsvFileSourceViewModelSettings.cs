/*
 * Pairs a CSV path with its column settings, and derives the column layout from which indices are
 * set. With DurationIndex 3 and StartDateIndex null, the end reads as Duration and the start as a
 * single DateTime column.
 */
namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard.ImportDelimitedFile;

public record CsvFileSourceViewModelSettings(string CsvFilePath, CsvFileSourceSettingsDto Settings);

public static class CsvFileSourceSettingsExtensions
{
    public static bool GetEndValueUsesDuration(this CsvFileSourceSettingsDto settings)
    {
        return settings.DurationIndex != null;
    }

    public static bool GetDateTimeUsesSeparateColumns(this CsvFileSourceSettingsDto settings)
    {
        return settings.StartDateIndex != null;
    }

    public static StartValueColumnTypeEnum GetStartValueColumnType(this CsvFileSourceSettingsDto settings)
    {
        // Separate date and time columns are detected from StartDateIndex alone, and the end value
        // reuses that same test when no duration is set.
        return !settings.GetDateTimeUsesSeparateColumns() ? StartValueColumnTypeEnum.DateTime : StartValueColumnTypeEnum.DateTimeSeparate;
    }

    public static EndValueColumnTypeEnum GetEndValueColumnType(this CsvFileSourceSettingsDto settings)
    {
        if (!settings.GetEndValueUsesDuration())
        {
            return !settings.GetDateTimeUsesSeparateColumns() ? EndValueColumnTypeEnum.DateTime : EndValueColumnTypeEnum.DateTimeSeparate;
        }

        return EndValueColumnTypeEnum.Duration;
    }
}
