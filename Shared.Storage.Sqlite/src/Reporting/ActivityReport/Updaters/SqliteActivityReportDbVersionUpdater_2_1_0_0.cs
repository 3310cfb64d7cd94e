using Oblatix.CyveTor.Shared.Reporting.ActivityReport.Sql;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters
{
    public class SqliteActivityReportDbVersionUpdater_2_1_0_0 : SqlActivityReportDbVersionUpdater_2_1_0_0
    {
        public SqliteActivityReportDbVersionUpdater_2_1_0_0(string upgradeScript)
        {
            // Each batch reads rows above @LastCommonId in CommonId order, so that parameter must
            // hold the largest CommonId of the previous batch.
            CreateGetScript = (batchSize, tableName) => $"select CommonId, Key from {tableName} where CommonId > @LastCommonId order by CommonId limit {batchSize}";
            UpgradeScript = upgradeScript;
        }
    }
}
