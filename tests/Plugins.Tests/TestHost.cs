using System;
using System.IO;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugins.Tests;

/// <summary>One example host for all tests, as the client has one (the socket server holds its port).</summary>
public static class TestHost
{
    public static readonly string Root = Directory.CreateTempSubdirectory("cyvetor-tests").FullName;

    private static readonly Lazy<PluginHost.Host> host = new(() =>
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "local")).FullName);
        return new PluginHost.Host();
    });

    public static PluginHost.Host Host => host.Value;

    public static DocumentInfo Document(string processName, int processId, string title, int? productMajor = null) =>
        Host.GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = processId, WindowTitle = title, ProductMajorPart = productMajor });
}
