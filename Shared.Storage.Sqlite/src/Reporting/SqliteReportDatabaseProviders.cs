/*
 * Supplies report table helpers: an SQL builder that removes orphaned rows, and a provider that
 * only carries a table prefix.
 */
using Oblatix.CyveTor.Shared.Reporting.Sql;

namespace Shared.Storage.Sqlite.Reporting
{
    public static class SqliteReportDatabaseProviderHelper
    {
        /// <summary>Deletes a batch (@BatchSize rows) of the table's rows whose report is gone.</summary>
        public static string CollectTableGarbageSql(string table, string keyColumn)
        {
            // The table and key names are inserted as text, so they must be fixed identifiers.
            // Ordering by the key makes each batch take the lowest keys first.
            return $"delete from {table} where rowid in (select rowid from {table} where ReportId not in (select ReportId from Report) " +
                   $"order by {keyColumn} limit @BatchSize)";
        }
    }

    public class SqliteEntityReportDatabaseProvider : ISqlEntityReportDatabaseProvider
    {
        public SqliteEntityReportDatabaseProvider(string tablePrefix)
        {
            TablePrefix = tablePrefix;
        }

        public string TablePrefix { get; }
    }
}
