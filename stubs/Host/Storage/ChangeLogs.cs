// Stand-in for the CyveTor client's change-log index databases, plain: the contracts the SQLite part implements and
// the core's classes, which only keep what they are given.
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.Databases.Sql.Timelines.Indexes;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Oblatix.CyveTor.Shared.Databases.Sql.Timelines.Indexes
{
    /// <summary>
    /// For example, key "work cal" and index "by-id" give ChangeLogIndex_work_cal_by_id.
    /// </summary>
    public static class SqlChangeLogIndexTableNameGenerator
    {
        public const string TableNamePrefix = "ChangeLogIndex_";

        /// <summary>The index table's name: the prefix, the change log's key and the index's name, letters and digits only.</summary>
        public static string GetChangeLogIndexTableName(string changeLogKey, string indexName) =>
            TableNamePrefix + new string((changeLogKey + "_" + indexName).Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
    }

    public interface ISqlChangeLogIndexDatabaseProvider
    {
        SqlConnectionInfo ConnectionInfo { get; }
        string GetChangeLogIndexTableName(string changeLogKey, string indexName);
        string ChangeLogIndexRowsExistSql(string changeLogKey, string indexName);
        string GetChangeLogIndexTablesSql();
        string DeleteTableSql(string tableName);
    }

    /// <summary>The index providers' table scripts name their table {tableName}.</summary>
    public interface ISqlChangeLogIndexTableProvider
    {
        string CreateIndexTableSqlScript();
    }

    public interface ISqlChangeLogEntityKeyIndexDatabaseProvider : ISqlChangeLogIndexTableProvider
    {
        string GetSql(string tableName);
        string CreateEntitySql(string tableName);
        string DeleteEntitySql(string tableName);
        string DeleteEntitiesSql(string tableName);
    }

    public interface ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider : ISqlChangeLogIndexTableProvider
    {
        string GetEntriesSql(string tableName, IEnumerable<string> entityIdParameters);
        string CreateOrUpdateEntitySql(string tableName);
    }

    public interface ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider : ISqlChangeLogIndexTableProvider
    {
        string GetEntitiesSql(string tableName);
        string GetEntityIdsSql(string tableName, IEnumerable<string> entityIdParameters);
        string CreateEntitySql(string tableName);
        string UpdateEntitySql(string tableName);
    }

    public interface ISqlChangeLogEntityReferenceCountIndexDatabaseProvider : ISqlChangeLogIndexTableProvider
    {
        string GetEntitiesSql(string tableName, IEnumerable<string> entityIdParameters);
        string CreateEntitySql(string tableName);
        string UpdateEntitySql(string tableName);
        string DeleteEntitiesSql(string tableName, IEnumerable<string> entityIdParameters);
    }
}

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes
{
    public interface IChangeLogIndexDatabase
    {
    }

    /// <summary>
    /// Of its three arguments this stub keeps only the provider; documentDatabase and
    /// sqlDatabaseProvider go unused.
    /// </summary>
    public class SqlChangeLogIndexDatabase(SqlDocumentDatabase documentDatabase, ISqlDatabaseProvider sqlDatabaseProvider,
        ISqlChangeLogIndexDatabaseProvider provider) : IChangeLogIndexDatabase, IDocumentDatabase
    {
        public ISqlChangeLogIndexDatabaseProvider Provider { get; } = provider;
    }
}

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes.EntityKey
{
    public interface IChangeLogEntityKeyIndexDatabase
    {
    }

    public class SqlChangeLogEntityKeyIndexDatabase(ISqlChangeLogEntityKeyIndexDatabaseProvider provider) : IChangeLogEntityKeyIndexDatabase
    {
        public ISqlChangeLogEntityKeyIndexDatabaseProvider Provider { get; } = provider;
    }
}

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes.EntityChangeByEntityId
{
    public interface IChangeLogEntityChangeByEntityIdIndexDatabase
    {
    }

    public class SqlChangeLogEntityChangeByEntityIdIndexDatabase(ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider provider)
        : IChangeLogEntityChangeByEntityIdIndexDatabase
    {
        public ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider Provider { get; } = provider;
    }
}

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId
{
    public interface IChangeLogEntityChangeByEntityTypeAndIdIndexDatabase
    {
    }

    public class SqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabase(ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider provider)
        : IChangeLogEntityChangeByEntityTypeAndIdIndexDatabase
    {
        public ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider Provider { get; } = provider;
    }
}

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes.EntityReferenceCount
{
    public interface IChangeLogEntityReferenceCountIndexDatabase
    {
    }

    public class SqlChangeLogEntityReferenceCountIndexDatabase(ISqlChangeLogEntityReferenceCountIndexDatabaseProvider provider)
        : IChangeLogEntityReferenceCountIndexDatabase
    {
        public ISqlChangeLogEntityReferenceCountIndexDatabaseProvider Provider { get; } = provider;
    }
}
