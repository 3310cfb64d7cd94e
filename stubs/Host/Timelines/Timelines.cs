// Stand-in for the CyveTor client's timeline model: timelines keep their options in Properties; activities and groups
// are plain data.
using System;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Plugins.Timelines
{
    public class TimelineType
    {
        public TimelineType(string spec, string typeName, Func<string> getDefaultDisplayName)
        {
            Spec = spec;
            TypeName = typeName;
            GetDefaultDisplayName = getDefaultDisplayName;
        }

        public string Spec { get; }
        public string TypeName { get; }
        public Func<string> GetDefaultDisplayName { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances()
        {
            AllowMultipleInstances = true;
            return this;
        }
    }

    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public Dictionary<string, object> Properties { get; } = new();
        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        public string TimelineKey { get; set; } = Guid.NewGuid().ToString();
        public string DisplayName { get; set; }
        public string DisplayString => string.IsNullOrEmpty(DisplayName) ? _getDefaultDisplayName(this) : DisplayName;
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public object Timestamp { get; set; }

        public T GetPropertyValueOrDefault<T>(string name) => Properties.GetValueOrDefault(name) is T value ? value : default;
    }
}

namespace Oblatix.CyveTor.Common
{
    using Oblatix.CyveTor.Plugins.Timelines;

    public interface ITimelineFactory
    {
        Timeline Create(string timelineTypeName, string genericTypeName);
    }
}

namespace Oblatix.CyveTor.Plugins.Groups
{
    public class Group
    {
        public Guid GroupId { get; } = Guid.NewGuid();
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Oblatix.CyveTor.Plugins.Activities
{
    using Oblatix.CyveTor.Plugins.Groups;

    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DetailsDescription { get; set; }
        public string TooltipDescription { get; set; }
        public Group Group { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class SingleGroupActivity : Activity
    {
    }
}

namespace Oblatix.CyveTor.Plugins.Folders
{
    public class Folder
    {
        public string DisplayName { get; set; }
    }
}

namespace Oblatix.CyveTor.Plugins
{
    using Oblatix.CyveTor.Plugins.Timelines;

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }
}

namespace Oblatix.CyveTor.Shared.CyveTorGrammar
{
    public enum DefaultNodeBehavior
    {
        Include,
        Exclude
    }
}

namespace Oblatix.CyveTor.Client.Views.DayView
{
    using Oblatix.CyveTor.Plugins.Activities;
    using Oblatix.CyveTor.Plugins.Folders;
    using Oblatix.CyveTor.Plugins.Timelines;

    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Oblatix.CyveTor.Client.Plugins
{
    using Oblatix.CyveTor.Plugins.Activities;
    using Oblatix.CyveTor.Plugins.Timelines;
    using Oblatix.CyveTor.Shared.CyveTorGrammar;

    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }
}
