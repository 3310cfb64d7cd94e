// Stand-in for the CyveTor client's registries of timeline types and source types: they keep what the plug-ins give
// them, so that the host finds a source type's factory, loader, fetcher and wizard.
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Common
{
    public interface ITranslator
    {
        string GetTranslation(string resourceId);
    }

    public class Translator : ITranslator
    {
        public string GetTranslation(string resourceId) => resourceId;
    }
}

namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory) where T : class;
    }
}

namespace Oblatix.CyveTor.Client.Plugins
{
    public class SourceType
    {
        public SourceType(string name, Func<string> getDisplayName, int order)
        {
            Name = name;
            GetDisplayName = getDisplayName;
            Order = order;
        }

        public string Name { get; }
        public Func<string> GetDisplayName { get; }
        public int Order { get; }
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public Func<string> GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader);
        void RegisterAddTimelineViewModelFactory<T>(string sourceTypeName, Func<T> factory) where T : class;
    }

    /// <summary>The host's registries and factories in one plain object.</summary>
    public class TimelineRegistry : Oblatix.CyveTor.Client.ActivityTimelines.ITimelineTypeRegistry, ISourceTypeRegistry, Oblatix.CyveTor.Common.ITimelineFactory, ITimelineEntityFactory
    {
        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
        public Dictionary<(string, Type), Func<object>> EntityFactories { get; } = new();
        public Dictionary<string, SourceType> SourceTypes { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

        public void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline => TimelineFactories[timelineTypeName] = factory;

        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory) where T : class =>
            EntityFactories[(timelineTypeName, typeof(T))] = factory;

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher) => ActivityFetchers[sourceTypeName] = activityFetcher;

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader) => DayViewLoaders[sourceTypeName] = dayViewLoader;

        public void RegisterAddTimelineViewModelFactory<T>(string sourceTypeName, Func<T> factory) where T : class =>
            AddTimelineViewModelFactories[sourceTypeName] = factory;

        /// <summary>A new timeline from the factory registered for the type (which knows its generic type).</summary>
        public Timeline Create(string timelineTypeName, string genericTypeName) => TimelineFactories[timelineTypeName]();

        /// <summary>An entity of type T for the timeline: the one registered for its type or one of its subclasses, else a plain T.</summary>
        public T Create<T>(Timeline timeline) where T : class
        {
            foreach (var ((typeName, type), factory) in EntityFactories)
                if (typeName == timeline.TypeName && typeof(T).IsAssignableFrom(type))
                    return (T)factory();
            return Activator.CreateInstance<T>();
        }
    }
}
