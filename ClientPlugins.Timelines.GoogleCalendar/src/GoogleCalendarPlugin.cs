/*
 * Registers Google Calendar support with the host when the plugin is constructed. It adds one
 * timeline type that allows several instances, and one source type whose activity fetcher,
 * day-view loader and add-timeline wizard factory come from the container. Both sides are
 * registered under the same type name string, so that string is the key linking the timeline to
 * its source.
 */
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        public const string SourceTypeName = "CyveTor/GoogleCalendar";
        public const string TimelineTypeName = "CyveTor/GoogleCalendar";
        private const string PluginNameResourceId = "CyveTor.Plugin.GoogleCalendar.Name";

        public GoogleCalendarPlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            GoogleCalendarDayViewLoader loader,
            Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
            GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
        {
            // The name is passed as a delegate, so the translation is looked up each time it is
            // needed rather than fixed at registration.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginNameResourceId))
                .WithAllowMultipleInstances();

            // Each new timeline takes its display name from the timeline type's default, which is
            // the translated plugin name.
            timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(TimelineTypeName,
                () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, tl => tl.TimelineType.GetDefaultDisplayName.Invoke()));

            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory<Activity>(TimelineTypeName, () => new Activity());

            // The source type reuses the same translated name and links to the help topic for
            // adding a Google timeline.
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameResourceId), 8)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));

            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        }
    }
}
