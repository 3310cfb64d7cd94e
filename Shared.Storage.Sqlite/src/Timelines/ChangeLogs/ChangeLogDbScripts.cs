/*
 * Loads the four change-log index table scripts from embedded resources as read-only strings.
 */
using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Sqlite.Timelines.ChangeLogs
{
    /// <summary>The change-log index tables' scripts; the core puts the table's name for {tableName}.</summary>
    public static class ChangeLogDbScripts
    {
        /// <summary>
        /// Each script is read once, when the class initializes, and the placeholder stays in the
        /// stored text.
        /// </summary>
        public static readonly string CreateEntityKeyIndexTable = ResourceHelper.GetStringResource("Timelines.ChangeLogs.Scripts.CreateEntityKeyIndexTable.sql");
        public static readonly string CreateEntityChangeByEntityIdIndexTable = ResourceHelper.GetStringResource("Timelines.ChangeLogs.Scripts.CreateEntityChangeByEntityIdIndexTable.sql");
        public static readonly string CreateEntityChangeByEntityTypeAndIdIndexTable = ResourceHelper.GetStringResource("Timelines.ChangeLogs.Scripts.CreateEntityChangeByEntityTypeAndIdIndexTable.sql");
        public static readonly string CreateEntityReferenceCountIndexTable = ResourceHelper.GetStringResource("Timelines.ChangeLogs.Scripts.CreateEntityReferenceCountIndexTable.sql");
    }
}
