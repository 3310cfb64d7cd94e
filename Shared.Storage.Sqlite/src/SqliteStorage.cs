/*
 * Connects the storage core to SQLite. A factory builds connection strings, and an extension turns
 * a file name in the data folder into connection info. The database provider opens queryables, and
 * RegisterSqliteStorage adds these services to an Autofac container as single instances.
 */
using System.IO;
using Autofac;
using Microsoft.Data.Sqlite;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Shared.Storage.Sqlite.DocumentDb;

namespace Shared.Storage.Sqlite
{
    public interface ISqliteConnectionStringFactory
    {
        string CreateConnectionString(string filePath, string password);
    }

    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        public string CreateConnectionString(string filePath, string password)
        {
            // ReadWriteCreate opens the file for writing and creates it when it is absent.
            var builder = new SqliteConnectionStringBuilder { DataSource = filePath, Mode = SqliteOpenMode.ReadWriteCreate };
            // A null or empty password leaves the Password keyword out entirely.
            if (!string.IsNullOrEmpty(password))
                builder.Password = password;
            return builder.ToString();
        }
    }

    /// <summary>The engine's part of the core: SQLite connections.</summary>
    public class SqliteSqlDatabaseProvider : ISqlDatabaseProvider
    {
        /// <summary>
        /// Every call returns a new queryable for the given connection info.
        /// </summary>
        public IDatabaseQueryable Open(SqlConnectionInfo connectionInfo) => new SqliteQueryable(connectionInfo);
    }

    public static class SqliteStorageExtensions
    {
        /// <summary>A SQLite connection to the file in the data folder, with the password when one is given.</summary>
        public static SqlConnectionInfo GetSqliteConnectionString(this IGlobalAppSettingsSnapshot appSettingsSnapshot,
            ISqliteConnectionStringFactory connectionStringFactory, DatabaseTypes databaseType, string fileName, string password)
        {
            var dataDir = appSettingsSnapshot.DataDir();
            // This does nothing when the folder already exists; creating it first lets the
            // database file be created inside it.
            Directory.CreateDirectory(dataDir);
            return new SqlConnectionInfo(databaseType, connectionStringFactory.CreateConnectionString(Path.Combine(dataDir, fileName), password));
        }

        /// <summary>The SQLite engine's services, once per container.</summary>
        public static void RegisterSqliteStorage(this ContainerBuilder builder)
        {
            // IfNotRegistered keeps any earlier registration of the same service, so a host can
            // put in its own, and calling this method twice adds nothing.
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>().IfNotRegistered(typeof(ISqliteConnectionStringFactory)).SingleInstance();
            builder.RegisterType<SqliteSqlDatabaseProvider>().AsSelf().IfNotRegistered(typeof(SqliteSqlDatabaseProvider)).SingleInstance();
            builder.RegisterType<SqliteDocumentDatabaseProvider>().AsSelf().IfNotRegistered(typeof(SqliteDocumentDatabaseProvider)).SingleInstance();
            builder.RegisterType<SqliteDocumentDatabaseConnectionInfoProvider>().As<ISqlDocumentDatabaseConnectionInfoProvider>()
                .IfNotRegistered(typeof(ISqlDocumentDatabaseConnectionInfoProvider)).SingleInstance();
        }
    }
}
