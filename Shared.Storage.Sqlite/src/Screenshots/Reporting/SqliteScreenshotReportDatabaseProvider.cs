/*
 * Builds the SQL text for reading, deleting and sizing one report's screenshot rows in the SQLite
 * reporting database, and holds the connection and table description for that database. Every
 * query names the table through TablePrefix and filters on @ReportId, so callers must bind that
 * parameter along with any other the text refers to.
 */
using System.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Oblatix.CyveTor.Shared.Screenshots.Reporting;
using Oblatix.CyveTor.Shared.Screenshots.Reporting.Sql;
using Oblatix.CyveTor.Shared.Time;

namespace Shared.Storage.Sqlite.Screenshots.Reporting
{
    public class SqliteScreenshotReportDatabaseProvider : ISqlScreenshotReportDatabaseProvider
    {
        public SqlConnectionInfo ConnectionInfo { get; }
        public DbTable ScreenshotTable { get; }

        /// <summary>
        /// Must match the value the service provider puts in place of {tablePrefix} in the schema
        /// script, or the queries will name a table that was never created.
        /// </summary>
        public static readonly string TablePrefix = "Sr_";

        public SqliteScreenshotReportDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot, ISqliteConnectionStringFactory connectionStringFactory)
        {
            ConnectionInfo = appSettingsSnapshot.GetSqliteConnectionString(connectionStringFactory, DatabaseTypes.Reporting, "CyveTorReports.db", null);
            ScreenshotTable = ScreenshotReportTables.ScreenshotTable(TablePrefix);
        }

        public string GetScreenshotsSql(DateTimeSeconds? fromTime, DateTimeSeconds? toTime, GetScreenshotsOrderDirection? order)
        {
            return $"select Sequence, LocalTime, UtcTime, Width, Height, ApplicationChanged, FileName, FileSize, ThumbnailFileSize, ChangeId, Other from {TablePrefix}Screenshot where ReportId = @ReportId " +
                   (toTime != null ? "and LocalTime <= @ToTime " : string.Empty) +
                   (fromTime != null ? "and LocalTime >= @FromTime " : string.Empty) +
                   (order != null ? "order by LocalTime " + (order == GetScreenshotsOrderDirection.Ascending ? string.Empty : " desc") : string.Empty);
        }

        public string GetScreenshotsByIdsSql(DbQueryParameter[] sequenceParameters)
        {
            // Each parameter name gets an "@" prefix, so names p1 and p2 give "Sequence in (@p1,
            // @p2)", and the caller binds their values.
            return $"select Sequence, LocalTime, UtcTime, Width, Height, ApplicationChanged, FileName, FileSize, ThumbnailFileSize, ChangeId, Other from {TablePrefix}Screenshot where ReportId = @ReportId and " +
                   $"Sequence in ({string.Join(", ", sequenceParameters.Select(p => "@" + p.Name))})";
        }

        public string DeleteScreenshotsSql(DbQueryParameter[] sequenceParameters)
        {
            return $"delete from {TablePrefix}Screenshot " +
                   $"where ReportId = @ReportId and " +
                   $"Sequence in ({string.Join(", ", sequenceParameters.Select(p => "@" + p.Name))})";
        }

        public string GetEnvironmentSizeSql()
        {
            // If the report has no rows, SQL sum returns NULL rather than 0.
            return $"select sum(FileSize+ThumbnailFileSize) as TotalSize from {TablePrefix}Screenshot where ReportId = @ReportId";
        }

        public string CollectScreenshotGarbageSql()
        {
            return Shared.Storage.Sqlite.Reporting.SqliteReportDatabaseProviderHelper.CollectTableGarbageSql(TablePrefix + "Screenshot", "Sequence");
        }
    }
}
