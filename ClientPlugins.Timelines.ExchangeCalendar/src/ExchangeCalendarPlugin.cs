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
            var timelineType = new TimelineType(pluginContext.Spec, "CyveTor/ExchangeCalendar", () => translator.GetTranslation(PluginNameResourceId))
                .WithAllowMultipleInstances();

            timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>("CyveTor/ExchangeCalendar",
                () => new ExchangeCalendarTimeline(timelineType, "CyveTor/ExchangeCalendar", "CyveTor/ExchangeCalendar", (Func<Timeline, string>)(tl => tl.TimelineType.GetDefaultDisplayName.Invoke())));

            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>("CyveTor/ExchangeCalendar", () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterSourceType(new SourceType("CyveTor/ExchangeCalendar", () => translator.GetTranslation("CyveTor.Plugin.ExchangeCalendar.SourceTypeName"), 7)
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path("ClientPlugins.Timelines.ExchangeCalendar.Images.exchangeIcon48.png")
                .WithGetDescription(() => translator.GetTranslation("CyveTor.Plugin.ExchangeCalendar.Description")));

            sourceTypeRegistry.RegisterActivityFetcher("CyveTor/ExchangeCalendar", exchangeCalendarActivityFetcher);

            sourceTypeRegistry.RegisterDayViewLoader("CyveTor/ExchangeCalendar", loader);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory("CyveTor/ExchangeCalendar", createAddExchangeCalendarSourceTimelineViewModel);
        }
    }
}
