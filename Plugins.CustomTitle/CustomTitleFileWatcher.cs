using System;
using System.IO;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle;

/// <summary>
///     Watcher for a CustomTitle file.
/// </summary>
public class CustomTitleFileWatcher
{
    private readonly object _lock = new();

    /// <summary>
    ///     Happens when the CustomTitle file changed.
    /// </summary>
    public event EventHandler Changed = delegate { };

    private FileSystemWatcher? _fileWatcher;
    private FileSystemWatcher? _folderWatcher;
    private readonly string _path;
    private readonly string _filename;
    private readonly string _parentFolderPath;
    private readonly string _grandParentFolderPath;

    /// <inheritdoc />
    public CustomTitleFileWatcher(string path)
    {
        _path = path;
        _filename = Path.GetFileName(path);
        _parentFolderPath = Path.GetDirectoryName(path);
        _grandParentFolderPath = Path.GetDirectoryName(_parentFolderPath);
    }

    /// <summary>
    ///     Starts watching the CustomTitle file.
    /// </summary>
    public void Start()
    {
        // Stop takes the same lock again, which is allowed because the lock is re-entrant.
        lock (_lock) // _filename, _path and _parentFolderPath can't be changed at this time
        {
            try
            {
                // Disposes any previous watchers first, so calling Start again re-arms the watch
                // without leaving duplicate event sources.
                Stop();

                // The watch starts at the grandparent so it keeps working after the parent folder
                // is renamed; the filter only narrows events to files with this name.
                _fileWatcher = new FileSystemWatcher(_grandParentFolderPath, _filename);
                _fileWatcher.Created += OnFileChanged;
                _fileWatcher.Changed += OnFileChanged;
                _fileWatcher.Deleted += OnFileChanged;
                _fileWatcher.Renamed += OnFileChanged;
                _fileWatcher.EnableRaisingEvents = true;
                _fileWatcher.IncludeSubdirectories = true;

                // Watches every folder below the grandparent, because renaming the parent folder
                // is only reported to a watcher placed above it.
                _folderWatcher = new FileSystemWatcher(_grandParentFolderPath);
                _folderWatcher.Renamed += OnFolderRenamed;
                _folderWatcher.EnableRaisingEvents = true;
                _folderWatcher.IncludeSubdirectories = true;
            }
            catch (Exception exc)
            {
                ApplicationLog.WriteError(exc);
            }
        }
    }

    /// <summary>
    ///     Stops watching the CustomTitle file.
    /// </summary>
    public void Stop()
    {
        lock (_lock)
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.EnableRaisingEvents = false;
                _fileWatcher.Created -= OnFileChanged;
                _fileWatcher.Changed -= OnFileChanged;
                _fileWatcher.Deleted -= OnFileChanged;
                _fileWatcher.Renamed -= OnFileChanged;
                _fileWatcher.Dispose();
                _fileWatcher = null;
            }

            if (_folderWatcher != null)
            {
                _folderWatcher.EnableRaisingEvents = false;
                _folderWatcher.Renamed -= OnFolderRenamed;
                _folderWatcher.Dispose();
                _folderWatcher = null;
            }
        }
    }

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        lock (_lock)
        {
            // Subfolders may hold other files with the same name, so only the exact path counts,
            // compared ignoring case.
            if (_fileWatcher != null && string.Compare(e.FullPath, _path, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                OnChanged();
            }
        }
    }

    /// <summary>
    /// Runs without the lock; it reads only fields that are set in the constructor.
    /// </summary>
    private void OnFolderRenamed(object? sender, RenamedEventArgs e)
    {
        // The parent folder was renamed
        if (string.Compare(e.OldFullPath, _parentFolderPath, StringComparison.InvariantCultureIgnoreCase) == 0 && // parent folder was renamed?
            File.Exists(Path.Combine(e.FullPath, _filename)) || // the new parent folder contains a file with the same name?
            // Another folder was renamed to the name of the parent folder
            string.Compare(e.FullPath, _parentFolderPath, StringComparison.InvariantCultureIgnoreCase) == 0 &&
            File.Exists(Path.Combine(e.FullPath, _filename)) || // the new parent folder contains a file with the same name?
            // CustomTitle file itself was renamed
            string.Compare(e.OldFullPath, _path, StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            // The path fields are readonly, so the handler has to re-create the watcher with the
            // new path.
            OnChanged(); // we need to reconfigure the file watchers with the updated path
        }
    }

    private void OnChanged()
    {
        Changed(this, EventArgs.Empty);
    }
}
