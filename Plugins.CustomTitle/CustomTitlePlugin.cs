using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.CustomTitle
{
    [Plugin]
    public class CustomTitlePlugin : IDisposable
    {
        private readonly CustomTitleRetreiver _customTitleRetreiver;
        private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        private readonly IDisposable _subscriptions;

        public CustomTitlePlugin(
            GlobalAppSettings appSettings,
            JumpListRecentFileRetriever jumpListRecentFileRetriever,
            CustomTitleRetreiver customTitleRetreiver)
        {
            this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            _customTitleRetreiver = customTitleRetreiver;
            var appSettingsSnapshot = appSettings.GetSnapshot();
            var appDataDir = Path.Combine(appSettingsSnapshot.DataDir(), "Plugins", "CustomTitle");
            // Migration has to run before the default file is created, or a fresh default at the
            // target would block moving user rules from the old location.
            MoveRulesFileIfNeeded(Path.Combine(appDataDir, "CustomTitle.Rules.csv"), _customTitleRetreiver.GetLocalRulesFilePath());
            CreateRulesFileIfMissing(_customTitleRetreiver.GetLocalRulesFilePath());
            // Subscribing before the initial call means a change arriving between the two calls is
            // not missed.
            _subscriptions = appSettings.SafeSubscribe(SettingsChanged);
            // Applies the current setting once, since the subscription only reports later changes.
            // A fresh snapshot, so a change since the one above is not undone.
            SettingsChanged(appSettings.GetSnapshot());
        }

        private void SettingsChanged(IGlobalAppSettingsSnapshot settings)
        {
            var enabled = settings.Get<bool?>(AppSettingsConstants.CustomTitleEnabled);
            // A missing setting counts as disabled.
            jumpListRecentFileRetriever.SetIsEnabled(enabled ?? false);
        }

        private void MoveRulesFileIfNeeded(string sourcePath, string targetPath)
        {
            try
            {
                if (!File.Exists(sourcePath))
                {
                    // There is no file on the original location.
                    // Nothing to do.

                    return;
                }

                // A source that still holds the shipped example rules carries no user edits, so it
                // is discarded instead of moved.
                if (File.ReadAllText(sourcePath) == Resource.DefaultRulesFileContent)
                {
                    // File contains default example rules.
                    // Just delete it.

                    File.Delete(sourcePath);
                    return;
                }

                // Existing user rules at the target always win; only a target holding the default
                // content is replaced by the source.
                if (File.Exists(targetPath))
                {
                    // There is already a file on the new location.
                    // If it only contains the default example rules, delete it.
                    // Otherwise keep it and leave the original file alone.

                    if (File.ReadAllText(targetPath) == Resource.DefaultRulesFileContent)
                    {
                        File.Delete(targetPath);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    EnsureDirectoryExists(targetPath);
                }

                // File.Move fails if the target exists, which is why a default target was deleted
                // first.
                File.Move(sourcePath, targetPath);
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
            }
        }

        private void CreateRulesFileIfMissing(string targetPath)
        {
            try
            {
                if (File.Exists(targetPath))
                {
                    // There is already a rules file on the location.
                    // Nothing to do.

                    return;
                }

                EnsureDirectoryExists(targetPath);
                File.WriteAllText(targetPath, Resource.DefaultRulesFileContent);
                ApplicationLog.WriteInfo(StringTable.Get(13712), targetPath);
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
            }
        }

        private static void EnsureDirectoryExists(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public void Dispose()
        {
            // Disposing the subscription stops further SettingsChanged calls on a disposed plugin.
            _subscriptions.Dispose();
            _customTitleRetreiver.Dispose();
        }
    }
}
