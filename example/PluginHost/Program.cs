using System;
using System.Linq;
using System.Threading;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using PluginHost;

var options = args.SkipWhile(a => !a.StartsWith("--")).ToArray();
args = args.TakeWhile(a => !a.StartsWith("--")).ToArray();
string Option(string name) => options.SkipWhile(o => o != name).Skip(1).FirstOrDefault();

if (args.Length < 4 || args[0] != "document")
{
    Console.WriteLine("usage: document <processName> <processId> <windowTitle> [productMajor] [--wait N]");
    return 1;
}

var host = new Host();
if (Option("--wait") is { } wait)
    Thread.Sleep(TimeSpan.FromSeconds(int.Parse(wait)));

var application = new ApplicationInfo
{
    ProcessName = args[1],
    ProcessId = int.Parse(args[2]),
    WindowTitle = args[3],
    ProductMajorPart = args.Length > 4 ? int.Parse(args[4]) : null
};
var document = host.GetDocument(application);
Console.WriteLine(document == null
    ? "document: none"
    : $"document: name={document.DocumentName} group={document.DocumentGroupName} type={document.DocumentType} title={document.Title}");
var status = host.GetStatus(new ActiveProcess { ProcessName = application.ProcessName, ProcessId = application.ProcessId.Value });
Console.WriteLine($"status: {status?.ToString() ?? "none"}");
return 0;
