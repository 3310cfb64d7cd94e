/*
 * Sends JSON messages over a WebSocket to the host's listener on localhost port 3657, then asks
 * the host which document and privacy status it reports for a given process. A message carries a
 * process name and may carry a process id, a URL, or explicit document fields. Each test uses its
 * own process ids because the host, and every message it has received, is shared by all tests.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Tracker.EventTracking.Handlers.StatusTracking;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Plugins.Tests;

public class SocketTests
{
    private static async Task Send(string json)
    {
        // Reading TestHost.Host starts the shared host, and with it the listener, before the
        // socket connects.
        _ = TestHost.Host;
        using var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri("ws://localhost:3657/"), CancellationToken.None);
        await Task.Delay(50); // the server library can't take a message that arrives while it opens the session
        await socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None);
        await Task.Delay(500); // a message still queued when the close arrives is dropped, as a browser's open tab never closes
        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
    }

    /// <summary>
    /// The process the host is asked about is built from a name and an id alone.
    /// </summary>
    private static ApplicationStatus? Status(string processName, int processId) =>
        TestHost.Host.GetStatus(new ActiveProcess { ProcessName = processName, ProcessId = processId });

    [Fact]
    public async Task BrowserMessageGivesUrlDocumentAndStatus()
    {
        await Send("""{"ProcessName":"chrome","ProcessId":101,"Title":"Docs","Url":"https://example.com/a?b=1","IsPrivate":true}""");

        // The window title passed here is not what comes back: Title is the message's "Docs".
        var document = TestHost.Document("chrome", 101, "Docs - Chrome");
        // For a URL message, the document name is the full URL, the group is its host name and the
        // type is "url".
        Assert.Equal(("https://example.com/a?b=1", "example.com", "url", "Docs"),
            (document.DocumentName, document.DocumentGroupName, document.DocumentType, document.Title));
        Assert.Equal(ApplicationStatus.Private, Status("chrome", 101));
    }

    [Fact]
    public async Task DocumentTypesAndNamesFollowTheMessage()
    {
        await Send("""{"ProcessName":"chrome","ProcessId":102,"DocumentType":"file","Document":"file:///home/u/report.pdf","IsPrivate":false}""");
        await Send("""{"ProcessName":"chrome","ProcessId":103,"DocumentType":"mail","DocumentName":"Inbox","DocumentGroup":"Work"}""");

        var file = TestHost.Document("chrome", 102, "");
        // For a file document, the group is the last path segment, report.pdf.
        Assert.Equal(("file:///home/u/report.pdf", "report.pdf", "file"), (file.DocumentName, file.DocumentGroupName, file.DocumentType));
        Assert.Equal(ApplicationStatus.Public, Status("chrome", 102));
        var mail = TestHost.Document("chrome", 103, "");
        // DocumentName and DocumentGroup from the message are used as given.
        Assert.Equal(("Inbox", "Work", "mail"), (mail.DocumentName, mail.DocumentGroupName, mail.DocumentType));
        // A message without IsPrivate leaves the status null.
        Assert.Null(Status("chrome", 103));
    }

    [Fact]
    public async Task MessageWithoutProcessIdIsFoundByMappedProcessName()
    {
        await Send("""{"ProcessName":"Firefox","Url":"https://news.example.org/","IsPrivate":false}""");

        // A message without ProcessId is matched by process name to any id, and the name mapping
        // covers more than one process name.
        Assert.Equal("news.example.org", TestHost.Document("librewolf", 201, "").DocumentGroupName);
        Assert.Equal("news.example.org", TestHost.Document("firefox", 202, "").DocumentGroupName);
        // The status lookup also matches with different capitalization.
        Assert.Equal(ApplicationStatus.Public, Status("LibreWolf", 203));
    }

    [Fact]
    public void ProcessWithoutMessageGivesNothing()
    {
        // A process that no message has named gets neither a document nor a status.
        Assert.Null(TestHost.Document("opera", 301, "Opera"));
        Assert.Null(Status("opera", 301));
    }
}
