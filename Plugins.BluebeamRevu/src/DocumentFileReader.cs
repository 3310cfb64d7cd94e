/*
 * Reads document records from a binary stream. ReadEntries skips a header and reads a record
 * count, then for each record it skips a prefix and reads one DocumentEntry. All of these steps
 * share one reader, so the records are read strictly in stream order.
 */
using System;
using System.IO;
using System.Linq;

namespace Plugins.BluebeamRevu;

internal class DocumentEntry
{
    public DocumentEntry(string folder, string fileName, DateTime lastWriteTime, int number, string label, string kind)
    {
        Folder = folder;
        FileName = fileName;
        LastWriteTime = lastWriteTime;
        Number = number;
        Label = label;
        Kind = kind;
    }

    public string Folder { get; }
    public string FileName { get; }
    public DateTime LastWriteTime { get; }
    public int Number { get; }
    public string Label { get; }
    public string Kind { get; }
}

internal static class DocumentFileReader
{
    public static DocumentEntry[] ReadEntries(BinaryReader reader)
    {
        // A 32-bit value and a 64-bit value come before the count and are read only to move past
        // them.
        reader.ReadUInt32();
        reader.ReadInt64();
        uint numRecords = reader.ReadUInt32();

        // A zero count gives an empty array. ToArray enumerates at once, so every record is
        // consumed before the method returns.
        return Enumerable.Range(1, (int)numRecords).Select(_ =>
        {
            reader.ReadInt64();
            reader.ReadBoolean();
            return GetDataRecord(reader);
        }).ToArray();
    }

    private static DocumentEntry GetDataRecord(BinaryReader reader)
    {
        string folder = reader.ReadString();
        string fileName = reader.ReadString();
        DateTime lastWriteTime = new DateTime(reader.ReadInt64());
        int number = reader.ReadInt32();
        string label = reader.ReadString();
        string kind = reader.ReadString().Trim();

        return new DocumentEntry(folder, fileName, lastWriteTime, number, label, kind);
    }
}
