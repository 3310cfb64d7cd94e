/*
 * Builds one plugin host, shared by all tests, inside a fresh temporary directory; on first use it
 * points the data, config and stub-data environment variables there and routes the host's Graph
 * address to a local stub server.
 */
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

    /// <summary>
    /// The factory reads StubData, JumpListDir and Graph, which are declared further down; because
    /// it is lazy, it runs only after static initialization has set them.
    /// </summary>
    private static readonly Lazy<PluginHost.Host> host = new(() =>
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "local")).FullName);
        // Creating the jump-list directory also creates its parents; four levels up is
        // Root/config, which becomes the config home.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(JumpListDir).Parent.Parent.Parent.Parent.FullName);
        Environment.SetEnvironmentVariable("CYVETOR_STUB_DATA", Directory.CreateDirectory(StubData).FullName);
        var created = new PluginHost.Host(Path.Combine(Root, "data"));
        created.Settings.Set("Office365GraphAddress", Graph.BaseAddress);
        return created;
    });

    public static readonly string StubData = Path.Combine(Root, "stub");

    public static readonly string JumpListDir = Path.Combine(Root, "config", "Microsoft", "Windows", "Recent", "AutomaticDestinations");

    public static readonly Stubs.Outside.GraphServer Graph = new();

    public static PluginHost.Host Host => host.Value;

    public static DocumentInfo Document(ApplicationInfo application) => Host.GetDocument(application);

    /// <summary>
    /// A null productMajor leaves ProductMajorPart unset.
    /// </summary>
    public static DocumentInfo Document(string processName, int processId, string title, int? productMajor = null) =>
        Host.GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = processId, WindowTitle = title, ProductMajorPart = productMajor });
}
