/*
 * Holds fixed strings for the Exchange calendar plugin as constants: a message for a timeline with
 * no credentials, a default group name, and a source id exposed through one shared Settings
 * instance.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar.Properties
{
    internal static class Resources
    {
        internal const string CyveTor_Plugin_ExchangeCalendar_BadTimeline =
            "The Exchange calendar timeline has neither a sign-in token nor a user name and password. Edit the timeline and sign in again.";

        internal const string DefaultGroupName = "Exchange Calendar";
    }

    internal sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public string ExchangeCalendarSourceId => "ExchangeCalendar";
    }
}
