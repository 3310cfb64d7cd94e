// Stand-in for the CyveTor client's database core, plain: connections and queries over Microsoft.Data.Sqlite, the
// marks and contracts of database service providers, sequences, and the updaters that the core runs in version order.
// The core's own logic (reports, document storage, caches) is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Data.Sqlite;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Oblatix.CyveTor.Shared
{
    public static class ResourceHelper
    {
        /// <summary>The text of the calling assembly's embedded resource of that name (under the assembly's name).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetStringResource(string name)
        {
            var assembly = Assembly.GetCallingAssembly();
            // When no resource has that name, GetManifestResourceStream gives null and the
            // StreamReader constructor then throws ArgumentNullException.
            using var reader = new StreamReader(assembly.GetManifestResourceStream(assembly.GetName().Name + "." + name)!);
            return reader.ReadToEnd();
        }
    }

    public static class DbValueExtensions
    {
        public static int? AsNullableInt32(this object value) => value == null || value is DBNull ? null : Convert.ToInt32(value);

        public static int AsInt32(this object value) => Convert.ToInt32(value);
    }
}

namespace Oblatix.CyveTor.Shared.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Nothing is timed in this stub: the measure's Dispose is empty.
        /// </summary>
        public static IDisposable Task(string name) => new Measure();

        private sealed class Measure : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}

namespace Oblatix.CyveTor.Shared.DocumentDb.Sql
{
    public class SqlConnectionInfo
    {
        public SqlConnectionInfo(DatabaseTypes databaseType, string connectionString)
        {
            DatabaseType = databaseType;
            ConnectionString = connectionString;
        }

        public DatabaseTypes DatabaseType { get; }
        public string ConnectionString { get; }
    }

    public interface ISqlDocumentDatabaseConnectionInfoProvider
    {
        SqlConnectionInfo ConnectionInfo { get; }
        SqlConnectionInfo ConnectionInfoWithPassword(string password);
    }
}

namespace Oblatix.CyveTor.Shared.Databases
{
    public enum DatabaseTypes
    {
        Core,
        Reporting
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DatabaseServiceProviderAttribute : Attribute
    {
        public DatabaseServiceProviderAttribute(string engine, string name)
        {
            Engine = engine;
            Name = name;
        }

        public string Engine { get; }
        public string Name { get; }
    }

    public interface IDatabaseServiceProvider
    {
        void RegisterServices(ContainerBuilder builder);
    }

    public static class DatabaseServiceContainerBuilderExtensions
    {
        public static void RegisterDatabaseUpdater(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> getConnectionInfo,
            string name, params Oblatix.CyveTor.Shared.DatabaseInitialization.Sql.ISqlDatabaseVersionUpdater[] updaters) =>
            Oblatix.CyveTor.Shared.DatabaseInitialization.Sql.DatabaseUpdaterExtensions.RegisterDatabaseUpdater(builder, getConnectionInfo, name, updaters);
    }

    public class DbQueryParameter
    {
        public string Name { get; private init; }
        public object Value { get; private init; }

        public static DbQueryParameter Create(string name, object value) => new() { Name = name, Value = value };
    }

    public interface IDatabaseQueryable
    {
        Task<object> ExecuteScalarAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);
        Task<int> ExecuteNonQueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);
        Task<List<object[]>> QueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);
    }

    /// <summary>An open SQLite connection to run queries on.</summary>
    public sealed class SqliteQueryable : IDatabaseQueryable, IDisposable
    {
        private readonly SqliteConnection _connection;

        public SqliteQueryable(SqlConnectionInfo connectionInfo)
        {
            // The connection is opened at construction and stays open until Dispose. DatabaseType
            // is never read, so every connection here is SQLite.
            _connection = new SqliteConnection(connectionInfo.ConnectionString);
            _connection.Open();
        }

        public async Task<object> ExecuteScalarAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            await using var command = Command(sql, parameters);
            return await command.ExecuteScalarAsync(cancellationToken);
        }

        public async Task<int> ExecuteNonQueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            await using var command = Command(sql, parameters);
            return await command.ExecuteNonQueryAsync(cancellationToken);
        }

        public async Task<List<object[]>> QueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            await using var command = Command(sql, parameters);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var rows = new List<object[]>();
            while (await reader.ReadAsync(cancellationToken))
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        private SqliteCommand Command(string sql, DbQueryParameter[] parameters)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            foreach (var parameter in parameters ?? Array.Empty<DbQueryParameter>())
                command.Parameters.AddWithValue("@" + parameter.Name, parameter.Value ?? DBNull.Value);
            return command;
        }

        public void Dispose() => _connection.Dispose();
    }
}

namespace Oblatix.CyveTor.Shared.Databases.Sql
{
    /// <summary>What an engine tells the core about its SQL.</summary>
    public interface ISqlDatabaseProvider
    {
        IDatabaseQueryable Open(SqlConnectionInfo connectionInfo);
    }
}

namespace Oblatix.CyveTor.Shared.Sequences
{
    public interface ISqlSequence
    {
        Task<int?> GetCurrentValueAsync(IDatabaseQueryable queryable, string name, CancellationToken cancellationToken);
        Task SetCurrentValueAsync(IDatabaseQueryable queryable, string name, int value, bool immediateCommit, CancellationToken cancellationToken);
        Task<int> GetNextValueAsync(IDatabaseQueryable queryable, string name, int incrementBy, bool immediateCommit, CancellationToken cancellationToken);
        Task<bool> DeleteAsync(IDatabaseQueryable queryable, string name, CancellationToken cancellationToken);
    }
}

namespace Oblatix.CyveTor.Shared.DatabaseRegistry
{
    public class DatabaseRegistryEntry
    {
        public string Key { get; set; }
        public long Timestamp { get; set; }
    }

    /// <summary>The databases' registry: entries kept in the DatabaseRegistry table of the document database.</summary>
    public interface IDatabaseRegistryTable
    {
        IEnumerable<DatabaseRegistryEntry> GetByKeyStart(IDatabaseQueryable queryable, string keyStart);
        Task DeleteAsync(IDatabaseQueryable queryable, string key, long timestamp, CancellationToken cancellationToken);
    }

    public class DatabaseRegistryTable : IDatabaseRegistryTable
    {
        public IEnumerable<DatabaseRegistryEntry> GetByKeyStart(IDatabaseQueryable queryable, string keyStart) =>
            queryable.QueryAsync("select Key, Timestamp from DatabaseRegistry where substr(Key, 1, length(@KeyStart)) = @KeyStart",
                    new[] { DbQueryParameter.Create("KeyStart", keyStart) }, CancellationToken.None).Result
                .Select(r => new DatabaseRegistryEntry { Key = (string)r[0], Timestamp = Convert.ToInt64(r[1]) }).ToList();

        public Task DeleteAsync(IDatabaseQueryable queryable, string key, long timestamp, CancellationToken cancellationToken) =>
            queryable.ExecuteNonQueryAsync("delete from DatabaseRegistry where Key = @Key and Timestamp = @Timestamp",
                new[] { DbQueryParameter.Create("Key", key), DbQueryParameter.Create("Timestamp", timestamp) }, cancellationToken);
    }
}

namespace Oblatix.CyveTor.Shared.DatabaseInitialization.Sql
{
    using Oblatix.CyveTor.Shared.DatabaseRegistry;

    public interface ISqlDatabaseVersionUpdater
    {
        Version Version { get; }
        void Update(IDatabaseQueryable queryable, IDatabaseRegistryTable registryTable);
    }

    /// <summary>Runs its script, then its second script, then its action.</summary>
    public class SqlScriptDatabaseVersionUpdater : ISqlDatabaseVersionUpdater
    {
        private readonly string _script;
        private readonly string _postScript;
        private readonly Action<IDatabaseQueryable, IDatabaseRegistryTable> _afterUpdate;

        public SqlScriptDatabaseVersionUpdater(Version version, string script, string postScript = null,
            Action<IDatabaseQueryable, IDatabaseRegistryTable> afterUpdate = null)
        {
            Version = version;
            _script = script;
            _postScript = postScript;
            _afterUpdate = afterUpdate;
        }

        public Version Version { get; }

        public void Update(IDatabaseQueryable queryable, IDatabaseRegistryTable registryTable)
        {
            // Blank scripts are skipped. Wait rethrows a failed script's error wrapped in an
            // AggregateException, and the action then does not run.
            foreach (var script in new[] { _script, _postScript }.Where(s => !string.IsNullOrWhiteSpace(s)))
                queryable.ExecuteNonQueryAsync(script, null, CancellationToken.None).Wait();
            _afterUpdate?.Invoke(queryable, registryTable);
        }
    }

    /// <summary>The updaters of one database on one connection.</summary>
    public record DatabaseUpdaterRegistration(Func<IComponentContext, SqlConnectionInfo> GetConnectionInfo, string Name, ISqlDatabaseVersionUpdater[] Updaters);

    public static class DatabaseUpdaterExtensions
    {
        public static void RegisterDatabaseUpdater(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> getConnectionInfo,
            string name, ISqlDatabaseVersionUpdater[] updaters) =>
            builder.RegisterInstance(new DatabaseUpdaterRegistration(getConnectionInfo, name, updaters));

        /// <summary>
        /// Brings every registered database up to its last version: on each connection, the updaters newer than the
        /// version recorded for that database run in version order, and the version reached is recorded.
        /// </summary>
        public static void RunDatabaseUpdaters(this IComponentContext context)
        {
            var registryTable = context.Resolve<IDatabaseRegistryTable>();
            foreach (var registration in context.Resolve<IEnumerable<DatabaseUpdaterRegistration>>())
            {
                using var queryable = new SqliteQueryable(registration.GetConnectionInfo(context));
                queryable.ExecuteNonQueryAsync("create table if not exists DatabaseVersion (Name text primary key, Version text not null)", null, CancellationToken.None).Wait();
                var recorded = queryable.ExecuteScalarAsync("select Version from DatabaseVersion where Name = @Name",
                    new[] { DbQueryParameter.Create("Name", registration.Name) }, CancellationToken.None).Result;
                // With no recorded row the version is 0.0, so every updater runs. With "1.2"
                // recorded and updaters 1.0, 1.2 and 1.3, only 1.3 runs.
                var version = recorded is string text ? Version.Parse(text) : new Version(0, 0);
                foreach (var updater in registration.Updaters.Where(u => u.Version > version).OrderBy(u => u.Version))
                {
                    updater.Update(queryable, registryTable);
                    // The version is recorded after each updater, not once at the end. If a later
                    // updater fails, the next run starts after the last one that finished, since
                    // no transaction spans an updater and its record.
                    queryable.ExecuteNonQueryAsync("insert or replace into DatabaseVersion (Name, Version) values (@Name, @Version)",
                        new[] { DbQueryParameter.Create("Name", registration.Name), DbQueryParameter.Create("Version", updater.Version.ToString()) },
                        CancellationToken.None).Wait();
                }
            }
        }
    }
}
