/*
 * Checks the SQLite storage layer that PluginHost.Storage builds into a folder under the test
 * root. One lazily built container is shared by every test. Each test opens a queryable on its
 * provider's database, runs the SQL that provider generates against rows it inserts itself, and
 * compares the rows or affected counts returned. The tables those statements use already exist
 * when a test opens a database. The tests cover service registration and version rows, named
 * sequences, screenshot report queries, change log index tables, activity report updater scripts,
 * and a core database opened with a password.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Autofac.Core;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql.Timelines.Indexes;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.Sql;
using Oblatix.CyveTor.Shared.Screenshots.Reporting;
using Oblatix.CyveTor.Shared.Time;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters;
using Shared.Storage.Sqlite.Sequences;
using Xunit;

namespace Plugins.Tests;

public class StorageTests
{
    private static readonly string Folder = Path.Combine(TestHost.Root, "storage");
    /// <summary>
    /// Built on first use and shared by every test in the class, so rows one test writes may still
    /// be there for another.
    /// </summary>
    private static readonly Lazy<IContainer> Container = new(() => PluginHost.Storage.Build(Folder));

    /// <summary>
    /// Resolves the provider from the shared container and wraps its connection info. Callers
    /// dispose the result with using.
    /// </summary>
    private static SqliteQueryable Open<TProvider>(Func<TProvider, SqlConnectionInfo> connection) => new(connection(Container.Value.Resolve<TProvider>()));

    /// <summary>
    /// Blocks on the async query and returns each row as an array of column values. Each (name,
    /// value) pair becomes one query parameter.
    /// </summary>
    private static object[][] Query(IDatabaseQueryable db, string sql, params (string, object)[] parameters) =>
        db.QueryAsync(sql, parameters.Select(p => DbQueryParameter.Create(p.Item1, p.Item2)).ToArray(), CancellationToken.None).Result.ToArray();

    /// <summary>
    /// Blocks on the statement and returns the affected-row count the engine reports.
    /// </summary>
    private static int Execute(IDatabaseQueryable db, string sql, params (string, object)[] parameters) =>
        db.ExecuteNonQueryAsync(sql, parameters.Select(p => DbQueryParameter.Create(p.Item1, p.Item2)).ToArray(), CancellationToken.None).Result;

    [Fact]
    public void ProvidersRegisterResolvableServicesAndUpgradeTheDatabasesOnce()
    {
        // Every typed service in the registry must resolve to a non-null instance.
        var services = Container.Value.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>().ToList();
        Assert.All(services, s => Assert.NotNull(Container.Value.Resolve(s.ServiceType)));

        // Building a second container on the same folder must add no version rows, so each
        // database name appears once in the lists below.
        using var second = PluginHost.Storage.Build(Folder);
        using var reports = Open<ISqlActivityReportDatabaseProvider>(p => p.ConnectionInfo);
        using var core = Open<ISqlDocumentDatabaseConnectionInfoProvider>(p => p.ConnectionInfo);
        Assert.Equal(new[] { "ActivityReport 2.6.0.0", "DocumentDb 1.0.4.0", "ScreenshotReport 1.0.0.0", "Sequence 1.0.0.0" },
            Query(reports, "select Name || ' ' || Version from DatabaseVersion order by Name").Select(r => (string)r[0]));
        Assert.Equal(new[] { "DocumentDb 1.0.4.0", "Sequence 1.0.0.0" },
            Query(core, "select Name || ' ' || Version from DatabaseVersion order by Name").Select(r => (string)r[0]));
        Assert.True(File.Exists(Path.Combine(Folder, "CyveTorReports.db")) && File.Exists(Path.Combine(Folder, "CyveTorCore.db")));
    }

    [Fact]
    public void SequencesCountSetAndDelete()
    {
        using var core = Open<ISqlDocumentDatabaseConnectionInfoProvider>(p => p.ConnectionInfo);
        var sequence = Container.Value.Resolve<SqliteSequence>();
        var none = CancellationToken.None;

        // Each next-value call reserves a block. Asking for 5 returns 1 and takes 1 to 5. Asking
        // for 10 then returns 6 and takes 6 to 15, so the current value is 15.
        Assert.Equal(1, sequence.GetNextValueAsync(core, "Orders", 5, true, none).Result);
        Assert.Equal(6, sequence.GetNextValueAsync(core, "Orders", 10, true, none).Result);
        Assert.Equal(15, sequence.GetCurrentValueAsync(core, "Orders", none).Result);
        // Setting a value overwrites Orders and creates Invoices, which did not exist yet.
        sequence.SetCurrentValueAsync(core, "Orders", 100, true, none).Wait();
        sequence.SetCurrentValueAsync(core, "Invoices", 7, true, none).Wait();
        Assert.Equal((100, 7), (sequence.GetCurrentValueAsync(core, "Orders", none).Result, sequence.GetCurrentValueAsync(core, "Invoices", none).Result));
        // Delete reports whether a row was removed, so the second call returns false and the
        // current value reads as null.
        Assert.True(sequence.DeleteAsync(core, "Orders", none).Result);
        Assert.False(sequence.DeleteAsync(core, "Orders", none).Result);
        Assert.Null(sequence.GetCurrentValueAsync(core, "Orders", none).Result);
    }

    [Fact]
    public void ScreenshotReportQueriesRunOnTheSchema()
    {
        var provider = Container.Value.Resolve<ISqlScreenshotReportDatabaseProvider>();
        using var db = Open<ISqlScreenshotReportDatabaseProvider>(p => p.ConnectionInfo);
        // Only report 1 gets a Report row, so report 2's screenshot has none.
        Execute(db, "insert into Report (ReportId, Key) values (@R, @K)", ("R", 1), ("K", "r1"));
        // Report 1 gets sequences 1 to 3 at 09:00, 10:00 and 11:00, and report 2 gets one at
        // 09:00. Every row has file size 100 and thumbnail size 10.
        foreach (var (report, sequence, time) in new[] { (1, 1, "2026-12-18 09:00:00"), (1, 2, "2026-12-18 10:00:00"), (1, 3, "2026-12-18 11:00:00"), (2, 1, "2026-12-18 09:00:00") })
            Execute(db, $"insert into {provider.ScreenshotTable.Name} (ReportId, Sequence, LocalTime, UtcTime, FileSize, ThumbnailFileSize) values (@R, @S, @T, @T, 100, 10)",
                ("R", report), ("S", sequence), ("T", time));
        // The SQL builder receives from and to, but the values actually bound are the FromTime and
        // ToTime parameters passed with each query.
        var from = new DateTimeSeconds(new DateTime(2026, 12, 18, 9, 30, 0));
        var to = new DateTimeSeconds(new DateTime(2026, 12, 18, 11, 0, 0));
        // Every query run through this helper is bound to ReportId 1 and returns its first column
        // as integers.
        int[] Sequences(string sql, params (string, object)[] p) => Query(db, sql, p.Append(("ReportId", 1)).ToArray()).Select(r => Convert.ToInt32(r[0])).ToArray();

        // With no bounds, report 1's three screenshots come back and report 2's does not.
        Assert.Equal(3, Sequences(provider.GetScreenshotsSql(null, null, null)).Length);
        // The range 09:30 to 11:00 gives 2 and 3, so the 11:00 bound is inclusive.
        Assert.Equal(new[] { 2, 3 }, Sequences(provider.GetScreenshotsSql(from, to, GetScreenshotsOrderDirection.Ascending), ("FromTime", "2026-12-18 09:30:00"), ("ToTime", "2026-12-18 11:00:00")));
        Assert.Equal(new[] { 3, 2, 1 }, Sequences(provider.GetScreenshotsSql(null, to, GetScreenshotsOrderDirection.Descending), ("ToTime", "2026-12-18 11:00:00")));
        // The ids are used once to build the SQL and passed again as bound values.
        var ids = new[] { DbQueryParameter.Create("S1", 1), DbQueryParameter.Create("S3", 3) };
        Assert.Equal(new[] { 1, 3 }, Sequences(provider.GetScreenshotsByIdsSql(ids), ("S1", 1), ("S3", 3)).OrderBy(s => s));
        // Report 1's size is the sum of file and thumbnail sizes: 3 × (100 + 10) = 330.
        Assert.Equal(330L, Query(db, provider.GetEnvironmentSizeSql(), ("ReportId", 1))[0][0]);
        Assert.Equal(2, Execute(db, provider.DeleteScreenshotsSql(ids), ("ReportId", 1), ("S1", 1), ("S3", 3)));
        // One row is removed, and report 1's sequence 2 remains.
        Assert.Equal(1, Execute(db, provider.CollectScreenshotGarbageSql(), ("BatchSize", 10)));
        Assert.Equal(new[] { 2 }, Sequences(provider.GetScreenshotsSql(null, null, null)));
    }

    [Fact]
    public void ChangeLogIndexQueriesRunOnTheirTables()
    {
        var index = Container.Value.Resolve<ISqlChangeLogIndexDatabaseProvider>();
        using var db = Open<ISqlChangeLogIndexDatabaseProvider>(p => p.ConnectionInfo);
        // Creates one index table of a given kind for timeline-1. The index provider makes the
        // name, which replaces the {tableName} placeholder in that kind's script.
        string Table<T>(T provider, string name) where T : ISqlChangeLogIndexTableProvider
        {
            var table = index.GetChangeLogIndexTableName("timeline-1", name);
            Execute(db, provider.CreateIndexTableSqlScript().Replace("{tableName}", table));
            return table;
        }

        var keys = Container.Value.Resolve<ISqlChangeLogEntityKeyIndexDatabaseProvider>();
        var keyTable = Table(keys, "EntityKey");
        Execute(db, keys.CreateEntitySql(keyTable), ("EntityType", "Task"), ("EntityKeyHash", 42), ("CurrentChangeSequence", 3), ("EntityId", "e1"));
        // The entity id is the second column of the row found by type and key hash.
        Assert.Equal("e1", Query(db, keys.GetSql(keyTable), ("EntityType", "Task"), ("EntityKeyHash", 42))[0][1]);
        Assert.Single(Query(db, index.ChangeLogIndexRowsExistSql("timeline-1", "EntityKey")));
        // Deleting up to change sequence 2 removes nothing, because the entity's current sequence
        // is 3.
        Assert.Equal(0, Execute(db, keys.DeleteEntitiesSql(keyTable), ("ToChangeSequence", 2)));
        Assert.Equal(1, Execute(db, keys.DeleteEntitySql(keyTable), ("EntityType", "Task"), ("EntityKeyHash", 42)));

        var byId = Container.Value.Resolve<ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider>();
        var byIdTable = Table(byId, "ById");
        // Two writes for the same id leave a single row holding the later sequence.
        Execute(db, byId.CreateOrUpdateEntitySql(byIdTable), ("EntityId", "e1"), ("CurrentChangeSequence", 1), ("CurrentChangeType", 0));
        Execute(db, byId.CreateOrUpdateEntitySql(byIdTable), ("EntityId", "e1"), ("CurrentChangeSequence", 2), ("CurrentChangeType", 1));
        // This provider takes parameter names with "@", while the reference count provider below
        // takes them bare.
        Assert.Equal(2L, Query(db, byId.GetEntriesSql(byIdTable, new[] { "@E1" }), ("E1", "e1")).Single()[1]);

        var byType = Container.Value.Resolve<ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider>();
        var byTypeTable = Table(byType, "ByType");
        Execute(db, byType.CreateEntitySql(byTypeTable), ("EntityId", "e2"), ("EntityType", "Task"), ("CurrentChangeSequence", 1), ("CurrentChangeType", 0), ("BaseState", "{}"));
        Execute(db, byType.UpdateEntitySql(byTypeTable), ("EntityId", "e2"), ("CurrentChangeSequence", 5), ("CurrentChangeType", 1));
        // FromEntityId "e" and MaxCount 10 select e2, which shows sequence 5 after the update.
        Assert.Equal(5L, Query(db, byType.GetEntitiesSql(byTypeTable), ("EntityType", "Task"), ("FromEntityId", "e"), ("MaxCount", 10)).Single()[1]);
        Assert.Single(Query(db, byType.GetEntityIdsSql(byTypeTable, new[] { "@E2" }), ("E2", "e2")));

        var counts = Container.Value.Resolve<ISqlChangeLogEntityReferenceCountIndexDatabaseProvider>();
        var countTable = Table(counts, "Count");
        Execute(db, counts.CreateEntitySql(countTable), ("EntityId", "e3"), ("ReferenceCount", 1));
        Execute(db, counts.UpdateEntitySql(countTable), ("EntityId", "e3"), ("ReferenceCount", 4));
        Assert.Equal(4L, Query(db, counts.GetEntitiesSql(countTable, new[] { "E3" }), ("E3", "e3")).Single()[1]);
        Assert.Equal(1, Execute(db, counts.DeleteEntitiesSql(countTable, new[] { "E3" }), ("E3", "e3")));

        // The table listing returns the four tables created above, and three remain after one is
        // dropped.
        Assert.Equal(new[] { byIdTable, byTypeTable, countTable, keyTable }.OrderBy(t => t), Query(db, index.GetChangeLogIndexTablesSql()).Select(r => (string)r[0]).OrderBy(t => t));
        Execute(db, index.DeleteTableSql(keyTable));
        Assert.Equal(3, Query(db, index.GetChangeLogIndexTablesSql()).Length);
    }

    /// <summary>
    /// Exposes the protected GetActivitySql for a query with the given active filter and order.
    /// </summary>
    private class Updater_2_5() : SqliteActivityReportDbVersionUpdater_2_5_0_0("")
    {
        public string Activity(bool onlyActive, ActivityOrder order) => GetActivitySql(new ActivityQuery { OnlyActive = onlyActive, Order = order });
    }

    [Fact]
    public void ActivityReportUpdatersQueriesRunOnTheSchema()
    {
        using var db = Open<ISqlActivityReportDatabaseProvider>(p => p.ConnectionInfo);
        foreach (var (id, key) in new[] { (1, "a"), (2, "b") })
            Execute(db, "insert into Ar_CommonGroup (CommonId, Key) values (@I, @K)", ("I", id), ("K", key));
        // Activity 1 is active from 09:00 to 12:00 and activity 2 inactive from 08:00 to 08:30,
        // both in report 1, with the UTC columns left empty.
        foreach (var (id, start, end, active) in new[] { (1, "2026-12-18 09:00:00", "2026-12-18 12:00:00", 1), (2, "2026-12-18 08:00:00", "2026-12-18 08:30:00", 0) })
            Execute(db, "insert into Ar_Activity (ReportId, ActivityId, StartLocalTime, StartUtcTime, EndLocalTime, EndUtcTime, IsActive) " +
                        "values (@R, @I, @S, '', @E, '', @A)", ("R", 1), ("I", id), ("S", start), ("E", end), ("A", active));

        // Reading after LastCommonId 1 returns only group 2, key "b".
        Assert.Equal("b", Query(db, new SqliteActivityReportDbVersionUpdater_2_1_0_0("").CreateGetScript(10, "Ar_CommonGroup"), ("LastCommonId", 1)).Single()[1]);
        var v23 = new SqliteActivityReportDbVersionUpdater_2_3_0_0("");
        Assert.Empty(Query(db, v23.CreateGetScript(10), ("ReportId", 1), ("LastGroupId", 0)));
        Execute(db, v23.PatchUpperKeyScript);
        var v24 = new SqliteActivityReportDbVersionUpdater_2_4_0_0("");
        Assert.Equal(1L, Query(db, v24.CreateGetScript(10), ("ReportId", 1), ("LastActivityId", 0)).Single()[2]);
        Execute(db, v24.DeleteTableContentsScript);
        // After the table contents are deleted, the insert script adds two rows.
        Assert.Equal(2, Execute(db, v24.CreateGetInsertAllSingleHourActivitiesScript));

        var v25 = new Updater_2_5();
        // The unfiltered query ordered by start yields a single row with id 2. With only active
        // activities, and with the end order, it yields id 1.
        Assert.Equal(2L, Query(db, v25.Activity(false, ActivityOrder.StartAt), ("ReportId", 1)).Single()[0]);
        Assert.Equal(1L, Query(db, v25.Activity(true, ActivityOrder.StartAt), ("ReportId", 1)).Single()[0]);
        Assert.Equal(1L, Query(db, v25.Activity(false, ActivityOrder.EndAt), ("ReportId", 1)).Single()[0]);
        // An ActivityOrder value outside the defined ones throws while the SQL is being built.
        Assert.Throws<ArgumentOutOfRangeException>(() => v25.Activity(false, (ActivityOrder)7));
    }

    [Fact]
    public void CoreDatabaseWithPasswordOpensOnlyWithIt()
    {
        var folder = Path.Combine(TestHost.Root, "storage-encrypted");
        // Built by hand on a separate folder, so the password-protected file stays apart from the
        // shared databases.
        var core = new SqliteDocumentDatabaseConnectionInfoProvider(new GlobalAppSettings(folder).GetSnapshot(), Container.Value.Resolve<ISqliteConnectionStringFactory>());
        var engine = Container.Value.Resolve<SqliteSqlDatabaseProvider>();

        // Each block opens and disposes its own connection, so the second block reads back from
        // the file.
        using (var db = (SqliteQueryable)engine.Open(core.ConnectionInfoWithPassword("s3cret")))
            Execute(db, "create table Secret (Value text); insert into Secret (Value) values (@V)", ("V", "kept"));
        using (var db = (SqliteQueryable)engine.Open(core.ConnectionInfoWithPassword("s3cret")))
            Assert.Equal("kept", Query(db, "select Value from Secret").Single()[0]);
        Assert.True(File.Exists(Path.Combine(folder, "CyveTorCore.db")));
        // Opening without the password does not fail. The first query does, with the engine's "not
        // a database" error in the inner exception.
        using (var db = (SqliteQueryable)engine.Open(core.ConnectionInfo))
            Assert.Contains("not a database", Assert.ThrowsAny<Exception>(() => Query(db, "select Value from Secret")).InnerException.Message);
    }
}
