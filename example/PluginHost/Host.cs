// The host's part, done plainly: loads the plug-in assemblies, builds the container from their
// service configurators (Autofac populated from the service collection), creates the [Plugin] classes
// from it and runs their jobs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using CyveTor;
using CyveTor.Client.Tracker.EventTracking.Handlers.StatusTracking;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Timelines.Messaging;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace PluginHost;

/// <summary>
/// Keeps the built container, the registry that every plug-in registers into, and each plug-in's
/// instance and context. The methods below use these to run a plug-in's registered pieces by source
/// type name.
/// </summary>
public class Host
{
    /// <summary>
    /// These are loaded by simple name in this order; a name that can't be found makes the
    /// constructor throw.
    /// </summary>
    public static readonly string[] PluginAssemblies =
    {
        "Plugins.Socket", "Plugins.BluebeamRevu", "Plugins.AutoCAD", "Plugins.FileExplorer", "Plugins.CustomTitle",
        "ClientPlugins.Timelines.GoogleCalendar", "ClientPlugins.Timelines.ExchangeCalendar",
        "ClientPlugins.Timelines.OutlookCalendar", "CyveTor.ClientPlugins.Timelines.FileSource"
    };

    /// <summary>The source type that each <c>calendar</c> command names.</summary>
    public static readonly Dictionary<string, string> CalendarSourceTypes = new()
    {
        ["google"] = "CyveTor/GoogleCalendar",
        ["exchange"] = "CyveTor/ExchangeCalendar",
        ["exchange-legacy"] = "CyveTor/ExchangeCalendar",
        ["outlook"] = "OutlookCalendarTimeline",
        ["file"] = "CyveTor/File"
    };

    public IContainer Container { get; }

    public GlobalAppSettings Settings { get; }

    public Dictionary<Type, object> Plugins { get; } = new();

    /// <summary>
    /// One object serves as all four registry and factory services, so what the plug-ins register
    /// is what CreateTimeline, LoadDay and Fetch look up.
    /// </summary>
    public TimelineRegistry Registry { get; } = new();

    /// <summary>
    /// Keyed by assembly simple name; the constructor uses it to hand each plug-in the context of
    /// its own assembly.
    /// </summary>
    public Dictionary<string, PluginContext> Contexts { get; } = new();

    /// <summary>
    /// The order matters. Every configurator has run before the Autofac container is built, and
    /// each plug-in is resolved right after the build, so its constructor's registrations exist
    /// before any timeline is made.
    /// </summary>
    public Host(string dataDir)
    {
        Assembly.Load("Stubs.Outside"); // the programs this machine "runs" (COM stand-ins)
        Settings = new GlobalAppSettings(dataDir);
        var services = new ServiceCollection();
        services.AddSingleton(Settings);
        services.AddSingleton<ITranslator, Translator>();
        services.AddSingleton<ITimelineTypeRegistry>(Registry);
        services.AddSingleton<ISourceTypeRegistry>(Registry);
        services.AddSingleton<ITimelineFactory>(Registry);
        services.AddSingleton<ITimelineEntityFactory>(Registry);
        services.AddSingleton<IPE, PE>();
        services.AddSingleton<TimelinesMessageClient>();
        var pluginTypes = new List<Type>();
        foreach (var assembly in PluginAssemblies.Select(Assembly.Load))
        {
            var context = new PluginContext
            {
                Spec = assembly.GetName().Name,
                AssemblyDir = Path.GetDirectoryName(assembly.Location),
                ContentDir = Path.Combine(dataDir, "Plugins", assembly.GetName().Name)
            };
            Contexts[context.Spec] = context;
            // Interfaces and abstract classes are skipped. A configurator with a PluginContext
            // constructor gets this assembly's context; otherwise its parameterless constructor is
            // used, and one with neither makes Activator throw.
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
        // The typed parameter fills a PluginContext constructor argument, which no service
        // registers, with the plug-in's own context; all other arguments come from the container.
        pluginTypes.ForEach(t => Plugins[t] = Container.Resolve(t, new TypedParameter(typeof(PluginContext), Contexts[t.Assembly.GetName().Name])));
    }

    /// <summary>
    /// When some types fail to load, the exception's Types array holds nulls for them; dropping
    /// these lets the loadable types still be scanned.
    /// </summary>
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

    /// <summary>A timeline of the source type made by its registered factory, its options set from text.</summary>
    public Timeline CreateTimeline(string sourceTypeName, Dictionary<string, string> options)
    {
        var timeline = Registry.Create(sourceTypeName, "");
        timeline.SourceTypeName = sourceTypeName;
        foreach (var (name, value) in options)
        {
            // GetProperty finds only a public property with the exact name, so an unknown name
            // leaves property null and SetValue throws. Strings are set as given, string arrays
            // are split on commas (a,b gives two items), and any other type is parsed as JSON, so
            // 3 sets an int property to 3.
            var property = timeline.GetType().GetProperty(name);
            property.SetValue(timeline, property.PropertyType == typeof(string) ? value
                : property.PropertyType == typeof(string[]) ? value.Split(',')
                : JsonConvert.DeserializeObject(value, property.PropertyType));
        }
        return timeline;
    }

    /// <summary>Runs the source type's registered day-view loader for the day and waits for its answer.</summary>
    public DayViewLoadResult LoadDay(Timeline timeline, DateTime date)
    {
        // The date becomes a day number with no shift; the day's start and end are then taken with
        // the configured day start shift.
        var shift = Settings.GetSnapshot().GetDayStartShift();
        var day = date.AsDayNumber(TimeSpan.Zero);
        var done = new TaskCompletionSource<DayViewLoadResult>();
        Registry.DayViewLoaders[timeline.SourceTypeName].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null },
            day.AsStartDateTime(shift), day.AsEndDateTime(shift),
            (results, error) =>
            {
                if (error != null)
                    done.TrySetException(error);
                else
                    done.TrySetResult(results[timeline]);
            });
        // Blocks until the loader calls back. GetResult rethrows a reported error as itself rather
        // than wrapped, and a loader that never calls back leaves the caller waiting.
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>Runs the source type's registered activity fetcher over the days.</summary>
    public List<Activity> Fetch(Timeline timeline, DateTime firstDate, DateTime lastDate) =>
        Registry.ActivityFetchers[timeline.SourceTypeName]
            .Enumerate(timeline, firstDate.AsDayNumber(TimeSpan.Zero), lastDate.AsDayNumber(TimeSpan.Zero), null, DefaultNodeBehavior.Include)
            .ToList();

    /// <summary>
    /// Resolved anew on each access and sorted by the attribute's CallOrder, which is 0 without the
    /// attribute. OrderBy is stable, so ties keep the container's order.
    /// </summary>
    public IEnumerable<IDocumentRetreiver> DocumentRetreivers =>
        Container.Resolve<IEnumerable<IDocumentRetreiver>>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);

    /// <summary>
    /// Select is lazy, so the retrievers after the first one that returns a document aren't asked.
    /// </summary>
    public DocumentInfo GetDocument(ApplicationInfo application) =>
        DocumentRetreivers.Select(r => r.GetDocument(application)).FirstOrDefault(d => d != null);

    /// <summary>
    /// Likewise stops at the first provider that gives a status, and is null when none does.
    /// </summary>
    public ApplicationStatus? GetStatus(ActiveProcess process) =>
        Container.Resolve<IEnumerable<IApplicationStatusProvider>>()
            .Select(p => p.GetApplicationStatus(process, IntPtr.Zero)).FirstOrDefault(s => s != null);
}
