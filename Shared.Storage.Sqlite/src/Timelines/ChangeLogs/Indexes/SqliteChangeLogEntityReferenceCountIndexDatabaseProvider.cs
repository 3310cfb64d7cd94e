/*
 * Supplies SQLite SQL text for an index that keeps a reference count for each entity id.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.Sqlite.Timelines.ChangeLogs.Indexes
{
    public class SqliteChangeLogEntityReferenceCountIndexDatabaseProvider : ISqlChangeLogEntityReferenceCountIndexDatabaseProvider
    {
        public string GetEntitiesSql(string tableName, IEnumerable<string> entityIdParameters)
        {
            // Unlike the by-id providers, this one adds "@" itself, so callers pass bare names:
            // "a" and "b" become "(@a,@b)".
            return $"select EntityId, ReferenceCount from {tableName} where EntityId in ({string.Join(",", entityIdParameters.Select(p => "@" + p))})";
        }

        public string CreateEntitySql(string tableName)
        {
            return $"insert into {tableName}(EntityId, ReferenceCount) values(@EntityId, @ReferenceCount)";
        }
		
        public string UpdateEntitySql(string tableName)
        {
            // Stores the count given, not a change to it, so the caller works out the new total
            // first.
            return $"update {tableName} set ReferenceCount = @ReferenceCount where EntityId = @EntityId";
        }
        public string DeleteEntitiesSql(string tableName, IEnumerable<string> entityIdParameters)
        {
            // Also takes bare parameter names and prefixes each with "@".
            return $"delete from {tableName} where EntityId in ({string.Join(",", entityIdParameters.Select(p => "@" + p))})";
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityReferenceCountIndexTable;
        }
    }
}
