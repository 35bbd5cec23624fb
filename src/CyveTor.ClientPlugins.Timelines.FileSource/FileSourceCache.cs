/*
 * Keeps parsed CSV rows per file name and parses a file again only when its length, last write
 * time or parse settings change. GetOrCache does all cache work under one lock and starts a file
 * watcher the first time a file is loaded. After any reload it notifies the injected observer
 * outside the lock. Watcher events pass through a per-file one-second throttle and then call
 * GetOrCache again with the arguments of the call that started the watcher, so a burst of saves
 * leads to one re-read.
 */
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Shared;
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard;
using Microsoft.Extensions.Logging;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CyveTor.ClientPlugins.Timelines.FileSource
{
    /// <summary>
    /// Sent once GetOrCache passes its cache-hit check, even when parsing then fails.
    /// </summary>
    public record FileSourceCacheUpdated(string FileSource);
    public record FileChangedEvent(string FileSource, Action UpdateCacheAction);

    public class FileSourceCache
    {
        private readonly ILogger<FileSourceCache> _logger;
        private readonly IObserver<FileSourceCacheUpdated> _fileSourceCacheUpdatedObserver;
        private readonly IDisposable _delayedCacheUpdateByFileSourceSubscription;

        private readonly Subject<FileChangedEvent> _fileChangedSubject = new Subject<FileChangedEvent>();
        private readonly LruCache<string, (FileInfo FileInfo, FileChangeWatcher? FileChangeWatcher, IDisposable? FileUpdatedSubscription, CsvFileSourceSettingsDto Settings, CsvLineCacheEntry[] Rows)> _parsedEntriesCache =
            new(default, default, default);
        private readonly object _syncRoot = new object();

        public FileSourceCache(ILogger<FileSourceCache> logger, IObserver<FileSourceCacheUpdated> fileSourceCacheUpdatedObserver)
        {
            _logger = logger;
            _fileSourceCacheUpdatedObserver = fileSourceCacheUpdatedObserver;
            // Grouping by file source gives each file its own throttle, so changes to one file do
            // not delay another. Throttle passes an event only after one second with no newer
            // event for that file.
            _delayedCacheUpdateByFileSourceSubscription = 
                _fileChangedSubject
                    .GroupBy(fileChanged => fileChanged.FileSource)
                    .Select(x => x.Throttle(TimeSpan.FromSeconds(1)))
                    .Select(x => x.SafeSubscribe(c => c.UpdateCacheAction.Invoke()))
                    .Subscribe();
        }

        public CsvLineCacheEntry[] GetOrCache(string fileName, CsvFileSourceSettingsDto parseSettings, CancellationToken cancellationToken, Func<string, CsvFileSourceSettingsDto, CancellationToken, CsvLineCacheEntry[]> createValue, int? maxFileSizeInMb)
        {
            var isCacheUpdated = false;
            try
            {
                lock (_syncRoot)
                {
                    var fileInfo = new FileInfo(fileName);
                    fileInfo.Refresh();
                    if (!fileInfo.Exists)
                    {
                        TryRemoveEntry();
                        throw new FileNotFoundException(Translation.Current["InvalidFileNotFound"] + ": '" + fileInfo.FullName + "'", fileInfo.FullName);
                    }

                    if (maxFileSizeInMb != null)
                    {
                        // The cast to long? keeps the product from overflowing int: a limit of 5
                        // gives 5,242,880 bytes, and a limit of 4096 gives 4,294,967,296, which
                        // would not fit in int.
                        var maxFileSizeAllowed = 1024 * 1024 * (long?)maxFileSizeInMb;
                        if (fileInfo.Length > maxFileSizeAllowed)
                        {
                            TryRemoveEntry();
                            throw new InvalidOperationException(string.Format(Translation.Current["InvalidFileSizeError"], maxFileSizeInMb));
                        }
                    }

                    if (_parsedEntriesCache.TryGetValue(fileName, out var entry))
                    {
                        // A cache hit needs all three to match; a change in size, write time or
                        // settings falls through to a reload.
                        if (entry.FileInfo.Length == fileInfo.Length && entry.FileInfo.LastWriteTimeUtc == fileInfo.LastWriteTimeUtc && entry.Settings.Equals(parseSettings))
                        {
                            return entry.Rows;
                        }
                    }

                    // Set before parsing, so the finally block sends the update notice even if
                    // createValue throws.
                    isCacheUpdated = true;

                    // File changed since last read
                    var fileChangeWatcher = entry.FileChangeWatcher;
                    var fileUpdatedSubscription = entry.FileUpdatedSubscription;
                    // An existing entry's watcher is reused, so a reload does not start a second
                    // one. When TryGetValue failed, entry is the default tuple and its watcher is
                    // null.
                    if (fileChangeWatcher == null)
                    {
                        // Watch for changes in the file system
                        try
                        {
                            fileChangeWatcher = new FileChangeWatcher(fileInfo.FullName);
                            fileUpdatedSubscription = fileChangeWatcher.Subscribe(a => OnFileChange());
                            fileChangeWatcher.Start();
                        }
                        catch (Exception e)
                        {
                            // A failure here is only logged, and loading goes on.
                            _logger.LogError(e, "Failed to subscribe to file changes");
                        }
                    }

                    CsvLineCacheEntry[] rows;
                    try
                    {
                        rows = createValue(fileName, parseSettings, cancellationToken);
                    }
                    catch when (entry.FileChangeWatcher == null)
                    {
                        // A watcher started here has no entry to keep it, so it is stopped again.
                        fileUpdatedSubscription?.Dispose();
                        fileChangeWatcher?.Dispose();
                        // If a previous entry existed, it stays cached unchanged and keeps its
                        // watcher.
                        throw;
                    }

                    // File changed since last read
                    var value = (fileInfo, fileChangeWatcher, fileUpdatedSubscription, parseSettings, rows);
                    _parsedEntriesCache[fileName] = value;
                    return rows;
                }
            }
            finally
            {
                // Runs after the lock is released, so the observer is not called while other
                // callers wait on the lock.
                if (isCacheUpdated)
                {
                    _fileSourceCacheUpdatedObserver.OnNext(new FileSourceCacheUpdated(fileName));
                }
            }

            // Called by the watcher. It only queues the reload, which runs after the per-file
            // throttle.
            void OnFileChange()
            {
                _fileChangedSubject.OnNext(new FileChangedEvent(fileName, () => GetOrCache(fileName, parseSettings, cancellationToken, createValue, maxFileSizeInMb)));
            }

            // Drops a missing or oversized file from the cache and stops its watcher, so later
            // changes to that path no longer trigger reloads.
            void TryRemoveEntry()
            {
                if (!_parsedEntriesCache.TryGetValue(fileName, out var entry))
                {
                    return;
                }

                entry.FileUpdatedSubscription?.Dispose();
                entry.FileChangeWatcher?.Dispose();
                _parsedEntriesCache.Remove(fileName);
            }
        }
    }
}
