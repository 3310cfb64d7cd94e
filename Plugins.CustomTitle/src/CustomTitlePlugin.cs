/*
 * Sets up the local custom-title rules file when the plugin is built, and keeps the jump-list
 * retriever's enabled flag matched to the EnableCustomTitles setting. The constructor first
 * migrates an older XML rules file from the data directory. It then writes default rules if no
 * local file exists, and only after that subscribes to settings and applies the current snapshot.
 * File errors in both setup steps are logged rather than thrown, so construction still completes.
 * Disposal releases the settings subscription and the title retriever.
 */
using System;
using System.IO;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Plugins;

namespace Plugins.CustomTitle;

[Plugin]
public class CustomTitlePlugin : IDisposable
{
    public const string KRulesFileName = "CustomTitleRules.txt";
    public const string KCommonRulesFileName = "CommonCustomTitleRules.txt";
    public const string KDocumentType = "Custom title";

    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;

    private readonly CustomTitleRetreiver _customTitleRetreiver;

    private readonly IDisposable _cleanup;

    public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever,
        CustomTitleRetreiver customTitleRetreiver)
    {
        _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        _customTitleRetreiver = customTitleRetreiver;
        var settings = appSettings.GetSnapshot();
        MigrateOldFile(Path.Combine(settings.DataDir(), "CustomTitle.xml"), _customTitleRetreiver.GetLocalRulesFilePath());
        // Runs after migration so that a moved old file is kept instead of being replaced by the
        // defaults.
        CreateDefaultFileIfMissing(_customTitleRetreiver.GetLocalRulesFilePath());
        _cleanup = appSettings.SafeSubscribe(UpdateAppSettings);
        // Applies the snapshot read above, so the enabled flag is set at startup as well as on
        // later changes.
        UpdateAppSettings(settings);
    }

    private void UpdateAppSettings(IGlobalAppSettingsSnapshot settings)
    {
        var enabled = settings.Get<bool?>("EnableCustomTitles");
        // A missing setting reads as null and yields false, so custom titles stay off unless the
        // setting is true.
        _jumpListRecentFileRetriever.SetIsEnabled(enabled.GetValueOrDefault());
    }

    /// <summary>
    /// Checks run in this order: an old file equal to the defaults is simply deleted; otherwise it
    /// moves to the new path if nothing is there, or replaces a new file only while that file still
    /// holds the defaults, so edited new rules are kept and the old file is left in place.
    /// </summary>
    private void MigrateOldFile(string oldFilePath, string newFilePath)
    {
        try
        {
            if (!File.Exists(oldFilePath))
                return;

            var oldFile = File.ReadAllText(oldFilePath);
            if (oldFile == Resource.DefaultRulesContent)
            {
                File.Delete(oldFilePath);
                return;
            }

            if (!File.Exists(newFilePath))
            {
                EnsureDirectoryExists(newFilePath);
                File.Move(oldFilePath, newFilePath);
                return;
            }

            if (File.ReadAllText(newFilePath) != Resource.DefaultRulesContent)
                return;

            // File.Move throws when the destination exists, so the default new file is deleted
            // first.
            File.Delete(newFilePath);
            File.Move(oldFilePath, newFilePath);
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
        }
    }

    private void CreateDefaultFileIfMissing(string localRulesFilePath)
    {
        try
        {
            if (File.Exists(localRulesFilePath))
                return;

            EnsureDirectoryExists(localRulesFilePath);
            File.WriteAllText(localRulesFilePath, Resource.DefaultRulesContent);
            ApplicationLog.WriteInfo("Created custom title rules file {0}", localRulesFilePath);
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
        }
    }

    private static void EnsureDirectoryExists(string filePath)
    {
        var directory = Path.GetDirectoryName(filePath);
        // GetDirectoryName returns null for a root path, and then nothing is created.
        if (directory != null && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);
    }

    public void Dispose()
    {
        _cleanup.Dispose();
        _customTitleRetreiver.Dispose();
    }
}
