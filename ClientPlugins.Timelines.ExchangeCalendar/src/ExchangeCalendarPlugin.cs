/*
 * Registers the Exchange calendar integration with the host once, in the constructor, which
 * receives every dependency through injection. It adds a translated timeline type that allows
 * several instances, and factories for its timelines and entities. It also adds a source type with
 * help, icon and description, and then attaches the activity fetcher, the day-view loader and the
 * add-timeline wizard factory to that source type.
 */
using System;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        /// <summary>
        /// Resource key for the translated default name of the timeline type.
        /// </summary>
        private const string PluginNameResourceId = "CyveTor.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarPlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            ExchangeCalendarDayViewLoader loader,
            Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
            ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
        {
            // The name is passed as a lambda, so the translation is looked up each time it is
            // needed.
            var timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.GetTranslation(PluginNameResourceId))
                .WithAllowMultipleInstances();

            // Each new timeline takes its default display name from the timeline type's translated
            // name getter.
            timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, tl => tl.TimelineType.GetDefaultDisplayName.Invoke()));

            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Entities of this timeline type are created as SingleGroupActivity.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterSourceType(new SourceType(ExchangeCalendarLoaderPluginConstants.SourceTypeName, () => translator.GetTranslation("CyveTor.Plugin.ExchangeCalendar.SourceTypeName"), 7)
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path("ClientPlugins.Timelines.ExchangeCalendar.Images.exchangeIcon48.png")
                .WithGetDescription(() => translator.GetTranslation("CyveTor.Plugin.ExchangeCalendar.Description")));

            // The fetcher, the loader and the wizard factory are all keyed by the source type
            // name, so lookups by that name reach this plugin's handlers.
            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, exchangeCalendarActivityFetcher);

            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, loader);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName, createAddExchangeCalendarSourceTimelineViewModel);
        }
    }
}
