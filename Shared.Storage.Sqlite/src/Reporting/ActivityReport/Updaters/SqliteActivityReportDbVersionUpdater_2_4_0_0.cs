using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.Sql;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters
{
    public class SqliteActivityReportDbVersionUpdater_2_4_0_0 : SqlActivityReportDbVersionUpdater_2_4_0_0
    {
        public SqliteActivityReportDbVersionUpdater_2_4_0_0(string upgradeScript)
        {
            UpgradeScript = upgradeScript;

            // Empties Ar_ActivityByHour across every report, not just one.
            DeleteTableContentsScript = @"delete from Ar_ActivityByHour";

            // Inserts the start hour of every activity and, when the end hour is exactly one hour
            // after the start hour, the end hour too; one second is taken off the end so an exact
            // hour boundary is not counted. For example, 10:15 to 11:00 gives 10:59:59, a
            // difference of 0, and one row; 10:15 to 11:30 gives a difference of 1 and rows for
            // 10:00 and 11:00.
            CreateGetInsertAllSingleHourActivitiesScript =
                @"insert into Ar_ActivityByHour(ReportId, Hour, ActivityId) " +
                    @"select ReportId, datetime(strftime('%Y-%m-%dT%H:00:00', StartLocalTime)) as Hour, ActivityId from Ar_Activity " +
                    @"union all " +
                        @"select ReportId, datetime(strftime('%Y-%m-%dT%H:00:00', datetime(EndLocalTime, '-1 second'))) as Hour, ActivityId from Ar_Activity " +
                        @"where (julianday(date(EndLocalTime, '-1 second')) - julianday(date(StartLocalTime))) *24 + strftime('%H', datetime(EndLocalTime, '-1 second')) - strftime('%H', StartLocalTime) = 1";

            // Reads in batches the activities that the insert leaves incomplete, those whose hour
            // difference is above 1, ordered by ActivityId. For example, 23:30 to 01:10 on the
            // next day gives 1*24 + 1 - 23 = 2.
            CreateGetScript = batchSize =>
                @"select StartLocalTime, EndLocalTime, ActivityId from Ar_Activity " +
                    @"where ReportId=@ReportId and ActivityId > @LastActivityId and (julianday(date(EndLocalTime, '-1 second')) - julianday(date(StartLocalTime))) *24 + strftime('%H', datetime(EndLocalTime, '-1 second')) - strftime('%H', StartLocalTime) > 1 " +
                    $"order by ActivityId limit {batchSize}";
        }
    }
}
