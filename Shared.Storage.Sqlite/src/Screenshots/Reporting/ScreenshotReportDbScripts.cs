/*
 * Exposes the screenshot reporting SQL script V1_0_0_0, read once through ResourceHelper when the
 * type initializes.
 */
using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Sqlite.Screenshots.Reporting
{
    public static class ScreenshotReportDbScripts
    {
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource("Screenshots.Reporting.Scripts.V1_0_0_0.sql");
    }
}
