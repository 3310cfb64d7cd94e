/*
 * Checks which document the host reports for Revu windows. WriteIndex writes a binary project
 * index under the local application-data folder, one folder per major version, and the major
 * version passed to TestHost.Document goes with the window.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Plugins.Tests;

public class BluebeamRevuTests
{
    /// <summary>
    /// Layout written: a uint 1, a long 0 and the record count. Each record then has a long, a
    /// bool, the folder and file as BinaryWriter's length-prefixed strings, the ticks, an int 1 and
    /// two more strings. Only folder, file and ticks vary.
    /// </summary>
    private static void WriteIndex(int major, params (string Folder, string File, long Ticks)[] records)
    {
        _ = TestHost.Host;
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $"Revu-cProject-v{major}");
        Directory.CreateDirectory(folder);
        using var writer = new BinaryWriter(File.Create(Path.Combine(folder, "projectindex.dat")), Encoding.UTF8);
        writer.Write(1u);
        writer.Write(0L);
        writer.Write((uint)records.Length);
        foreach (var record in records)
        {
            writer.Write(0L);
            writer.Write(false);
            writer.Write(record.Folder);
            writer.Write(record.File);
            writer.Write(record.Ticks);
            writer.Write(1);
            writer.Write("label");
            writer.Write("pdf ");
        }
    }

    [Fact]
    public void TitleNamesProjectRecordNewestWins()
    {
        // Plan.pdf has two records, and the one with the larger ticks (200, folder /p/new) gives
        // the document. Site.pdf has a single record at /p/old.
        WriteIndex(20, ("/p/old", "Plan.pdf", 100), ("/p/new", "Plan.pdf", 200), ("/p/old", "Site.pdf", 100));

        var document = TestHost.Document("Revu", 1, "Revu - / Plan*", 20);

        Assert.Equal((Path.Combine("/p/new", "Plan.pdf"), "Plan.pdf", "Bluebeam Revu Project"),
            (document.DocumentName, document.DocumentGroupName, document.DocumentType));
        // A second process name and title form also resolve, here to the one Site.pdf record.
        Assert.Equal(Path.Combine("/p/old", "Site.pdf"), TestHost.Document("revu64", 1, "Revu *[Site]", 20).DocumentName);
    }

    [Fact]
    public void NoDocumentWithoutRecordIndexVersionOrRevuProcess()
    {
        // Only version 21 has an index. Each line below changes one thing: a file with no record,
        // a title with no file part, version 22 with no index written by this class, no version at
        // all, and a process other than Revu.
        WriteIndex(21, ("/p", "Plan.pdf", 100));

        Assert.Null(TestHost.Document("Revu", 1, "Revu / Unknown", 21));
        Assert.Null(TestHost.Document("Revu", 1, "Revu", 21));
        Assert.Null(TestHost.Document("Revu", 1, "Revu / Plan", 22));
        Assert.Null(TestHost.Document("Revu", 1, "Revu / Plan"));
        Assert.Null(TestHost.Document("Acrobat", 1, "Revu / Plan", 21));
    }
}
