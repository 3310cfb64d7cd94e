// The host's database core, done plainly: registers its own services and every [DatabaseServiceProvider] of the
// SQLite part into one container, then brings every registered database up to its last version.
using System.Linq;
using System.Reflection;
using Autofac;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.DatabaseRegistry;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.Sql;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;

namespace PluginHost;

public static class Storage
{
    /// <summary>
    /// The folder becomes the settings' DataDir. The snapshot registered here is a copy, so
    /// settings changed after Build don't reach the container.
    /// </summary>
    public static IContainer Build(string folder)
    {
        var builder = new ContainerBuilder();
        builder.RegisterInstance(new GlobalAppSettings(folder).GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
        builder.RegisterType<DatabaseRegistryTable>().As<IDatabaseRegistryTable>().SingleInstance();
        builder.RegisterType<SqlActivityReportCache>().SingleInstance();
        builder.RegisterType<CommonReportingQueries>().SingleInstance();
        builder.RegisterType<TenantAccessor>().As<ITenantAccessor>().SingleInstance();
        builder.RegisterType<ReportDeletedObserver>().As<System.IObserver<ReportDeleted>>().SingleInstance();
        // Any ILogger<T> resolves to a NullLogger, so the registered services log nothing.
        builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>)).SingleInstance();

        // Each marked provider type needs a parameterless constructor for
        // Activator.CreateInstance, and registers its services, updaters included, into the same
        // builder.
        foreach (var type in Assembly.Load("Shared.Storage.Sqlite").GetTypes().Where(t => t.GetCustomAttribute<DatabaseServiceProviderAttribute>() != null))
            ((IDatabaseServiceProvider)System.Activator.CreateInstance(type)).RegisterServices(builder);

        var container = builder.Build();
        // The updaters run before the container is handed out, so callers only see databases at
        // their last version.
        container.RunDatabaseUpdaters();
        return container;
    }
}
