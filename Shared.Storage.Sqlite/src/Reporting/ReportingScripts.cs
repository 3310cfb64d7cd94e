/*
 * Loads the first schema script of four reporting areas from embedded resources, one class per
 * namespace.
 */
using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Sqlite.Reporting.EnvironmentReporting
{
    public static class EnvironmentReportingScripts
    {
        /// <summary>
        /// Like the other three, it is loaded once at type initialization and then shared as a
        /// read-only string.
        /// </summary>
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource("Reporting.EnvironmentReporting.Scripts.V1_0_0_0.sql");
    }
}

namespace Shared.Storage.Sqlite.Reporting.UserReporting
{
    public static class UserReportingScripts
    {
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource("Reporting.UserReporting.Scripts.V1_0_0_0.sql");
    }
}

namespace Shared.Storage.Sqlite.Reporting.TeamReporting
{
    public static class TeamReportingScripts
    {
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource("Reporting.TeamReporting.Scripts.V1_0_0_0.sql");
    }
}

namespace Shared.Storage.Sqlite.Reporting.CategoryReporting
{
    public static class CategoryReportingScripts
    {
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource("Reporting.CategoryReporting.Scripts.V1_0_0_0.sql");
    }
}
