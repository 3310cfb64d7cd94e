/*
 * Supplies SQLite SQL text for an index of entities by type and id, which holds each entity's
 * current change and base state.
 */
using System.Collections.Generic;
using Oblatix.CyveTor.Shared.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.Sqlite.Timelines.ChangeLogs.Indexes
{
    public class SqliteChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider : ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider
    {
        public string GetEntitiesSql(string tableName)
        {
            // Pages through one entity type in id order, starting at @FromEntityId inclusive.
            // Example: ids 1 to 10, FromEntityId 4 and MaxCount 3 return 4, 5 and 6.
            return $"select EntityId, CurrentChangeSequence, CurrentChangeType, BaseState from {tableName} where EntityType = @EntityType and EntityId >= @FromEntityId order by EntityId limit @MaxCount";
        }

        public string GetEntityIdsSql(string tableName, IEnumerable<string> entityIdParameters)
        {
            // As in the by-id provider, parameter names must already carry "@".
            return $"select EntityId from {tableName} where EntityId in ({string.Join(",", entityIdParameters)})";
        }

        public string CreateEntitySql(string tableName)
        {
            return $"insert into {tableName}(EntityId, EntityType, CurrentChangeSequence, CurrentChangeType, BaseState) values(@EntityId, @EntityType, @CurrentChangeSequence, @CurrentChangeType, @BaseState)";
        }

        public string UpdateEntitySql(string tableName)
        {
            // Only the change columns are set here; EntityType and BaseState keep the values given
            // at creation.
            return $"update {tableName} set CurrentChangeSequence = @CurrentChangeSequence, CurrentChangeType = @CurrentChangeType where EntityId = @EntityId ";
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityChangeByEntityTypeAndIdIndexTable;
        }
    }
}
