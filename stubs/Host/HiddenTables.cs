// Stand-in for the obfuscator's tables of hidden strings and values. It holds no values: every lookup gives the
// type's default. Jobs that rest on a hidden value can't run here (README).
namespace RaldarixPluginToolkit.CyveTor.EventTracker.Core.Helpers
{
    public static class Constants
    {
        public static readonly string S00004x0001c2f2 = default;
    }
}

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class DataTables
    {
        public static double GetDouble(int index) => default;
    }
}

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class Resources
    {
        public static string GetString(int index) => default;
    }

    public static class Values
    {
        public static int GetInt(int index) => default;
    }
}
