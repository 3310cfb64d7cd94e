/*
 * Wires the document database to SQLite. The provider exposes the connection info that another
 * service supplies, and the container extension registers the sequence plus a database updater
 * named DocumentDb with its versioned scripts.
 */
using System;
using Autofac;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.Sqlite.DocumentDb
{
    /// <summary>The document database on the core database's connection.</summary>
    public class SqliteDocumentDatabaseProvider : ISqlDocumentDatabaseProvider
    {
        public SqliteDocumentDatabaseProvider(ISqlDocumentDatabaseConnectionInfoProvider connectionInfoProvider)
        {
            // The connection info is read once, when the provider is built; later changes in the
            // info provider aren't seen.
            ConnectionInfo = connectionInfoProvider.ConnectionInfo;
        }

        public SqlConnectionInfo ConnectionInfo { get; }
    }

    public static class SqliteDocumentDatabaseContainerBuilderExtensions
    {
        /// <summary>The sequence and the document database's updaters on the connection.</summary>
        public static void RegisterSqliteDocumentDatabase(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> getConnectionInfo)
        {
            builder.RegisterSqliteSequence(getConnectionInfo);

            // The versions are listed in ascending order, each paired with its embedded script.
            builder.RegisterDatabaseUpdater(getConnectionInfo, "DocumentDb", new ISqlDatabaseVersionUpdater[]
            {
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), DocumentDbScripts.V1_0_0_0),
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 2, 0), DocumentDbScripts.V1_0_2_0),
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 4, 0), DocumentDbScripts.V1_0_4_0)
            });
        }
    }
}
