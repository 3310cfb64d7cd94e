/*
 * Points the activity report storage at its own SQLite file and loads the report schema scripts.
 * The provider builds its connection info once from the data folder, and the script class reads
 * each versioned script from embedded resources.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.Sql;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport
{
    public class SqliteActivityReportDatabaseProvider : ISqlActivityReportDatabaseProvider
    {
        /// <summary>
        /// This prefix is static and shared by every provider, whereas the entity report provider
        /// takes its prefix as a constructor argument.
        /// </summary>
        public static readonly string TablePrefix = "Ar_";

        public SqlConnectionInfo ConnectionInfo { get; }

        public SqliteActivityReportDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot, ISqliteConnectionStringFactory connectionStringFactory)
        {
            // No password is passed, so the factory leaves it out of the connection string; the
            // file is created in the data folder if it is missing.
            ConnectionInfo = appSettingsSnapshot.GetSqliteConnectionString(connectionStringFactory, DatabaseTypes.Reporting, "CyveTorReports.db", null);
        }
    }

    public static class ActivityReportDbScripts
    {
        /// <summary>
        /// All the fields are read when the type is initialized, no later than the first field
        /// access, so every script resource is loaded even when only one is needed.
        /// </summary>
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V1_0_0_0.sql");
        public static readonly string V1_0_1_0 = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V1_0_1_0.sql");
        public static readonly string V1_0_0_0_GroupReportDrop = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V1_0_0_0_GroupReportDrop.sql");
        public static readonly string V1_0_1_0_Drop = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V1_0_1_0_Drop.sql");
        public static readonly string V2_0_0_0 = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V2_0_0_0.sql");
        public static readonly string V2_1_0_0 = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V2_1_0_0.sql");
        public static readonly string V2_2_0_0 = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V2_2_0_0.sql");
        public static readonly string V2_3_0_0 = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V2_3_0_0.sql");
        public static readonly string V2_4_0_0 = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V2_4_0_0.sql");
        public static readonly string V2_5_0_0 = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V2_5_0_0.sql");
        public static readonly string V2_6_0_0 = ResourceHelper.GetStringResource("Reporting.ActivityReport.Scripts.V2_6_0_0.sql");
    }
}
