using System.IO;
using System.Linq;
using System.Reflection;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Plugins.Tests;

public class DesktopProgramTests
{
    private static DocumentInfo AutoCadDocumentInfo(string title)
    {
        // Single throws unless the host loaded exactly one retriever with that type name.
        // GetDocumentInfo is protected, hence the non-public instance lookup.
        var retriever = TestHost.Host.DocumentRetreivers.Single(r => r.GetType().Name == "AutoCADRetriever");
        var getDocumentInfo = retriever.GetType().GetMethod("GetDocumentInfo", BindingFlags.NonPublic | BindingFlags.Instance);
        return (DocumentInfo)getDocumentInfo.Invoke(retriever, new object[] { new ApplicationInfo { ProcessName = "cad", ProcessId = 1, WindowTitle = title } });
    }

    [Fact]
    public void AutoCadDrawingIsReadAfterBusyAnswersAndKeptForItsWindow()
    {
        _ = TestHost.Host;
        var data = Path.Combine(TestHost.StubData, "autocad.json");
        File.WriteAllText(data, """{"ActiveDocument":"/drawings/site-plan.dwg","BusyAnswers":2}""");

        var document = AutoCadDocumentInfo("AutoCAD - [site-plan.dwg]");

        // The group is the drawing's file name, taken from the full path.
        Assert.Equal(("/drawings/site-plan.dwg", "site-plan.dwg"), (document.DocumentName, document.DocumentGroupName));
        // The count went down to 0, so both busy answers were used up.
        Assert.Contains("\"BusyAnswers\":0", File.ReadAllText(data));
        File.Delete(data);
        Assert.Equal("/drawings/site-plan.dwg", AutoCadDocumentInfo("AutoCAD - [site-plan.dwg]").DocumentName);
        // Another drawing title gets nothing.
        Assert.Null(AutoCadDocumentInfo("AutoCAD - [other.dwg]"));
        // The AutoCAD process name is a hidden string: the tracker's check can't pass here.
        Assert.Null(TestHost.Document("cad", 1, "AutoCAD - [site-plan.dwg]"));
    }

    [Fact]
    public void ExplorerWindowGivesItsFolder()
    {
        _ = TestHost.Host;
        // Window 1001 has a file URL and window 1002 an empty one.
        File.WriteAllText(Path.Combine(TestHost.StubData, "shell-windows.json"),
            """[{"HWND":1001,"LocationURL":"file:///home/u/Documents/Invoices"},{"HWND":1002,"LocationURL":""}]""");
        ApplicationInfo Window(string process, long handle) => new() { ProcessName = process, ProcessId = 9, WindowTitle = "Invoices", WindowHandle = new System.IntPtr(handle) };

        var document = TestHost.Document(Window("explorer", 1001));

        // The file URL becomes a local path, its last folder becomes the group, and the type is
        // Folder.
        Assert.Equal(("/home/u/Documents/Invoices", "Invoices", "Folder"), (document.DocumentName, document.DocumentGroupName, document.DocumentType));
        // No document for an empty URL, a handle with no shell window, or a process other than
        // explorer.
        Assert.Null(TestHost.Document(Window("explorer", 1002)));
        Assert.Null(TestHost.Document(Window("explorer", 1003)));
        Assert.Null(TestHost.Document(Window("notepad", 1001)));
    }
}
