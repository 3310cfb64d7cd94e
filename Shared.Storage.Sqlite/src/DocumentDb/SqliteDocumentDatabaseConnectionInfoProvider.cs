/*
 * Supplies SQLite connection info for the Core database file CyveTorCore.db, built from the app
 * settings snapshot and a connection string factory.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Shared.Storage.Sqlite.DocumentDb
{
    public class SqliteDocumentDatabaseConnectionInfoProvider : ISqlDocumentDatabaseConnectionInfoProvider
    {
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
        private readonly ISqliteConnectionStringFactory _connectionStringFactory;

        public SqlConnectionInfo ConnectionInfo { get; }

        public SqliteDocumentDatabaseConnectionInfoProvider(
            IGlobalAppSettingsSnapshot appSettingsSnapshot,
            ISqliteConnectionStringFactory connectionStringFactory)
        {
            _appSettingsSnapshot = appSettingsSnapshot;
            _connectionStringFactory = connectionStringFactory;

            // Computed once here with no password, so this property does not change if the
            // settings snapshot later does.
            ConnectionInfo = appSettingsSnapshot.GetSqliteConnectionString(_connectionStringFactory,
                DatabaseTypes.Core, "CyveTorCore.db", null);
        }

        public SqlConnectionInfo ConnectionInfoWithPassword(string password)
        {
            // Not cached: each call goes back to the settings snapshot with the given password,
            // using the same database type and file name as ConnectionInfo.
            return _appSettingsSnapshot.GetSqliteConnectionString(_connectionStringFactory,
                DatabaseTypes.Core, "CyveTorCore.db", password);
        }
    }
}
