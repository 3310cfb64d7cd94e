// Stand-in for the Microsoft Graph (Office 365) server, which this machine can't reach: a small HTTP server on
// 127.0.0.1 answering the calendar-view and mailbox time-zone requests, from graph.json in the stand-ins' data folder:
// {"accessToken": "<the bearer token it takes>", "timeZone": "UTC", "pageSize": 50,
//  "events": [{"id", "subject", "location": {"displayName"}, "categories": [...], "isAllDay",
//              "start": {"dateTime": "2026-12-18T09:00:00", "timeZone": "UTC"}, "end": {...}}]}
// The calendar view gives the events that overlap its range, pageSize at a time with an @odata.nextLink.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Stubs.Outside;

public sealed class GraphServer : IDisposable
{
    private readonly HttpListener _listener = new();

    /// <summary>Starts the server on a free port of 127.0.0.1.</summary>
    public GraphServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseAddress = $"http://127.0.0.1:{port}/v1.0/";
        _listener.Prefixes.Add(BaseAddress);
        _listener.Start();
        Task.Run(Serve);
    }

    public string BaseAddress { get; }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            var (status, body) = Answer(context.Request);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private (int, string) Answer(HttpListenerRequest request)
    {
        var data = JsonNode.Parse(File.ReadAllText(StubData.PathOf("graph.json")))!;
        if (request.Headers["Authorization"] != "Bearer " + (string)data["accessToken"])
            return (401, """{"error":{"code":"InvalidAuthenticationToken","message":"Access token is empty or invalid."}}""");

        var path = request.Url!.AbsolutePath;
        if (path.EndsWith("/me/mailboxSettings/timeZone"))
            return (200, new JsonObject { ["value"] = (string)data["timeZone"] }.ToJsonString());
        if (!path.EndsWith("/me/calendarView"))
            return (404, """{"error":{"code":"ResourceNotFound","message":"Unknown request."}}""");

        var from = DateTimeOffset.Parse(request.QueryString["startDateTime"]!);
        var to = DateTimeOffset.Parse(request.QueryString["endDateTime"]!);
        var skip = int.Parse(request.QueryString["$skip"] ?? "0");
        var pageSize = (int?)data["pageSize"] ?? int.Parse(request.QueryString["$top"] ?? "10");
        var events = data["events"]!.AsArray().Where(e => Time(e!["start"]!) < to && Time(e!["end"]!) > from).ToList();
        var page = new JsonObject { ["value"] = new JsonArray(events.Skip(skip).Take(pageSize).Select(e => e!.DeepClone()).ToArray()) };
        if (skip + pageSize < events.Count)
            page["@odata.nextLink"] = $"{BaseAddress}me/calendarView?startDateTime={Uri.EscapeDataString(request.QueryString["startDateTime"]!)}"
                                      + $"&endDateTime={Uri.EscapeDataString(request.QueryString["endDateTime"]!)}&$skip={skip + pageSize}";
        return (200, page.ToJsonString());
    }

    private static DateTimeOffset Time(JsonNode time)
    {
        var zone = TimeZoneInfo.FindSystemTimeZoneById((string)time["timeZone"] ?? "UTC");
        var local = DateTime.Parse((string)time["dateTime"]!);
        return new DateTimeOffset(local, zone.GetUtcOffset(local));
    }

    public void Dispose() => _listener.Close();
}
