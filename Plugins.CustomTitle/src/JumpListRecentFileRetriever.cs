/*
 * Looks up a file path in the user's automatic jump lists by the name that a window title shows,
 * and keeps the parsed jump lists and a per-window attempt count between calls. Each lookup runs
 * under one lock: it refreshes changed jump-list files, scans their entries for the first path
 * found whose file name matches, and bumps the count for that process and title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JumpList.Automatic;
using Oblatix.CyveTor.Shared.Logging;

namespace Plugins.CustomTitle;

/// <summary>
/// Finds the full path of a recent file in the user's automatic jump lists by the file name shown in a window title.
/// </summary>
public class JumpListRecentFileRetriever
{
    private const int MaxAttempts = 3;

    private readonly object lockObject = new object();
    private readonly Dictionary<string, AutomaticDestinationWithTimestamp> jumpLists = new();
    /// <summary>
    /// Entries are never removed, so a title that has passed the limit keeps reporting it.
    /// </summary>
    private readonly Dictionary<(int processId, string titlePart), int> attempts = new();

    public bool IsEnabled { get; private set; }

    public void SetIsEnabled(bool isEnabled)
    {
        IsEnabled = isEnabled;
    }

    /// <returns>The recent file's path, or null; and whether the retriever has stopped retrying for this title.</returns>
    public (string path, bool jumpListFileRetryIsExceded) GetRecentFilePathDocument(string titlePart, int processId)
    {
        lock (lockObject)
        {
            var path = GetJumpLists()
                .SelectMany(d => d.AutomaticDestination.DestListEntries)
                .Select(e => e.Path)
                .FirstOrDefault(p => IsFileNamed(p, titlePart));

            var key = (processId, titlePart);
            attempts[key] = attempts.GetValueOrDefault(key) + 1;
            // The flag is true on a match, or from the third failed try on: with no match, three
            // calls return false, false, then true.
            return (path, path != null || attempts[key] >= MaxAttempts);
        }
    }

    private static bool IsFileNamed(string path, string name)
    {
        var fileName = path?.Split('\\', '/').Last();
        // Matches with or without the extension, ignoring case: for C:\Docs\Plan.pdf, both
        // Plan.pdf and plan match.
        return string.Equals(fileName, name, StringComparison.OrdinalIgnoreCase)
               || string.Equals(Path.GetFileNameWithoutExtension(fileName), name, StringComparison.OrdinalIgnoreCase);
    }

    private IEnumerable<AutomaticDestinationWithTimestamp> GetJumpLists()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        if (!Directory.Exists(folder))
            return Array.Empty<AutomaticDestinationWithTimestamp>();

        foreach (var file in Directory.GetFiles(folder, "*.automaticDestinations-ms"))
        {
            var timestamp = File.GetLastWriteTimeUtc(file);
            // Only files whose last write time changed are parsed again. A file that fails to
            // parse is logged and keeps any earlier parsed copy.
            if (jumpLists.TryGetValue(file, out var cached) && cached.Timestamp == timestamp)
                continue;

            try
            {
                jumpLists[file] = new AutomaticDestinationWithTimestamp(new AutomaticDestination(File.ReadAllBytes(file), file), timestamp);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        return jumpLists.Values;
    }
}
