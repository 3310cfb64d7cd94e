/*
 * Registers the SQLite services for change log indexes in an Autofac builder. The index database
 * uses the core database connection from SqliteChangeLogIndexDatabaseProvider. Each index kind is
 * registered as a pair: a Sql*IndexDatabase that does the work and a SQLite provider that supplies
 * its SQL text.
 */
using Autofac;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes.EntityChangeByEntityId;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes.EntityKey;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Indexes.EntityReferenceCount;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Sqlite.Timelines.ChangeLogs.Indexes;
using Oblatix.CyveTor.Shared.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.Sqlite.Timelines.ChangeLogs
{
    [DatabaseServiceProvider("SQLite", "ChangeLogIndex")]
    public class SqliteChangeLogIndexDatabaseServiceProvider : IDatabaseServiceProvider
    {
        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterSqliteStorage();

            // The connection is resolved from the provider registered below, which is also
            // registered as itself so that this concrete resolve works.
            builder.RegisterSqliteDocumentDatabase(c => c.Resolve<SqliteChangeLogIndexDatabaseProvider>().ConnectionInfo);

            // Built by hand so that the document database inside uses the SQLite document provider
            // and SqliteSequence. The single instance serves as IChangeLogIndexDatabase,
            // IDocumentDatabase and itself.
            builder.Register(c => new SqlChangeLogIndexDatabase(
                new Oblatix.CyveTor.Shared.DocumentDb.SqlDocumentDatabase(c.Resolve<SqliteDocumentDatabaseProvider>(), c.Resolve<SqliteSequence>()),
                c.Resolve<SqliteSqlDatabaseProvider>(),
                c.Resolve<ISqlChangeLogIndexDatabaseProvider>()))
                .As<IChangeLogIndexDatabase>().As<Oblatix.CyveTor.Shared.DocumentDb.IDocumentDatabase>().SingleInstance().AsSelf();

            builder.RegisterType<SqliteChangeLogIndexDatabaseProvider>()
                .As<ISqlChangeLogIndexDatabaseProvider>()
                .SingleInstance()
                .AsSelf();

            // Each index database and its provider below are single instances shared by every
            // consumer in the container, except the one noted next.
            builder.RegisterType<SqlChangeLogEntityReferenceCountIndexDatabase>()
              .As<IChangeLogEntityReferenceCountIndexDatabase>()
              .SingleInstance();

            builder.RegisterType<SqliteChangeLogEntityReferenceCountIndexDatabaseProvider>()
              .As<ISqlChangeLogEntityReferenceCountIndexDatabaseProvider>()
              .SingleInstance();

            builder.RegisterType<SqlChangeLogEntityKeyIndexDatabase>()
                .As<IChangeLogEntityKeyIndexDatabase>()
                .SingleInstance();

            builder.RegisterType<SqliteChangeLogEntityKeyIndexDatabaseProvider>()
                .As<ISqlChangeLogEntityKeyIndexDatabaseProvider>()
                .SingleInstance();

            builder.RegisterType<SqlChangeLogEntityChangeByEntityIdIndexDatabase>()
                .As<IChangeLogEntityChangeByEntityIdIndexDatabase>()
                .SingleInstance();

            // Has no SingleInstance, so Autofac's default creates a new provider for each resolve;
            // the class has no fields, so every instance returns the same SQL.
            builder.RegisterType<SqliteChangeLogEntityChangeByEntityIdIndexDatabaseProvider>()
                .As<ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider>();

            builder.RegisterType<SqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabase>()
                .As<IChangeLogEntityChangeByEntityTypeAndIdIndexDatabase>()
                .SingleInstance();

            builder.RegisterType<SqliteChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider>()
                .As<ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider>()
                .SingleInstance();
        }
    }
}
