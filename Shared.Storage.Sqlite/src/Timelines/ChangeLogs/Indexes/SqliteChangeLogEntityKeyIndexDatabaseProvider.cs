/*
 * Supplies SQLite SQL text for an index that finds an entity by its type and key hash and returns
 * its id and current change sequence.
 */
using Oblatix.CyveTor.Shared.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.Sqlite.Timelines.ChangeLogs.Indexes
{
    public class SqliteChangeLogEntityKeyIndexDatabaseProvider : ISqlChangeLogEntityKeyIndexDatabaseProvider
    {
        public string GetSql(string tableName)
        {
            return $"select CurrentChangeSequence, EntityId from {tableName} where EntityType = @EntityType and EntityKeyHash = @EntityKeyHash";
        }

        public string CreateEntitySql(string tableName)
        {
            return $"insert into {tableName}(EntityType, EntityKeyHash, CurrentChangeSequence, EntityId) values(@EntityType, @EntityKeyHash, @CurrentChangeSequence, @EntityId)";
        }

        public string DeleteEntitySql(string tableName)
        {
            // Removes the entries for one type and key hash, whatever their change sequence.
            return $"delete from {tableName} where EntityType = @EntityType and EntityKeyHash = @EntityKeyHash";
        }

        public string DeleteEntitiesSql(string tableName)
        {
            // The bound is inclusive: with @ToChangeSequence 50, rows at 50 and below are deleted
            // and a row at 51 stays.
            return "delete from " + tableName + " where CurrentChangeSequence <= @ToChangeSequence";
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityKeyIndexTable;
        }
    }
}
