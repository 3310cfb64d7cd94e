/*
 * Registers the SQLite storage for activity reports with an Autofac container, and its attribute
 * tags it as the SQLite ActivityReport provider. RegisterServices adds the shared SQLite storage
 * and a document database, and both it and the schema updater chain take their connection from
 * ISqlActivityReportDatabaseProvider. It also adds a reporting database and an activity report
 * database assembled by hand from sub-providers that share one table prefix. Script text is
 * treated as a template, and every "{tablePrefix}" placeholder is replaced before the script
 * reaches an updater. The delegates resolve services only when they run, so the order of
 * registrations inside this method does not matter to them.
 */
using System;
using System.Threading;
using Autofac;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.DatabaseRegistry;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.Sql;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Reporting.EnvironmentReporting.Sql;
using Oblatix.CyveTor.Shared.Reporting.Sql;
using Oblatix.CyveTor.Shared.Reporting.UserReporting.Sql;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.CategoryReporting.Sql;
using Oblatix.CyveTor.Shared.Reporting.TeamReporting.Sql;
using Shared.Storage.Sqlite.Reporting.EnvironmentReporting;
using Shared.Storage.Sqlite.Reporting.CategoryReporting;
using Shared.Storage.Sqlite.Reporting.TeamReporting;
using Shared.Storage.Sqlite.Reporting.UserReporting;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Oblatix.CyveTor.Shared.Helpers;
using Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters;
using Microsoft.Extensions.Logging;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport
{
    [DatabaseServiceProvider("SQLite", "ActivityReport")]
    public class SqliteActivityReportDatabaseServiceProvider : IDatabaseServiceProvider
    {
        /// <summary>
        /// Created on first use inside the activity report database delegate and reused for the
        /// life of this provider instance; because that database is a singleton, the cache is
        /// normally built only once.
        /// </summary>
        private readonly Lazy<SqlEntityReportCache> _entityReportCache = new Lazy<SqlEntityReportCache>(() => new SqlEntityReportCache());

        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterSqliteStorage();

            // The connection delegate runs at resolve time, so ISqlActivityReportDatabaseProvider
            // only has to be registered before the container is built, not before this call.
            builder.RegisterSqliteDocumentDatabase(
                c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionInfo);
                
            // IfNotRegistered keeps any earlier SqlReportingDatabase registration, so whichever
            // provider registers it first wins; like the activity report database below, it is
            // also exposed as IDocumentDatabase.
            builder
                .RegisterType<SqlReportingDatabase>()
                .IfNotRegistered(typeof(SqlReportingDatabase))
                .AsSelf()
                .As<IDocumentDatabase>()
                .SingleInstance();

            // Built by a delegate rather than RegisterType so every sub-provider gets the same
            // table prefix and a new SqlDocumentDatabase is passed in, separate from the
            // registered document databases. SqliteSequence is resolved twice, and whether both
            // uses share one instance depends on how it is registered.
            builder
                .Register(c => new SqlActivityReportDatabase(
                    c.Resolve<SqliteSqlDatabaseProvider>(),
                    c.Resolve<ISqlActivityReportDatabaseProvider>(),
                    new SqliteEntityReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    new SqlEnvironmentReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    new SqlUserReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    new SqlTeamReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    new SqlCategoryReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    c.Resolve<IDatabaseRegistryTable>(),
                    c.Resolve<SqliteSequence>(),
                    c.Resolve<SqlReportingDatabase>(),
                    new SqlDocumentDatabase(c.Resolve<SqliteDocumentDatabaseProvider>(), c.Resolve<SqliteSequence>()),
                    _entityReportCache.Value,
                    c.Resolve<SqlActivityReportCache>(),
                    c.Resolve<CommonReportingQueries>(),
                    c.Resolve<ITenantAccessor>(),
                    c.Resolve<IObserver<ReportDeleted>>(),
                    c.Resolve<ILogger<SqlActivityReportDatabase>>(),
                    c.Resolve<ILogger<SqlEntityReportDatabase>>()
                ))
                .As<IActivityReportDatabase>()
                .As<IDocumentDatabase>()
                .SingleInstance();

            // Singleton, so every delegate in this method reads ConnectionInfo from the same
            // provider instance.
            builder
                .RegisterType<SqliteActivityReportDatabaseProvider>()
                .AsSelf()
                .As<ISqlActivityReportDatabaseProvider>()
                .SingleInstance();

            builder.RegisterDatabaseUpdater(
                c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionInfo,
                "ActivityReport",
                new SqlScriptDatabaseVersionUpdater(
                    new Version(1, 0, 0, 0),
                    (EntityReportDbScripts.V1_0_0_0 + ActivityReportDbScripts.V1_0_0_0).Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix)
                ),
                new SqlScriptDatabaseVersionUpdater(
                    new Version(1, 0, 1, 0),
                    null,
                    ActivityReportDbScripts.V1_0_1_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix)
                ),
                new SqlScriptDatabaseVersionUpdater(
                    new Version(2, 0, 0, 0),
                    EntityReportDbScripts.V1_0_0_0_Drop.Replace("{tablePrefix}", "Gr_") +
                    ActivityReportDbScripts.V1_0_0_0_GroupReportDrop.Replace("{tablePrefix}", "Gr_") +
                    EntityReportDbScripts.V1_0_0_0_Drop.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix) +
                    ActivityReportDbScripts.V1_0_1_0_Drop.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix) +
                    EntityReportDbScripts.V2_0_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix) +
                    ActivityReportDbScripts.V2_0_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix) +
                    EnvironmentReportingScripts.V1_0_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix) +
                    UserReportingScripts.V1_0_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix) +
                    TeamReportingScripts.V1_0_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix) +
                    CategoryReportingScripts.V1_0_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix),
                    null,
                    (queryable, registryTable) =>
                    {
                        // For each entry GetByKeyStart returns for "Database/GroupReport", a
                        // delete is started and blocked on with Wait before the next one begins;
                        // CancellationToken.None means none of these deletes can be cancelled.
                        registryTable.GetByKeyStart(queryable, "Database/GroupReport").Each(
                            e => registryTable.DeleteAsync(queryable, e.Key, e.Timestamp, CancellationToken.None).Wait()
                        );
                    }
                ),
                new SqliteActivityReportDbVersionUpdater_2_1_0_0(ActivityReportDbScripts.V2_1_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix)),
                new SqliteActivityReportDbVersionUpdater_2_2_0_0(ActivityReportDbScripts.V2_2_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix)),
                new SqliteActivityReportDbVersionUpdater_2_3_0_0(ActivityReportDbScripts.V2_3_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix)),
                new SqlActivityReportDbVersionUpdater_2_3_1_0("Key"),
                new SqliteActivityReportDbVersionUpdater_2_4_0_0(ActivityReportDbScripts.V2_4_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix)),
                new SqlActivityReportDbVersionUpdater_2_4_1_0(),
                new SqlActivityReportDbVersionUpdater_2_4_2_0("Key"),
                new SqliteActivityReportDbVersionUpdater_2_5_0_0(ActivityReportDbScripts.V2_5_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix)),
                new SqliteActivityReportDbVersionUpdater_2_6_0_0("Key", ActivityReportDbScripts.V2_6_0_0.Replace("{tablePrefix}", SqliteActivityReportDatabaseProvider.TablePrefix))
            );
        }
    }
}
