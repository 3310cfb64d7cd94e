// The host's part, done plainly: loads the plug-in assemblies, builds the container from their
// service configurators (Autofac populated from the service collection) and runs their jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using CyveTor;
using CyveTor.Client.Tracker.EventTracking.Handlers.StatusTracking;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace PluginHost;

public class Host
{
    public static readonly string[] PluginAssemblies = { "Plugins.Socket", "Plugins.BluebeamRevu" };

    public IContainer Container { get; }

    public Host()
    {
        var services = new ServiceCollection();
        foreach (var type in PluginAssemblies.SelectMany(a => Assembly.Load(a).GetTypes())
                     .Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
            ((IServiceConfigurator)Activator.CreateInstance(type)).ConfigureServices(services);

        var builder = new ContainerBuilder();
        builder.Populate(services);
        Container = builder.Build();
    }

    public IEnumerable<IDocumentRetreiver> DocumentRetreivers =>
        Container.Resolve<IEnumerable<IDocumentRetreiver>>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);

    public DocumentInfo GetDocument(ApplicationInfo application) =>
        DocumentRetreivers.Select(r => r.GetDocument(application)).FirstOrDefault(d => d != null);

    public ApplicationStatus? GetStatus(ActiveProcess process) =>
        Container.Resolve<IEnumerable<IApplicationStatusProvider>>()
            .Select(p => p.GetApplicationStatus(process, IntPtr.Zero)).FirstOrDefault(s => s != null);
}
