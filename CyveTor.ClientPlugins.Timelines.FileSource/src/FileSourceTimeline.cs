/*
 * Keeps file-source options in the base timeline's Properties under string keys. The source type
 * is stored as its enum name, read back case-insensitively, and falls back to Csv when missing or
 * unparsable; CSV settings are stored and returned as the DTO.
 */
namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

public class FileSourceTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
    : Timeline(timelineType, typeName, genericTypeName, getDefaultDisplayName)
{
    public FileSourceType FileSourceType
    {
        get => Enum.TryParse(GetPropertyValueOrDefault<string>("fileSourceType"), true, out FileSourceType fileSourceType) ? fileSourceType : FileSourceType.Csv;
        set => Properties["fileSourceType"] = Enum.GetName(value);
    }

    public CsvFileSourceSettingsDto? CsvSourceSettings
    {
        get => GetPropertyValueOrDefault<CsvFileSourceSettingsDto>("sourceSettings");
        set => Properties["sourceSettings"] = value;
    }

}
