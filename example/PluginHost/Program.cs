/*
 * Drives the plug-in host from the command line in three modes. "storage" builds the SQLite
 * database container for a folder, prints each database file's tables and recorded versions, and
 * draws values from a sequence. "calendar" makes a timeline of a named calendar source, then
 * prints a day view and a range fetch. "document" asks the host for the document and status of a
 * described application window. Positional arguments come first, options from the first "--" token
 * on, and exit codes are 0 for success, 1 for usage and 2 for a calendar error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.CyveTor.Plugins.Activities;
using Autofac;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using PluginHost;
using Shared.Storage.Sqlite.Sequences;
using Stubs.Outside;

// Everything from the first token that starts with "--" is an option, even later tokens that
// don't. For example, "document app 12 Title --wait 3" leaves args as the four words and options
// as "--wait" and "3".
var options = args.SkipWhile(a => !a.StartsWith("--")).ToArray();
args = args.TakeWhile(a => !a.StartsWith("--")).ToArray();
// Gives the token right after the first occurrence of name, or null when name is missing or is the
// last token.
string Option(string name) => options.SkipWhile(o => o != name).Skip(1).FirstOrDefault();
// Tries bool, then int, then TimeSpan, then falls back to string. So "5" becomes the int 5, not a
// five-day TimeSpan, and "04:00" becomes four hours.
object Value(string text) => bool.TryParse(text, out var b) ? b : int.TryParse(text, out var i) ? i : TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var t) ? t : text;

// Storage mode builds no Host, so --data and --set don't apply to it.
if (args.Length == 2 && args[0] == "storage")
{
    using var storage = Storage.Build(Path.GetFullPath(args[1]));
    foreach (var file in new[] { "CyveTorCore.db", "CyveTorReports.db" })
    {
        using var db = new SqliteQueryable(new SqlConnectionInfo(DatabaseTypes.Core, $"Data Source={Path.Combine(Path.GetFullPath(args[1]), file)}"));
        Console.WriteLine($"{file}:");
        foreach (var row in db.QueryAsync("select name from sqlite_master where type = 'table' order by name", null, CancellationToken.None).Result)
            Console.WriteLine($"  {row[0]}");
        foreach (var row in db.QueryAsync("select Name, Version from DatabaseVersion order by Name", null, CancellationToken.None).Result)
            Console.WriteLine($"  version {row[0]} {row[1]}");
    }
    using var core = new SqliteQueryable(storage.Resolve<ISqlDocumentDatabaseConnectionInfoProvider>().ConnectionInfo);
    var sequence = storage.Resolve<SqliteSequence>();
    // The interpolation runs left to right, so the current value is read after both increments.
    Console.WriteLine($"sequence Example: next {sequence.GetNextValueAsync(core, "Example", 1, true, CancellationToken.None).Result}, " +
                      $"then by 10: {sequence.GetNextValueAsync(core, "Example", 10, true, CancellationToken.None).Result}, " +
                      $"current {sequence.GetCurrentValueAsync(core, "Example", CancellationToken.None).Result}");
    return 0;
}

if (!(args.Length >= 4 && args[0] == "document" || args.Length >= 3 && args[0] == "calendar" && Host.CalendarSourceTypes.ContainsKey(args[1])))
{
    Console.WriteLine("usage: document <processName> <processId> <windowTitle> [productMajor] [--hwnd N] [--wait N]");
    Console.WriteLine("       calendar <" + string.Join("|", Host.CalendarSourceTypes.Keys) + "> <yyyy-MM-dd> [<TimelineOption>=<value> ...] [--days N]");
    Console.WriteLine("       storage <folder>");
    Console.WriteLine("options: --data <folder> (default ./cyvetor-data), --set <Setting>=<value> (repeatable)");
    return 1;
}

var host = new Host(Path.GetFullPath(Option("--data") ?? "cyvetor-data"));
// Takes each token that follows a "--set". Split with a count of 2 keeps any further '=' in the
// value, and each such token must hold at least one '='.
foreach (var setting in options.Where((o, i) => i > 0 && options[i - 1] == "--set").Select(s => s.Split('=', 2)))
    host.Settings.Set(setting[0], Value(setting[1]));

if (args[0] == "calendar")
{
    // Each argument after the date must be Name=value, with no name given twice, or ToDictionary
    // throws.
    var timeline = host.CreateTimeline(Host.CalendarSourceTypes[args[1]],
        args.Skip(3).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1]));
    using var graph = args[1] == "exchange" && !options.Any(o => o.StartsWith("Office365GraphAddress=")) ? new GraphServer() : null;
    if (graph != null)
        host.Settings.Set("Office365GraphAddress", graph.BaseAddress);
    if (args[1] == "google")
        GoogleSignIn.StoreToken(host.Contexts["ClientPlugins.Timelines.GoogleCalendar"].ContentDir, timeline.TimelineKey);
    var date = DateTime.ParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
    void Print(IEnumerable<Activity> activities)
    {
        foreach (var a in activities)
            Console.WriteLine($"  {a.StartTime:yyyy-MM-dd HH:mm} - {a.EndTime:yyyy-MM-dd HH:mm}  [{a.Group?.DisplayName} #{a.Group?.Color:X8}]  {a.DisplayName}{(a.IsActive ? "" : "  (inactive)")}");
    }
    try
    {
        Console.WriteLine($"day view {date:yyyy-MM-dd}:");
        Print(host.LoadDay(timeline, date).Activities);
        // --days counts days including the start: the default 1 makes last equal to date, and 3
        // makes it two days later.
        var last = date.AddDays(int.Parse(Option("--days") ?? "1") - 1);
        Console.WriteLine($"fetch {date:yyyy-MM-dd} to {last:yyyy-MM-dd} (newest day first):");
        Print(host.Fetch(timeline, date, last));
    }
    catch (Exception ex)
    {
        // GetBaseException reaches the innermost error, such as one wrapped in an
        // AggregateException by a blocking wait.
        Console.WriteLine($"error: {ex.GetBaseException().Message}");
        return 2;
    }
    return 0;
}
if (Option("--wait") is { } wait)
    Thread.Sleep(TimeSpan.FromSeconds(int.Parse(wait)));

var application = new ApplicationInfo
{
    ProcessName = args[1],
    ProcessId = int.Parse(args[2]),
    WindowTitle = args[3],
    WindowHandle = new IntPtr(long.Parse(Option("--hwnd") ?? "0")),
    ProductMajorPart = args.Length > 4 ? int.Parse(args[4]) : null
};
var document = host.GetDocument(application);
Console.WriteLine(document == null
    ? "document: none"
    : $"document: name={document.DocumentName} group={document.DocumentGroupName} type={document.DocumentType} title={document.Title}");
var status = host.GetStatus(new ActiveProcess { ProcessName = application.ProcessName, ProcessId = application.ProcessId.Value });
Console.WriteLine($"status: {status?.ToString() ?? "none"}");
return 0;
