using System;
using System.IO;
using System.Linq;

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
    public static DocumentEntry[] ReadEntries(BinaryReader fileStream)
    {
        fileStream.ReadUInt32();
        fileStream.ReadInt64();
        uint numRecords = fileStream.ReadUInt32();

        return Enumerable.Range(1, (int)numRecords).Select(_ =>
        {
            fileStream.ReadInt64();
            fileStream.ReadBoolean();
            return GetDataRecord(fileStream);
        }).ToArray();
    }

    private static DocumentEntry GetDataRecord(BinaryReader fileStream)
    {
        string folder = fileStream.ReadString();
        string fileName = fileStream.ReadString();
        DateTime lastWriteTime = new DateTime(fileStream.ReadInt64());
        int number = fileStream.ReadInt32();
        string label = fileStream.ReadString();
        string kind = fileStream.ReadString().Trim();

        return new DocumentEntry(folder, fileName, lastWriteTime, number, label, kind);
    }
}
