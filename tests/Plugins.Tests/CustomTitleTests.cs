/*
 * Checks the custom-title document lookup. It reads tab-separated rules (a process name, then
 * title patterns and replacements) from a local and a common rules file, and it can turn a
 * captured name into a full path from the jump list. Tests either go through the running host,
 * whose rules file is watched for changes, or build a CustomTitleRetreiver over a temporary folder
 * through Retreiver. DefaultRules, the content a fresh plugin writes, is the expected default
 * throughout. The last test covers moving an old CustomTitle.xml into the content folder.
 */
using System;
using System.IO;
using System.Threading;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.CyveTor.Shared.AppSettings;
using Plugins.CustomTitle;
using Xunit;

namespace Plugins.Tests;

public class CustomTitleTests
{
    /// <summary>
    /// The host's own rules file. Rules appended to it stay there for any later test that uses the
    /// host.
    /// </summary>
    private static readonly string RulesFile = Path.Combine(TestHost.Root, "data", "Plugins", "Plugins.CustomTitle", CustomTitlePlugin.KRulesFileName);

    /// <summary>
    /// Built once, in a folder of its own, so the host's rules file is compared against untouched
    /// default content.
    /// </summary>
    private static readonly string DefaultRules = CreatedRulesFile(Directory.CreateTempSubdirectory().FullName);

    /// <summary>
    /// Constructing the plugin over an empty folder must leave a file at the retriever's local
    /// rules path, or ReadAllText throws. The plugin is disposed before the content is returned.
    /// </summary>
    private static string CreatedRulesFile(string dataDir)
    {
        var retreiver = new CustomTitleRetreiver(dataDir, dataDir, new JumpListRecentFileRetriever());
        using var plugin = new CustomTitlePlugin(new GlobalAppSettings(dataDir), new JumpListRecentFileRetriever(), retreiver);
        return File.ReadAllText(retreiver.GetLocalRulesFilePath());
    }

    /// <summary>
    /// The process id defaults to 7. The jump-list test passes 8 and 9 so that its windows don't
    /// share what was kept for another window.
    /// </summary>
    private static ApplicationInfo Window(string process, string title, int processId = 7) =>
        new() { ProcessName = process, ProcessId = processId, WindowTitle = title };

    /// <summary>
    /// Both rules files go into one temporary folder, which is passed as both of the retriever's
    /// folders. The default empty common file adds no rules.
    /// </summary>
    private static CustomTitleRetreiver Retreiver(string localRules, string commonRules = "")
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, CustomTitlePlugin.KRulesFileName), localRules);
        File.WriteAllText(Path.Combine(folder, CustomTitlePlugin.KCommonRulesFileName), commonRules);
        return new CustomTitleRetreiver(folder, folder, new JumpListRecentFileRetriever());
    }

    [Fact]
    public void RulesFileIsCreatedAndItsRulesGiveTheDocument()
    {
        _ = TestHost.Host;
        Assert.Equal(DefaultRules, File.ReadAllText(RulesFile));
        Assert.StartsWith("#", DefaultRules);
        // The appended rule takes the whole title before " - Notepad" as its one capture. The
        // trailing newline ends the rule line.
        File.AppendAllText(RulesFile, "notepad\t^(.*) - Notepad$\n");

        // The host only picks up the appended rule once its watcher reacts, so the lookup is
        // polled.
        var document = Eventually(() => TestHost.Document(Window("notepad", "todo.txt - Notepad")));

        // With only a pattern given, the one capture serves as both name and group.
        Assert.Equal(("todo.txt", "todo.txt", CustomTitlePlugin.KDocumentType), (document.DocumentName, document.DocumentGroupName, document.DocumentType));
        // A second append checks that the watcher keeps reacting after its first reload.
        File.AppendAllText(RulesFile, "mspaint\t^(.*) - Paint$\n");
        Assert.Equal("cat.png", Eventually(() => TestHost.Document(Window("mspaint", "cat.png - Paint"))).DocumentName);
    }

    /// <summary>The answer once the rules file's watcher has seen the change.</summary>
    private static DocumentInfo Eventually(Func<DocumentInfo> getDocument)
    {
        // At most 50 tries, 100 ms apart, so about five seconds. The sleep runs after every failed
        // try, the last included.
        for (var attempt = 0; attempt < 50; attempt++, Thread.Sleep(100))
            if (getDocument() is { } document)
                return document;
        // The callers dereference the result, so null makes their next assertion fail with a
        // NullReferenceException.
        return null;
    }

    [Fact]
    public void RulesWithReplacementsCommentsOtherProcessesAndCommonFile()
    {
        // For "Report - Word" the capture is Report, so the fourth field gives the group "Doc:
        // Report" and the fifth gives the name "Report.docx". The line starting with # is a
        // comment, so notepad has no rule. The excel rule comes from the common file.
        var retreiver = Retreiver("winword\t^(.*) - Word$\t^(.*) - Word$\tDoc: $1\t$1.docx\n#notepad\t(.*)\n", "excel\t^(.*) - Excel$\n");

        // Process name WINWORD matches the rule written for winword, so case is ignored.
        var word = retreiver.GetDocument(Window("WINWORD", "Report - Word"));

        Assert.Equal(("Report.docx", "Doc: Report"), (word.DocumentName, word.DocumentGroupName));
        // A title the pattern doesn't match gives null, not a fallback name.
        Assert.Null(retreiver.GetDocument(Window("winword", "Report - Writer")));
        Assert.Null(retreiver.GetDocument(Window("notepad", "todo.txt")));
        Assert.Equal("Budget", retreiver.GetDocument(Window("excel", "Budget - Excel")).DocumentName);
    }

    [Fact]
    public void JumpListGivesTheFullPathAndRetriesEndInTheCache()
    {
        var jumpList = Path.Combine(TestHost.JumpListDir, "a1.automaticDestinations-ms");
        File.WriteAllText(jumpList, "/home/u/notes/plan.txt\n");
        var retreiver = Retreiver("notepad\t^(.*) - Notepad$\n");
        var enabled = new JumpListRecentFileRetriever();
        enabled.SetIsEnabled(true);
        // Rebuilt over the same folder, now with a jump-list retriever that is switched on. The
        // first retriever only served to write the rules files.
        retreiver = new CustomTitleRetreiver(Path.GetDirectoryName(retreiver.GetLocalRulesFilePath()), Path.GetDirectoryName(retreiver.GetLocalRulesFilePath()), enabled);

        // The title gives plan.txt and the jump list holds a path ending in it, so the full path
        // becomes the name.
        Assert.Equal("/home/u/notes/plan.txt", retreiver.GetDocument(Window("notepad", "plan.txt - Notepad")).DocumentName);
        File.WriteAllText(jumpList, "");
        // With the jump list emptied, the same window (process id 7) still gets the full path kept
        // from the first lookup.
        Assert.Equal("/home/u/notes/plan.txt", retreiver.GetDocument(Window("notepad", "plan.txt - Notepad")).DocumentName);

        // A new window (id 8) whose file is not in the jump list falls back to the captured title
        // text.
        Assert.Equal("draft.txt", retreiver.GetDocument(Window("notepad", "draft.txt - Notepad", 8)).DocumentName);
        File.WriteAllText(jumpList, "/home/u/draft.txt\n");
        // Moving the write time a minute further at each rewrite makes every new content newer
        // than the one before.
        File.SetLastWriteTimeUtc(jumpList, DateTime.UtcNow.AddMinutes(1));
        Assert.Equal("/home/u/draft.txt", retreiver.GetDocument(Window("notepad", "draft.txt - Notepad", 8)).DocumentName);

        File.WriteAllText(jumpList, "");
        File.SetLastWriteTimeUtc(jumpList, DateTime.UtcNow.AddMinutes(2));
        // Three lookups for window 9 find nothing in the empty jump list, and each gives the bare
        // name.
        for (var i = 0; i < 3; i++)
            Assert.Equal("memo.txt", retreiver.GetDocument(Window("notepad", "memo.txt - Notepad", 9)).DocumentName);
        File.WriteAllText(jumpList, "/home/u/memo.txt\n");
        File.SetLastWriteTimeUtc(jumpList, DateTime.UtcNow.AddMinutes(3));
        // After those lookups the bare name stays kept for window 9, even though the jump list now
        // holds its full path.
        Assert.Equal("memo.txt", retreiver.GetDocument(Window("notepad", "memo.txt - Notepad", 9)).DocumentName);
    }

    /// <summary>
    /// Cases, in order: old default with no new file, old custom with no new file, old custom over
    /// a default new file, and both custom. Old content replaces a missing or default new file and
    /// the old file is then gone. When both are custom, both files stay as they were.
    /// </summary>
    [Theory]
    [InlineData(true, null, false, null)]
    [InlineData(false, null, false, "old")]
    [InlineData(false, "default", false, "old")]
    [InlineData(false, "mine", true, "mine")]
    public void OldRulesFileIsMigrated(bool oldIsDefault, string newFile, bool oldStays, string expectedNew)
    {
        var dataDir = Directory.CreateTempSubdirectory().FullName;
        // The old file sits in the data folder and the new one in a separate content folder, which
        // may not exist yet.
        var contentDir = Path.Combine(dataDir, "content");
        var oldPath = Path.Combine(dataDir, "CustomTitle.xml");
        var newPath = Path.Combine(contentDir, CustomTitlePlugin.KRulesFileName);
        File.WriteAllText(oldPath, oldIsDefault ? DefaultRules : "old");
        if (newFile != null)
        {
            Directory.CreateDirectory(contentDir);
            File.WriteAllText(newPath, newFile == "default" ? DefaultRules : newFile);
        }

        // The migration is done by the time the retriever and plugin have been constructed.
        var retreiver = new CustomTitleRetreiver(dataDir, contentDir, new JumpListRecentFileRetriever());
        using var plugin = new CustomTitlePlugin(new GlobalAppSettings(dataDir), new JumpListRecentFileRetriever(), retreiver);

        Assert.Equal(oldStays, File.Exists(oldPath));
        Assert.Equal(expectedNew ?? DefaultRules, File.ReadAllText(newPath));
    }
}
