// The host's part, done plainly: loads the plug-in assemblies, builds the container from their
// service configurators (Autofac populated from the service collection), creates the [Plugin] classes
// from it and runs their jobs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using CyveTor;
using CyveTor.Client.Tracker.EventTracking.Handlers.StatusTracking;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace PluginHost;

public class Host
{
    public static readonly string[] PluginAssemblies =
    {
        "Plugins.Socket", "Plugins.BluebeamRevu", "Plugins.AutoCAD", "Plugins.FileExplorer", "Plugins.CustomTitle"
    };

    public IContainer Container { get; }

    public GlobalAppSettings Settings { get; }

    public Dictionary<Type, object> Plugins { get; } = new();

    public Host(string dataDir)
    {
        Assembly.Load("Stubs.Outside"); // the programs this machine "runs" (COM stand-ins)
        Settings = new GlobalAppSettings(dataDir);
        var services = new ServiceCollection();
        services.AddSingleton(Settings);
        var pluginTypes = new List<Type>();
        foreach (var assembly in PluginAssemblies.Select(Assembly.Load))
        {
            var context = new PluginContext
            {
                Spec = assembly.GetName().Name,
                AssemblyDir = Path.GetDirectoryName(assembly.Location),
                ContentDir = Path.Combine(dataDir, "Plugins", assembly.GetName().Name)
            };
            foreach (var type in LoadableTypes(assembly).Where(t => !t.IsAbstract && typeof(IServiceConfigurator).IsAssignableFrom(t)))
            {
                var withContext = type.GetConstructor(new[] { typeof(PluginContext) }) != null;
                var configurator = (IServiceConfigurator)(withContext ? Activator.CreateInstance(type, context) : Activator.CreateInstance(type));
                configurator.ConfigureServices(services);
            }
            pluginTypes.AddRange(LoadableTypes(assembly).Where(t => t.GetCustomAttribute<PluginAttribute>() != null));
        }

        var builder = new ContainerBuilder();
        builder.Populate(services);
        pluginTypes.ForEach(t => builder.RegisterType(t).AsSelf().SingleInstance());
        Container = builder.Build();
        pluginTypes.ForEach(t => Plugins[t] = Container.Resolve(t));
    }

    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null);
        }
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
