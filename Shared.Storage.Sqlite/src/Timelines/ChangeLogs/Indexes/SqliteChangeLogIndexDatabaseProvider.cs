/*
 * Gives the connection to the SQLite core database and the SQL text for finding, probing and
 * dropping change log index tables. The table names come from SqlChangeLogIndexTableNameGenerator.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql.Timelines.Indexes;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Shared.Storage.Sqlite.Timelines.ChangeLogs.Indexes
{
    public class SqliteChangeLogIndexDatabaseProvider : ISqlChangeLogIndexDatabaseProvider
    {
        public SqlConnectionInfo ConnectionInfo { get; }

        public SqliteChangeLogIndexDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot, ISqliteConnectionStringFactory connectionStringFactory)
        {
            ConnectionInfo = appSettingsSnapshot.GetSqliteConnectionString(connectionStringFactory, DatabaseTypes.Core, "CyveTorCore.db", null);
        }

        public string GetChangeLogIndexTableName(string changeLogKey, string indexName)
        {
            return SqlChangeLogIndexTableNameGenerator.GetChangeLogIndexTableName(changeLogKey, indexName);
        }

        public string ChangeLogIndexRowsExistSql(string changeLogKey, string indexName)
        {
            // limit 1 stops at the first row, so a result means the table has rows and no result
            // means it is empty.
            return string.Format("select 1 from {0} limit 1", GetChangeLogIndexTableName(changeLogKey, indexName));
        }

        public string GetChangeLogIndexTablesSql()
        {
            // In LIKE an underscore matches any one character, so each underscore in the prefix is
            // escaped with a backslash, which the escape clause makes literal. A prefix a_b
            // becomes 'a\_b%'.
            return $"select name from sqlite_master where type='table' AND name like '{SqlChangeLogIndexTableNameGenerator.TableNamePrefix.Replace("_", "\\_")}%' escape '\\'";
        }

        public string DeleteTableSql(string tableName)
        {
            // if exists avoids an error when the table is already gone.
            return $"drop table if exists {tableName}";
        }
    }
}
