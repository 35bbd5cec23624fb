/*
 * Watches one file path and raises Changed when that file is created, modified, deleted or
 * renamed, or when the folder holding it is renamed. Start builds two FileSystemWatcher instances:
 * one on the file's directory, filtered to its name, and one on that directory's parent, with
 * subdirectories, that reports renames. Stop turns both off and drops them, and Start calls Stop
 * first, so the pair can be rebuilt. File events are matched to the full path, ignoring case,
 * before Changed is raised.
 */
using System.IO;
using System;
using Oblatix.CyveTor.Shared.Logging;
namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
    /// <summary>
    /// Serializes Start, Stop and OnFileChanged over the two watcher fields.
    /// </summary>
    private readonly object _lock = new object();

    private FileSystemWatcher _changedFileWatcher;

    private FileSystemWatcher _directoryNameWatcher;

    private readonly string _path;

    private readonly string _fileName;

    private readonly string _directoryName;

    private readonly string _parentFolder;

    /// <summary>
    /// The empty default handler keeps the event non-null, so HandleFileChanged can invoke it
    /// without a null check.
    /// </summary>
    public event EventHandler Changed = delegate { };

    public CustomTitleFileWatcher(string path)
    {
        _path = path;
        // For C:\a\b\t.txt this gives file name t.txt, directory C:\a\b and parent folder C:\a.
        _fileName = Path.GetFileName(path);
        _directoryName = Path.GetDirectoryName(_path);
        _parentFolder = Path.GetDirectoryName(_directoryName);
    }

    public void Start()
    {
        lock (_lock)
        {
            try
            {
                // Stops any earlier watchers before new ones are built. Monitor locks are
                // reentrant, so Stop's nested lock on the same object does not block.
                Stop();
                _changedFileWatcher = new FileSystemWatcher(_directoryName, _fileName);
                // A rename of the file's own directory shows up only in its parent, which the
                // file-filtered watcher cannot see.
                _directoryNameWatcher = new FileSystemWatcher(_parentFolder);
                _directoryNameWatcher.IncludeSubdirectories = true;
                _changedFileWatcher.EnableRaisingEvents = true;
                _changedFileWatcher.Created += OnFileChanged;
                _changedFileWatcher.Changed += OnFileChanged;
                _changedFileWatcher.Deleted += OnFileChanged;
                _directoryNameWatcher.Renamed += DirectoryNameChanged;
                _changedFileWatcher.Renamed += OnFileChanged;
                _directoryNameWatcher.EnableRaisingEvents = true;
                _changedFileWatcher.IncludeSubdirectories = true;
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
            }
        }
    }

    public void Stop()
    {
        lock (_lock)
        {
            FileSystemWatcher changedFileWatcher = _changedFileWatcher;
            if (changedFileWatcher != null)
            {
                changedFileWatcher.EnableRaisingEvents = false;
                _changedFileWatcher.Renamed -= OnFileChanged;
                _changedFileWatcher.Deleted -= OnFileChanged;
                _changedFileWatcher.Dispose();
                _changedFileWatcher.Created -= OnFileChanged;
                _changedFileWatcher.Changed -= OnFileChanged;
                _changedFileWatcher = null;
            }
            changedFileWatcher = _directoryNameWatcher;
            if (changedFileWatcher != null)
            {
                changedFileWatcher.EnableRaisingEvents = false;
                _directoryNameWatcher.Dispose();
                _directoryNameWatcher.Renamed -= DirectoryNameChanged;
                _directoryNameWatcher = null;
            }
        }
    }

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        lock (_lock)
        {
            // The null check drops events that arrive after Stop cleared the field. The path
            // compare filters out same-named files in subfolders, which IncludeSubdirectories lets
            // through.
            if (_changedFileWatcher != null && string.Compare(e.FullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
            {
                HandleFileChanged();
            }
        }
    }

    private void DirectoryNameChanged(object sender, RenamedEventArgs e)
    {
        // Matches a rename of the watched directory away from or onto its name while the file sits
        // at the new location, or a rename whose old path is the file. For example, renaming
        // C:\a\old to C:\a\b with t.txt inside matches the second case.
        if (string.Compare(e.OldFullPath, _directoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _fileName)) || string.Compare(e.FullPath, _directoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _fileName)) || string.Compare(e.OldFullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
        {
            HandleFileChanged();
        }
    }

    private void HandleFileChanged()
    {
        Changed(this, EventArgs.Empty);
    }
}
