using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
#pragma warning disable S101 // Types should be named in PascalCase
    public class GoogleCalendarPlugin
#pragma warning restore S101 // Types should be named in PascalCase
    {
        public const string SourceTypeName = "CyveTor/GoogleCalendar";
        public const string TimelineTypeName = "CyveTor/GoogleCalendar";
        private const string CyveTorName = "CyveTor.Plugin.GoogleCalendar.Name";
    }
}
