/*
 * Keeps named integer counters in a Sequence table with Name and Value columns. Every statement
 * runs on the IDatabaseQueryable the caller passes in, so the caller's connection or transaction
 * decides what the work belongs to. Writes update first, and an update that touches no row means
 * the name is new, so an insert creates it. Any failure in the set and next-value methods is
 * rethrown as InvalidOperationException carrying the name and the number.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Sequences;

namespace Shared.Storage.Sqlite.Sequences
{
    public class SqliteSequence : ISqlSequence
    {
        /// <summary>
        /// Reads the stored Value for the name as a nullable int and leaves the counter unchanged.
        /// </summary>
        public async Task<int?> GetCurrentValueAsync(IDatabaseQueryable queryable, string name, CancellationToken cancellationToken)
        {
            return (await queryable.ExecuteScalarAsync("select Value From Sequence where Name = @Name",
                new[] { DbQueryParameter.Create("Name", name) }, cancellationToken).ConfigureAwait(false)).AsNullableInt32();
        }

        public async Task SetCurrentValueAsync(IDatabaseQueryable queryable, string name, int value, bool immediateCommit, CancellationToken cancellationToken)
        { 
            using(Profiler.Task("SqliteSequence.SetCurrentValue"))
            {
                try
                {
                    var queryParameters = new []
                    {
                        DbQueryParameter.Create("Name", name), DbQueryParameter.Create("Value", value)
                    };

                    // Zero affected rows means there is no row for this name yet, so one is
                    // inserted with the given value instead.
                    if (await queryable.ExecuteNonQueryAsync("update Sequence set Value = @Value where Name = @Name",
                        queryParameters, cancellationToken).ConfigureAwait(false) == 0)
                    {
                        await queryable.ExecuteNonQueryAsync(
                            "insert into Sequence(Name, Value) values(@Name, @Value)",
                            queryParameters, cancellationToken).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException($"Error updating sequence: {name}, {value}", e);
                }
            }
        }

        /// <summary>
        /// Reserves a block of incrementBy values and returns the first of them. Example: stored
        /// 10, incrementBy 5; the update stores 15, the read returns 15, and the result is 15 - 5 +
        /// 1 = 11, so the caller owns 11 to 15.
        /// </summary>
        public virtual async Task<int> GetNextValueAsync(IDatabaseQueryable queryable, string name, int incrementBy, bool immediateCommit, CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqliteSequence.GetNextValue"))
            {
                try
                {
                    if (await queryable.ExecuteNonQueryAsync("update Sequence set Value = Value + @IncrementBy where Name = @Name",
                            new[]
                            {
                                DbQueryParameter.Create("Name", name),
                                DbQueryParameter.Create("IncrementBy", incrementBy)
                            }, cancellationToken).ConfigureAwait(false) == 0)
                    {
                        // A new sequence is stored as incrementBy, so the reserved block is 1 to
                        // incrementBy.
                        await queryable.ExecuteNonQueryAsync(
                            "insert into Sequence(Name, Value) values(@Name, @Value)",
                            new[]
                            {
                                DbQueryParameter.Create("Name", name),
                                DbQueryParameter.Create("Value", incrementBy)
                            }, cancellationToken).ConfigureAwait(false);

                        return 1;
                    }

                    // The read comes after the update on the same queryable so that it sees the
                    // incremented value.
                    return ((await queryable.ExecuteScalarAsync("select Value from Sequence where Name = @Name",
                        new[] { DbQueryParameter.Create("Name", name) }, cancellationToken).ConfigureAwait(false)).AsInt32()) -
                           incrementBy + 1;
                }
                catch(Exception e)
                {
                    throw new InvalidOperationException($"Error updating sequence: {name}, {incrementBy}", e);
                }
            }
        }

        /// <summary>
        /// Deletes a sequence with given name.
        /// </summary>
        public async Task<bool> DeleteAsync(IDatabaseQueryable queryable, string name, CancellationToken cancellationToken)
        {
            // Returns true only when exactly one row was removed; a missing name gives false.
            return await queryable.ExecuteNonQueryAsync("delete from Sequence where Name = @Name",
                       new[] { DbQueryParameter.Create("Name", name) }, cancellationToken).ConfigureAwait(false) == 1;
        }
    }
}
