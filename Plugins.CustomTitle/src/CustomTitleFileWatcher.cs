/*
 * Raises Changed when one file is created, changed, deleted or renamed, or when its directory is
 * renamed while the file is inside. Start builds two FileSystemWatcher instances rooted at the
 * file's grandparent directory. One is filtered by file name and the other reports directory
 * renames. Stop disposes both, and one lock guards the fields and the file-event handler.
 */
using System;
using System.IO;
using Oblatix.CyveTor.Shared.Logging;

namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
    private readonly object thisLock;
    private FileSystemWatcher watcher;
    private FileSystemWatcher watcherDir;
    private readonly string path;
    private readonly string fileName;
    private readonly string dirPath;
    private readonly string dirPathParent;

    public event EventHandler Changed;

    public CustomTitleFileWatcher(string path)
    {
        thisLock = new object();
        Changed = delegate { };
        this.path = path;
        fileName = Path.GetFileName(path);
        dirPath = Path.GetDirectoryName(path);
        // For C:\a\b\t.txt, dirPath is C:\a\b and dirPathParent is C:\a, so renames of C:\a\b
        // itself can be seen.
        dirPathParent = Path.GetDirectoryName(dirPath);
    }

    public void Start()
    {
        lock (thisLock)
        {
            try
            {
                // Clears earlier watchers so repeated Start calls do not stack handlers; the lock
                // is reentrant for this thread.
                Stop();
                        
                watcher = new FileSystemWatcher(dirPathParent, fileName);
                watcher.Deleted += Watcher_OnChanged;
                watcher.Changed += Watcher_OnChanged;
                // The file lies one level below the watched root, and same-named files in other
                // subfolders are filtered out later by full-path comparison.
                watcher.IncludeSubdirectories = true;
                watcher.Created += Watcher_OnChanged;
                watcher.Renamed += Watcher_OnChanged;
                watcher.EnableRaisingEvents = true;
                    
                watcherDir = new FileSystemWatcher(dirPathParent);
                watcherDir.Renamed += Watcher_OnDirChanged;
                watcherDir.IncludeSubdirectories = true;
                watcherDir.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }
    }

    public void Stop()
    {
        lock (thisLock)
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Changed -= Watcher_OnChanged;
                watcher.Deleted -= Watcher_OnChanged;
                watcher.Created -= Watcher_OnChanged;
                watcher.Renamed -= Watcher_OnChanged;
                watcher.Dispose();
                watcher = null;
            }
                
            if (watcherDir != null)
            {
                watcherDir.EnableRaisingEvents = false;
                watcherDir.Renamed -= Watcher_OnDirChanged;
                watcherDir.Dispose();
                watcherDir = null;
            }
        }
    }
        
    private void Watcher_OnChanged(object sender, FileSystemEventArgs e)
    {
        lock (thisLock)
        {
            // Drops events that arrive after Stop has cleared the field.
            if (watcher == null)
            {
                return;
            }

            if (string.Compare(e.FullPath, path, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                RaiseChanged();
            }
        }
    }
        
    private void Watcher_OnDirChanged(object sender, RenamedEventArgs e)
    {
        // Matches, ignoring case, when dirPath was renamed away with the file under its new name,
        // when another directory was renamed to dirPath and holds the file, or when the file
        // itself was renamed away.
        if (string.Compare(e.OldFullPath, dirPath, StringComparison.InvariantCultureIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)) ||
            string.Compare(e.FullPath, dirPath, StringComparison.InvariantCultureIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)) ||
            string.Compare(e.OldFullPath, path, StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            RaiseChanged();
        }
    }

    private void RaiseChanged()
    {
        Changed(this, EventArgs.Empty);
    }
}
