// Stand-in for the CyveTor client's report and change-log databases, plain: the contracts that the SQLite part
// implements, the updater bases that run its scripts, and the core's database classes, which only keep what they are
// given (their logic is not rebuilt).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.DatabaseRegistry;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Oblatix.CyveTor.Shared.Sequences;

namespace Oblatix.CyveTor.Shared.DocumentDb
{
    public interface IDocumentDatabase
    {
    }

    public class SqlDocumentDatabase : IDocumentDatabase
    {
        public SqlDocumentDatabase(ISqlDocumentDatabaseProvider provider, ISqlSequence sequence)
        {
            Provider = provider;
            Sequence = sequence;
        }

        public ISqlDocumentDatabaseProvider Provider { get; }
        public ISqlSequence Sequence { get; }
    }
}

namespace Oblatix.CyveTor.Shared.DocumentDb.Sql
{
    public interface ISqlDocumentDatabaseProvider
    {
        SqlConnectionInfo ConnectionInfo { get; }
    }
}

namespace Oblatix.CyveTor.Shared.Multitenancy
{
    public interface ITenantAccessor
    {
        string TenantId { get; }
    }

    public class TenantAccessor : ITenantAccessor
    {
        public string TenantId => "";
    }
}

namespace Oblatix.CyveTor.Shared.Reporting
{
    public class ReportDeleted
    {
        public string ReportKey { get; set; }
    }
}

namespace Oblatix.CyveTor.Shared.Reporting.CommonQueries
{
    public class CommonReportingQueries
    {
    }
}

namespace Oblatix.CyveTor.Shared.Reporting.Sql
{
    using Oblatix.CyveTor.Shared.DocumentDb;

    public interface ISqlEntityReportDatabaseProvider
    {
        string TablePrefix { get; }
    }

    public class SqlEntityReportCache
    {
    }

    public class SqlReportingDatabase : IDocumentDatabase
    {
    }

    public class SqlEntityReportDatabase
    {
    }
}

namespace Oblatix.CyveTor.Shared.Reporting.EnvironmentReporting.Sql
{
    public class SqlEnvironmentReportDatabaseProvider(string tablePrefix)
    {
        public string TablePrefix { get; } = tablePrefix;
    }
}

namespace Oblatix.CyveTor.Shared.Reporting.UserReporting.Sql
{
    public class SqlUserReportDatabaseProvider(string tablePrefix)
    {
        public string TablePrefix { get; } = tablePrefix;
    }
}

namespace Oblatix.CyveTor.Shared.Reporting.TeamReporting.Sql
{
    public class SqlTeamReportDatabaseProvider(string tablePrefix)
    {
        public string TablePrefix { get; } = tablePrefix;
    }
}

namespace Oblatix.CyveTor.Shared.Reporting.CategoryReporting.Sql
{
    public class SqlCategoryReportDatabaseProvider(string tablePrefix)
    {
        public string TablePrefix { get; } = tablePrefix;
    }
}

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport
{
    public interface IActivityReportDatabase
    {
    }
}

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport.Sql
{
    using Oblatix.CyveTor.Shared.DocumentDb;
    using Oblatix.CyveTor.Shared.Multitenancy;
    using Oblatix.CyveTor.Shared.Reporting.CategoryReporting.Sql;
    using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
    using Oblatix.CyveTor.Shared.Reporting.EnvironmentReporting.Sql;
    using Oblatix.CyveTor.Shared.Reporting.Sql;
    using Oblatix.CyveTor.Shared.Reporting.TeamReporting.Sql;
    using Oblatix.CyveTor.Shared.Reporting.UserReporting.Sql;

    public interface ISqlActivityReportDatabaseProvider
    {
        SqlConnectionInfo ConnectionInfo { get; }
    }

    public class SqlActivityReportCache
    {
    }

    public enum ActivityOrder
    {
        StartAt,
        EndAt
    }

    public class ActivityQuery
    {
        public bool OnlyActive { get; set; }
        public ActivityOrder Order { get; set; }
    }

    public class SqlActivityReportDatabase : IActivityReportDatabase, IDocumentDatabase
    {
        public SqlActivityReportDatabase(ISqlDatabaseProvider sqlDatabaseProvider, ISqlActivityReportDatabaseProvider provider,
            ISqlEntityReportDatabaseProvider entityReportProvider, SqlEnvironmentReportDatabaseProvider environmentReportProvider,
            SqlUserReportDatabaseProvider userReportProvider, SqlTeamReportDatabaseProvider teamReportProvider,
            SqlCategoryReportDatabaseProvider categoryReportProvider, IDatabaseRegistryTable registryTable, ISqlSequence sequence,
            SqlReportingDatabase reportingDatabase, SqlDocumentDatabase documentDatabase, SqlEntityReportCache entityReportCache,
            SqlActivityReportCache activityReportCache, CommonReportingQueries commonReportingQueries, ITenantAccessor tenantAccessor,
            IObserver<ReportDeleted> reportDeleted, ILogger<SqlActivityReportDatabase> logger, ILogger<SqlEntityReportDatabase> entityLogger)
        {
            Provider = provider;
            EntityReportProvider = entityReportProvider;
        }

        public ISqlActivityReportDatabaseProvider Provider { get; }
        public ISqlEntityReportDatabaseProvider EntityReportProvider { get; }
    }

    /// <summary>An activity report updater: runs the plain scripts its version sets; the core's data migration is not rebuilt.</summary>
    public abstract class SqlActivityReportDbVersionUpdater : ISqlDatabaseVersionUpdater
    {
        protected SqlActivityReportDbVersionUpdater(Version version) => Version = version;

        public Version Version { get; }

        public string UpgradeScript { get; protected set; }

        protected virtual IEnumerable<string> Scripts => new[] { UpgradeScript };

        public void Update(IDatabaseQueryable queryable, IDatabaseRegistryTable registryTable)
        {
            foreach (var script in Scripts.Where(s => !string.IsNullOrWhiteSpace(s)))
                queryable.ExecuteNonQueryAsync(script, null, CancellationToken.None).Wait();
        }
    }

    public class SqlActivityReportDbVersionUpdater_2_1_0_0() : SqlActivityReportDbVersionUpdater(new Version(2, 1, 0, 0))
    {
        /// <summary>(batch size, table) to the query of a batch of CommonId and Key after @LastCommonId.</summary>
        public Func<int, string, string> CreateGetScript { get; protected set; }
    }

    public class SqlActivityReportDbVersionUpdater_2_2_0_0() : SqlActivityReportDbVersionUpdater(new Version(2, 2, 0, 0));

    public class SqlActivityReportDbVersionUpdater_2_3_0_0() : SqlActivityReportDbVersionUpdater(new Version(2, 3, 0, 0))
    {
        public Func<int, string> CreateGetScript { get; protected set; }
        public string PatchUpperKeyScript { get; protected set; }

        protected override IEnumerable<string> Scripts => new[] { UpgradeScript, PatchUpperKeyScript };
    }

    public class SqlActivityReportDbVersionUpdater_2_3_1_0(string keyColumnName) : SqlActivityReportDbVersionUpdater(new Version(2, 3, 1, 0))
    {
        public string KeyColumnName { get; } = keyColumnName;
    }

    public class SqlActivityReportDbVersionUpdater_2_4_0_0() : SqlActivityReportDbVersionUpdater(new Version(2, 4, 0, 0))
    {
        public string DeleteTableContentsScript { get; protected set; }
        public string CreateGetInsertAllSingleHourActivitiesScript { get; protected set; }
        public Func<int, string> CreateGetScript { get; protected set; }

        protected override IEnumerable<string> Scripts => new[] { UpgradeScript, DeleteTableContentsScript, CreateGetInsertAllSingleHourActivitiesScript };
    }

    public class SqlActivityReportDbVersionUpdater_2_4_1_0() : SqlActivityReportDbVersionUpdater(new Version(2, 4, 1, 0));

    public class SqlActivityReportDbVersionUpdater_2_4_2_0(string keyColumnName) : SqlActivityReportDbVersionUpdater(new Version(2, 4, 2, 0))
    {
        public string KeyColumnName { get; } = keyColumnName;
    }

    public abstract class SqlActivityReportDbVersionUpdater_2_5_0_0 : SqlActivityReportDbVersionUpdater
    {
        protected SqlActivityReportDbVersionUpdater_2_5_0_0(string upgradeScript) : base(new Version(2, 5, 0, 0)) => UpgradeScript = upgradeScript;

        /// <summary>The query of a report's first activity in the order asked.</summary>
        protected abstract string GetActivitySql(ActivityQuery query);

        /// <summary>The query of a sample of activities, or null where the engine has none.</summary>
        protected abstract string GetActivitiesSql(IDatabaseQueryable queryable, int sampleSize, ActivityOrder activityOrder);
    }

    public class SqlActivityReportDbVersionUpdater_2_6_0_0 : SqlActivityReportDbVersionUpdater
    {
        public SqlActivityReportDbVersionUpdater_2_6_0_0(string keyColumnName, string upgradeScript) : base(new Version(2, 6, 0, 0))
        {
            KeyColumnName = keyColumnName;
            UpgradeScript = upgradeScript;
        }

        public string KeyColumnName { get; }
    }
}

namespace Oblatix.CyveTor.Shared.Screenshots.Reporting
{
    public enum GetScreenshotsOrderDirection
    {
        Ascending,
        Descending
    }

    public interface ISqlScreenshotReportDatabaseProvider
    {
        SqlConnectionInfo ConnectionInfo { get; }
        Sql.DbTable ScreenshotTable { get; }
        string GetScreenshotsSql(Time.DateTimeSeconds? fromTime, Time.DateTimeSeconds? toTime, GetScreenshotsOrderDirection? order);
        string GetScreenshotsByIdsSql(DbQueryParameter[] sequenceParameters);
        string DeleteScreenshotsSql(DbQueryParameter[] sequenceParameters);
        string GetEnvironmentSizeSql();
        string CollectScreenshotGarbageSql();
    }
}

namespace Oblatix.CyveTor.Shared.Screenshots.Reporting.Sql
{
    public record DbTable(string Name);

    public static class ScreenshotReportTables
    {
        public static DbTable ScreenshotTable(string tablePrefix) => new(tablePrefix + "Screenshot");
    }

    public class SqlScreenshotReportDatabase(ISqlScreenshotReportDatabaseProvider provider)
    {
        public ISqlScreenshotReportDatabaseProvider Provider { get; } = provider;
    }
}

namespace Oblatix.CyveTor.Shared.Time
{
    /// <summary>A date-time to the second.</summary>
    public readonly record struct DateTimeSeconds(DateTime Value);
}

namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>Hears of deleted reports: the host's reaction is not rebuilt.</summary>
    public class ReportDeletedObserver : System.IObserver<ReportDeleted>
    {
        public void OnCompleted()
        {
        }

        public void OnError(System.Exception error)
        {
        }

        public void OnNext(ReportDeleted value)
        {
        }
    }
}
