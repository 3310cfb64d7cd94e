/*
 * Exposes two timeline settings as typed properties over the base Timeline's string-keyed
 * Properties store: an int colour and a string array of calendars to show. Each getter and setter
 * pair shares one key.
 */
using Oblatix.CyveTor.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public int GroupColor
        {
            get
            {
                return GetPropertyValueOrDefault<int>(@"GroupColor");
            }
            set
            {
                // The setter writes under the same key the getter reads, so both keys must change
                // together to keep values round-tripping.
                Properties[@"GroupColor"] = value;
            }
        }

        public string[] CalendarsToShow
        {
            get
            {
                return GetPropertyValueOrDefault<string[]>(@"CalendarsToShow");
            }
            set
            {
                Properties[@"CalendarsToShow"] = value;
            }
        }
    }
}
