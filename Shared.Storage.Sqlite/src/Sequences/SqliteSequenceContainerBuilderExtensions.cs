/*
 * Adds SQLite sequence support to an Autofac builder and registers a schema updater that creates
 * the Sequence table for a given connection.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Oblatix.CyveTor.Shared.Sequences;

namespace Shared.Storage.Sqlite.Sequences
{
    public static class SqliteSequenceContainerBuilderExtensions
    {
        /// <summary>
        /// Records the builders that already got the storage and SqliteSequence registrations, so
        /// repeat calls on one builder add them once.
        /// </summary>
        private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

        public static void RegisterSqliteSequence(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> getConnectionInfo)
        {
            if(_registeredBuilders.Add(builder))
            {
                builder.RegisterSqliteStorage();
            
                builder.RegisterType<SqliteSequence>().SingleInstance();
            }

            // Runs on every call, so each connection passed in gets its own updater for the
            // sequence schema.
            builder.RegisterDatabaseUpdater(getConnectionInfo, "Sequence", new ISqlDatabaseVersionUpdater[]
            {
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), SequenceScripts.V1_0_0_0)
            });
        }
    }
}
