/*
 * Sets up the custom title plugin. On startup it moves a user's rules file from the app data
 * directory to the title retriever's local rules path. It then writes a rules template there if no
 * file exists. It keeps the jump-list retriever's enabled flag in step with app settings, both at
 * startup and on later setting changes. Dispose ends the settings subscription and disposes the
 * title retriever.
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
    private readonly CustomTitleRetreiver _customTitleRetreiver;
    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
    private readonly IDisposable _observerSubscription;

    public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
    {
        _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        var snapshot = appSettings.GetSnapshot();
        // Runs before CreateLocalRulesFile, so a migrated user file claims the new path first and
        // the template is written only if nothing was moved.
        MigrateLocalRulesFilesToNewLocation(snapshot, customTitleRetreiver.GetLocalRulesFilePath());
        _customTitleRetreiver = customTitleRetreiver;
        CreateLocalRulesFile(customTitleRetreiver.GetLocalRulesFilePath());
        ToggleJumpListRecentFileRetrieverEnabledState(snapshot);
        // The same handler runs once above with the current snapshot and then on each settings
        // change.
        _observerSubscription = appSettings.SafeSubscribe(ToggleJumpListRecentFileRetrieverEnabledState);
    }

    private void ToggleJumpListRecentFileRetrieverEnabledState(IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing or null setting counts as disabled.
        var isEnabled = snapshot.Get<bool?>("JumpList-IsEnabled") ?? false;
        _jumpListRecentFileRetriever.SetIsEnabled(isEnabled);
    }

    private void MigrateLocalRulesFilesToNewLocation(IGlobalAppSettingsSnapshot snapshot, string localRulesFilePath)
    {
        try
        {
            var oldFilePath = Path.Combine(snapshot.DataDir(), "RecentFileCache.rules");
            if (!File.Exists(oldFilePath))
            {
                return;
            }
            // An old file identical to the template holds no user edits, so it is deleted instead
            // of moved.
            if (File.ReadAllText(oldFilePath) == Resource.RulesTemplate)
            {
                File.Delete(oldFilePath);
                return;
            }
            if (!File.Exists(localRulesFilePath))
            {
                CreateDirectoryIfNotExists(localRulesFilePath);
                File.Move(oldFilePath, localRulesFilePath);
                return;
            }
            // An existing file at the new path is replaced only while it still matches the
            // template. If both files differ from it, the old file is left in place.
            if (File.ReadAllText(localRulesFilePath) == Resource.RulesTemplate)
            {
                File.Delete(localRulesFilePath);
                File.Move(oldFilePath, localRulesFilePath);
            }
        }
        catch (Exception error)
        {
            // Failures are logged and swallowed so plugin construction continues.
            ApplicationLog.WriteError(error);
        }
    }

    private void CreateLocalRulesFile(string localRulesFilePath)
    {
        try
        {
            if (!File.Exists(localRulesFilePath))
            {
                CreateDirectoryIfNotExists(localRulesFilePath);
                File.WriteAllText(localRulesFilePath, Resource.RulesTemplate);
                ApplicationLog.WriteInfo("Using existing local rules file: {0}", localRulesFilePath);
            }
        }
        catch (Exception error)
        {
            ApplicationLog.WriteError(error);
        }
    }

    private static void CreateDirectoryIfNotExists(string? localRulesFilePath)
    {
        // Null is treated as "nothing to create", which covers a root path and a null input.
        var directoryPath = Path.GetDirectoryName(localRulesFilePath);
        if (directoryPath == null || Directory.Exists(directoryPath))
        {
            return;
        }
        Directory.CreateDirectory(directoryPath);
    }

    public void Dispose()
    {
        _observerSubscription.Dispose();
        _customTitleRetreiver.Dispose();
    }
}
