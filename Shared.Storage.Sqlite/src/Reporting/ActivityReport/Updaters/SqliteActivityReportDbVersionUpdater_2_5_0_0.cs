using System;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.Sql;
using Oblatix.CyveTor.Shared.Databases;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters
{
    public class SqliteActivityReportDbVersionUpdater_2_5_0_0 : SqlActivityReportDbVersionUpdater_2_5_0_0
    {
        public SqliteActivityReportDbVersionUpdater_2_5_0_0(string upgradeScript) 
            : base(upgradeScript)
        {
        }

        protected override string GetActivitySql(ActivityQuery query)
        {
            // With OnlyActive set, rows whose IsActive is null also count as active.
            var onlyActiveSql = query.OnlyActive ? "and (IsActive = true or IsActive is null) " : "";
            string orderSql;
            // Ties are broken by ActivityId in the same direction as the time column; any order
            // other than StartAt or EndAt throws ArgumentOutOfRangeException.
            switch (query.Order)
            {
                case ActivityOrder.StartAt:
                    orderSql = "StartLocalTime, ActivityId";
                    break;
                case ActivityOrder.EndAt:
                    orderSql = "EndLocalTime desc, ActivityId desc";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Order", query.Order, null);
            }

            // For example, OnlyActive with EndAt gives "...where Reportid = @ReportId and
            // (IsActive = true or IsActive is null) order by EndLocalTime desc, ActivityId desc
            // limit 1".
            return "select ActivityId, StartLocalTime, StartUtcTime, EndLocalTime, EndUtcTime, IsActive from Ar_Activity " +
                   $"where Reportid = @ReportId {onlyActiveSql}" +
                   $"order by {orderSql} limit 1";
        }

        protected override string GetActivitiesSql(IDatabaseQueryable queryable, int sampleSize, ActivityOrder activityOrder)
        {
            return null;
        }

    }
}
