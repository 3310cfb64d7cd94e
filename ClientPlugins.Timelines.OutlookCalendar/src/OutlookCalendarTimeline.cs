/*
 * A timeline whose settings live in the inherited Properties dictionary: setters write under a
 * string key, and getters read that key back through GetPropertyValueOrDefault. OutlookCalendar
 * describes one selected calendar with an int colour, and OutlookCalendarModelItem pairs a
 * calendar folder with its check state.
 */
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarTimeline : Timeline
{
    public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }

    public List<OutlookCalendar> OutlookCalendars
    {
        get { return GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars"); }
        // The key must be spelled the same in the getter and the setter, or the value written here
        // is not read back.
        set { Properties["OutlookCalendars"] = value; }
    }

    public bool UseCategories
    {
        get { return GetPropertyValueOrDefault<bool>("UseCategories"); }
        set { Properties["UseCategories"] = value; }
    }
}

public class OutlookCalendar
{
    public string Name { get; set; }
    public string OutlookCalendarId { get; set; }
    public int Color { get; set; }
}

public class OutlookCalendarModelItem
{
    public OutlookCalendarFolder OutlookCalendarFolder { get; set; }
    public bool IsChecked { get; set; }
}
