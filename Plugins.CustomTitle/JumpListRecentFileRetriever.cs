using System;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

/// <summary>
///     Finds the full path of a recently used file by its name in the user's jump lists.
/// </summary>
public class JumpListRecentFileRetriever
{
    private volatile bool _isEnabled;

    /// <summary>
    ///     Whether documents named by a rule are looked up in the jump lists.
    /// </summary>
    public bool IsEnabled => _isEnabled;

    public void SetIsEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
    }

    /// <summary>
    ///     The full path of the newest jump-list entry whose file name is the given name, or null.
    ///     canCache is false when a jump list could not be read, so the lookup is tried again.
    ///     Every application's jump lists are read, so the process id is not needed to pick one.
    /// </summary>
    public (string path, bool canCache) GetRecentFilePathDocument(string name, int processId)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        if (!Directory.Exists(folder))
        {
            return (null, true);
        }

        var canCache = true;
        var destinations = new List<AutomaticDestinationWithTimestamp>();
        foreach (var file in Directory.GetFiles(folder, "*.automaticDestinations-ms"))
        {
            try
            {
                destinations.Add(new AutomaticDestinationWithTimestamp(new AutomaticDestination(file), File.GetLastWriteTimeUtc(file)));
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
                canCache = false;
            }
        }

        // Newest list first, and in each list the most recently used entry first.
        var path = destinations
            .OrderByDescending(d => d.Timestamp)
            .SelectMany(d => d.AutomaticDestination.DestListEntries.OrderByDescending(e => e.LastModified))
            .Select(e => e.Path)
            .FirstOrDefault(p => string.Equals(FileName(p), name, StringComparison.InvariantCultureIgnoreCase));
        return (path, canCache);
    }

    /// <summary>
    ///     The part after the last separator; jump lists hold Windows paths.
    /// </summary>
    private static string FileName(string path)
    {
        return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
    }
}
