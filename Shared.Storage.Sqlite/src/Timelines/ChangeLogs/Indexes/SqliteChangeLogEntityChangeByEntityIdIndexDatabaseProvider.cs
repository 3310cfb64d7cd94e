/*
 * Supplies SQLite SQL text for an index that maps each entity id to its latest change sequence and
 * change type.
 */
using System.Collections.Generic;
using Oblatix.CyveTor.Shared.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.Sqlite.Timelines.ChangeLogs.Indexes
{
    public class SqliteChangeLogEntityChangeByEntityIdIndexDatabaseProvider : ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider
    {
        public string GetEntriesSql(string tableName, IEnumerable<string> entityIdParameters)
        {
            // Parameter names are joined as given with no "@" added, so callers pass them already
            // prefixed, for example "@a" and "@b".
            return $"select EntityId, CurrentChangeSequence, CurrentChangeType from {tableName} where EntityId in ({string.Join(",", entityIdParameters)}) ";
        }

        public string CreateOrUpdateEntitySql(string tableName)
        {
            // SQLite's insert or replace overwrites a row whose unique key conflicts, so one
            // statement serves both create and update.
            return $"insert or replace into {tableName}(EntityId, CurrentChangeSequence, CurrentChangeType) values(@EntityId, @CurrentChangeSequence, @CurrentChangeType)";
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityChangeByEntityIdIndexTable;
        }
    }
}
