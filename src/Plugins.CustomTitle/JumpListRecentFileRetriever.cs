using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JumpList.Automatic;
using Oblatix.CyveTor.Shared.Logging;

namespace Plugins.CustomTitle;

/// <summary>
/// Finds the full path of a recent file by its name in the user's automatic jump lists.
/// </summary>
public class JumpListRecentFileRetriever
{
    private readonly object _lock = new object();
    private readonly Dictionary<string, AutomaticDestinationWithTimestamp> _automaticDestinations = new();
    private volatile bool _isEnabled;

    public bool IsEnabled => _isEnabled;

    public void SetIsEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
    }

    /// <summary>
    /// Gives the path of the most recent jump-list entry named documentName, or null, and whether every
    /// jump list was already read before this call.
    /// </summary>
    public (string? Path, bool UsingJumpListCache) GetRecentFilePathDocument(string documentName, int processId)
    {
        lock (_lock)
        {
            var usingJumpListCache = true;
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Microsoft", "Windows", "Recent", "AutomaticDestinations");
            var files = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.automaticDestinations-ms")
                : Array.Empty<string>();
            foreach (var file in files)
            {
                var timestamp = File.GetLastWriteTimeUtc(file);
                if (_automaticDestinations.TryGetValue(file, out var known) && known.Timestamp == timestamp)
                {
                    continue;
                }
                usingJumpListCache = false;
                try
                {
                    _automaticDestinations[file] = new AutomaticDestinationWithTimestamp(AutomaticDestination.Load(file), timestamp);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
            }
            foreach (var gone in _automaticDestinations.Keys.Except(files).ToArray())
            {
                _automaticDestinations.Remove(gone);
            }

            var path = _automaticDestinations.Values
                .SelectMany(a => a.AutomaticDestination.DestListEntries)
                .Where(e => string.Equals(Path.GetFileName(e.Path), documentName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(e => e.LastModified)
                .Select(e => e.Path)
                .FirstOrDefault();
            return (path, usingJumpListCache);
        }
    }
}
