using Autofac;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.Sql;
using Oblatix.CyveTor.Shared.Screenshots.Reporting;
using Oblatix.CyveTor.Shared.Screenshots.Reporting.Sql;
using Shared.Storage.Sqlite.DocumentDb;

namespace Shared.Storage.Sqlite.Screenshots.Reporting
{
    [DatabaseServiceProvider("SQLite", "ScreenshotReport")]
    public class SqliteScreenshotReportDatabaseServiceProvider : IDatabaseServiceProvider
    {
        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterSqliteStorage();

            builder.RegisterSqliteDocumentDatabase(c => c.Resolve<ISqlScreenshotReportDatabaseProvider>().ConnectionInfo);

            // IfNotRegistered skips this registration when another provider in the same builder
            // has already registered SqlReportingDatabase.
            builder.RegisterType<SqlReportingDatabase>().As<Oblatix.CyveTor.Shared.DocumentDb.IDocumentDatabase>().IfNotRegistered(typeof(SqlReportingDatabase)).SingleInstance().AsSelf();
            builder.RegisterType<SqlScreenshotReportDatabase>().SingleInstance();

            builder.RegisterType<SqliteScreenshotReportDatabaseProvider>()
                .As<ISqlScreenshotReportDatabaseProvider>()
                .SingleInstance()
                .AsSelf();

            // The script's {tablePrefix} placeholder is replaced with the same prefix the
            // provider's queries use, which keeps the table names in step.
            builder.RegisterDatabaseUpdater(c => c.Resolve<ISqlScreenshotReportDatabaseProvider>().ConnectionInfo, "ScreenshotReport",
                new []
                {
                    new Oblatix.CyveTor.Shared.DatabaseInitialization.Sql.SqlScriptDatabaseVersionUpdater(new System.Version(1, 0, 0, 0),
                        ScreenshotReportDbScripts.V1_0_0_0.Replace("{tablePrefix}", SqliteScreenshotReportDatabaseProvider.TablePrefix))
                });
        }
    }
}
