/*
 * Registers the file timeline with the host. The plug-in's constructor puts the timeline type, a
 * timeline factory, an entity factory and the source type, with its fetcher, day-view loader and
 * add-timeline view-model factory, into the registries it is given. The service configurator
 * registers the services that constructor needs, so registration happens when the host resolves
 * the plug-in, after the configurator has run.
 */
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard.ImportDelimitedFile;
using Microsoft.Extensions.DependencyInjection;

namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

[Plugin]
public class FileSourcePlugin
{
    public const string TimelineTypeName = "CyveTor/File";
    public const string GenericTimelineTypeName = "CyveTor/Generic/Group";
    /// <summary>
    /// Equal to TimelineTypeName, so both registries use one key; the host's file calendar command
    /// maps to this value.
    /// </summary>
    public const string SourceTypeName = "CyveTor/File";
    private const string PluginNameResourceId = "CyveTor.Plugin.CustomFileSource.Name";

    public FileSourcePlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        FileSourceDayViewLoader loader,
        Func<AddFileSourceTimelineViewModel> createAddFileSourceTimelineViewModel,
        FileSourceActivityFetcher fileSourceActivityFetcher)
    {
        // The display name is fetched from the translator each time it is asked for, not once
        // here.
        var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginNameResourceId))
            .WithAllowMultipleInstances();

        timelineTypeRegistry.RegisterTimelineFactory<FileSourceTimeline>(TimelineTypeName,
            () => new FileSourceTimeline(timelineType, TimelineTypeName, GenericTimelineTypeName, tl => tl.TimelineType.GetDefaultDisplayName.Invoke()));

        timelineTypeRegistry.RegisterTimeline(timelineType);
        timelineTypeRegistry.RegisterTimelineEntityFactory<Activity>(TimelineTypeName, () => new Activity());

        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameResourceId), 9)
            .WithHelpTopic(WebTopics.HelpAddFileTimeline));

        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, fileSourceActivityFetcher);
        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddFileSourceTimelineViewModel);
    }
}

public class FileSourcePluginServiceConfigurator : global::CyveTor.IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        // One shared loader and fetcher, and a new view model on every resolution.
        services.AddSingleton<FileSourceDayViewLoader>();
        services.AddSingleton<FileSourceActivityFetcher>();
        services.AddTransient<AddFileSourceTimelineViewModel>();
        services.AddTransient<ImportDelimitedFileWizardViewModel>();
    }
}
