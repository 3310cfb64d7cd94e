namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

public enum FileSourceType
{
    Csv
}

/// <summary>Where a row's start comes from: one date-time column, or a date column and a time column.</summary>
public enum StartValueColumnTypeEnum
{
    DateTime,
    DateTimeSeparate
}

/// <summary>Where a row's end comes from: as the start does, or the start plus a duration column.</summary>
public enum EndValueColumnTypeEnum
{
    DateTime,
    DateTimeSeparate,
    Duration
}
