/*
 * Tracks whether one file currently exists, and raises Changed when that availability flips or
 * when the file's contents change. Init checks the file first. If the directory exists, it
 * attaches a FileSystemWatcher filtered to the file's name. While the directory is missing, it
 * hands Init back to a throttled invoker to try again. Create, delete and rename events recompute
 * Available, while change events raise Changed directly, so subscribers get one event for both
 * kinds of news. Dispose detaches and releases whatever Init managed to set up.
 */
namespace Tobii.Tech.NETCommon.IO
{
    using System;
    using System.IO;
    using ClrExtensions;
    using Timing;

    public sealed class FileWatcher : IFileWatcher
    {
        private FileSystemWatcher _fileSystemWatcher;
        private FileInfo _fileInfo;
        /// <summary>
        /// Full path captured at construction; renames rebuild _fileInfo from it, so the watcher
        /// keeps following the name rather than the renamed file.
        /// </summary>
        private readonly string _originalFilePath;

        private readonly ThrottledInvoker _throttledInvoker;

        /// <summary>
        /// With delayInit true, nothing is checked or watched until the caller runs Init, so
        /// Available stays false and no events arrive.
        /// </summary>
        public FileWatcher(FileInfo fileInfo, ITimerFactory timerFactory, bool delayInit)
        {
            _fileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
            _originalFilePath = _fileInfo.FullName;
            _throttledInvoker = new ThrottledInvoker(timerFactory);

            if (!delayInit)
                Init();
        }

        private bool _available;
        public event EventHandler Changed;

        public bool Available
        {
            get => _available;
            // Raises Changed only on a real transition, for example false to true when the file is
            // created, not on every recheck.
            private set
            {
                if (value == _available) return;
                _available = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Init()
        {
            SetAvailability();

            if (_fileInfo.Directory != null && _fileInfo.Directory.Exists)
            {
                SetupFileSystemWatcher();
                return;
            }

            _throttledInvoker.Trigger(Init, TimeSpan.FromSeconds(5), TriggerMethod.Delay);
        }

        private void SetupFileSystemWatcher()
        {
            _fileSystemWatcher = new FileSystemWatcher(_fileInfo.DirectoryName)
            {
                Filter = _fileInfo.Name,
                EnableRaisingEvents = true
            };
            _fileSystemWatcher.Created += OnCreated;
            _fileSystemWatcher.Changed += OnChanged;
            _fileSystemWatcher.Deleted += OnDeleted;
            _fileSystemWatcher.Renamed += OnRenamed;
        }

        private void OnCreated(object sender, FileSystemEventArgs args)
        {
            SetAvailability();
        }

        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            // This is necessary since FileInfo class caches info about the file from the path it referenced during construction¨
            // A renamed event within the watched directory will render the _fileInfo inaccessible, which is why we need to change
            // it's reference path first and then initialize it.
            _fileInfo = new FileInfo(_originalFilePath);
            SetAvailability();
        }

        private void OnDeleted(object sender, FileSystemEventArgs args)
        {
            SetAvailability();
        }

        private void OnChanged(object sender, FileSystemEventArgs args)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void SetAvailability()
        {
            // FileInfo caches Exists, so without Refresh a created or deleted file would leave
            // Available stale.
            _fileInfo.Refresh();

            // With no parent directory, Available keeps its last value.
            if (_fileInfo.Directory != null)
                Available = _fileInfo.Directory.Exists && _fileInfo.Exists;
        }

        public void Dispose()
        {
            // The watcher stays null when Init never ran or the directory never appeared.
            _throttledInvoker?.Dispose();

            // ReSharper disable once UseNullPropagation
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.Created -= OnCreated;
                _fileSystemWatcher.Changed -= OnChanged;
                _fileSystemWatcher.Deleted -= OnDeleted;
                _fileSystemWatcher.Renamed -= OnRenamed;
                _fileSystemWatcher.Dispose();
            }
        }
    }
}
