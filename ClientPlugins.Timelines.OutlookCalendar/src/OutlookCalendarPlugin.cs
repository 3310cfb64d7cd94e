/*
 * Registers the Outlook calendar plugin with the host. The plugin's constructor receives its parts
 * from dependency injection and creates a timeline type that allows several instances. It
 * registers factories for OutlookCalendarTimeline and for its Activity entities, then registers a
 * source type with a help topic. Last, it registers the activity fetcher, the day-view loader and
 * the add-timeline view model factory, all under the source type name. The configurator makes the
 * loader and the fetcher singletons and the view model transient, so each resolution gets a fresh
 * page model.
 */
using System;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using CyveTor;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin
{
    /// <summary>
    /// The timeline type and the source type share one string, and every registration below is
    /// keyed on it.
    /// </summary>
    public const string TimelineTypeName = "OutlookCalendarTimeline";
    public const string SourceTypeName = "OutlookCalendarTimeline";
    private const string PluginNameResourceId = "CyveTor.Plugin.OutlookCalendar.Name";

    public OutlookCalendarPlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        OutlookCalendarDayViewLoader loader,
        Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel,
        OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
    {
        // The display name is produced by a callback, so it is translated each time it is asked
        // for.
        var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginNameResourceId))
            .WithAllowMultipleInstances();

        timelineTypeRegistry.RegisterTimelineFactory<OutlookCalendarTimeline>(TimelineTypeName,
            () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, tl => tl.TimelineType.GetDefaultDisplayName.Invoke()));

        timelineTypeRegistry.RegisterTimeline(timelineType);
        timelineTypeRegistry.RegisterTimelineEntityFactory<Activity>(TimelineTypeName, () => new Activity());

        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameResourceId), 6)
            .WithHelpTopic(WebTopics.HelpAddOutlookTimeline));

        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);
        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
    }
}

public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<OutlookCalendarDayViewLoader>();
        services.AddSingleton<OutlookCalendarActivityFetcher>();
        // Transient: every resolution creates a new wizard view model, so no page state carries
        // over between uses.
        services.AddTransient<AddOutlookCalendarSourceTimelineViewModel>();
    }
}
