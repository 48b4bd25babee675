/*
 * Decides whether the user signed in to one session has accepted the EULA, and raises EulaAccepted
 * when they have. Acceptance is read first from a per-user registry value. Failing that, a
 * temporary file holding a version string is copied into the registry and then deleted. If neither
 * shows acceptance at construction, a file watcher on that temporary file re-runs the check on
 * each change. Every check resolves the session's user SID first and runs under one lock, and
 * Dispose detaches and releases the watcher.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Eula;
using Tobii.Tech.NETCommon.IO;

namespace Tobii.Service.EulaUtil
{
    internal class EulaHelper : IEulaHelper, IDisposable
    {
        /// <summary>
        /// Full path of the temporary accept file, fixed once in the constructor and shared by
        /// every file check, persist and delete.
        /// </summary>
        private readonly string _temporaryAcceptFilePath;
        /// <summary>
        /// Serializes the constructor check, the public query and watcher callbacks, which can
        /// arrive on other threads, around the shared registry and file state.
        /// </summary>
        private readonly object _lock = new object();
        private bool _isDisposed;
        private readonly SessionId _sessionId;
        private readonly IFileWatcherFactory _fileWatcherFactory;
        /// <summary>
        /// Stays null when acceptance is already found at construction; CheckEulaAccepted and
        /// Dispose both treat null as nothing to watch.
        /// </summary>
        private IFileWatcher _fileWatcher;
        private readonly IFileSystem _fileSystem;
        private readonly IServiceRegistry _serviceRegistry;
        private readonly IProcessHelperUtils _processHelper;
        private readonly IEnvironment _environment;

        public event EventHandler EulaAccepted;

        public EulaHelper(
            SessionId sessionId,
            IFileWatcherFactory fileWatcherFactory,
            IFileSystem fileSystem,
            IServiceRegistry serviceRegistry,
            IProcessHelperUtils processHelper,
            IEnvironment environment)
        {
            _sessionId = sessionId;

            this.LogInfo($"Starting Eula helper for session: {_sessionId.Id}");

            _fileWatcherFactory = fileWatcherFactory;
            _fileSystem = fileSystem;
            _serviceRegistry = serviceRegistry;
            _processHelper = processHelper;
            _environment = environment;

            // The data folder comes from the injected environment abstraction rather than
            // System.Environment directly.
            string dataFolder = Path.Combine(_environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Tobii");
            _temporaryAcceptFilePath =
                Path.Combine(dataFolder, TobiiFileNameHelper.TemporaryAcceptEulaFileName);

            // Runs only after every dependency is assigned, because the check uses the process
            // helper, registry and file system.
            if (IsEulaAccepted())
            {
                EulaAccepted?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // Only the not-yet-accepted path creates a watcher, so an accepted session holds
                // no watcher for Dispose to release.
                SetupWaitingForEulaFromFile();
            }
        }

        /// <summary>
        /// Consults the registry only: it never reads, persists or deletes the temporary file, and
        /// returns false when the SID cannot be resolved.
        /// </summary>
        public bool HasEulaBeenAcceptedBefore()
        {
            lock (_lock)
            {
                string userSid = GetUserSidForSession();
                return !string.IsNullOrEmpty(userSid) && IsEulaAcceptedInRegistry(userSid);
            }
        }

        private void SetupWaitingForEulaFromFile()
        {
            this.LogDebug("Watching temporary eula file");

            _fileWatcher = _fileWatcherFactory.Create(_temporaryAcceptFilePath);
            // Subscribing before the initial check means a write that lands during or after that
            // check still triggers another check.
            _fileWatcher.Changed += FileWatcherOnChanged;

            // Checking if the file already exists on start of service
            CheckEulaAccepted();
        }

        private void FileWatcherOnChanged(object sender, EventArgs e)
        {
            this.LogDebug("Temporary eula file changed");

            CheckEulaAccepted();
        }

        private void CheckEulaAccepted()
        {
            lock (_lock)
            {
                this.LogDebug($"Checking temporary eula file for {_sessionId.Id}");

                // Skips the file check unless a watcher exists and reports itself available.
                if ((_fileWatcher == null) || !_fileWatcher.Available)
                    return;

                string userSid = GetUserSidForSession();

                if (IsEulaAcceptedInTemporaryFile(userSid))
                {
                    // Unsubscribes before raising, so later edits to the file do not raise
                    // EulaAccepted again; the watcher itself lives on until Dispose.
                    _fileWatcher.Changed -= FileWatcherOnChanged;

                    EulaAccepted?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool IsEulaAccepted()
        {
            lock (_lock)
            {
                string userSid = GetUserSidForSession();
                // Short-circuits to false on a null or empty SID without touching the registry or
                // the file.
                return !string.IsNullOrEmpty(userSid) && CheckIfEulaIsAcceptedInternal(userSid);
            }
        }

        [SuppressMessage("Major Code Smell", "S2629:Logging templates should be constant", Justification = "False positive, we use English constant only")]
        [SuppressMessage(
            "Critical Code Smell",
            "S3457:Format string problems should be resolved",
            Justification = "We log both with format and string interpolation")]
        private string GetUserSidForSession()
        {
            // The helper reports success through its return value and logs through the callback;
            // on failure, null is returned, and callers treat that as not accepted.
            if (!_processHelper.GetUserSid(out string userSid, _sessionId.Id, m => this.LogInfo(m)))
            {
                this.LogDebug($"Failed to get user sid for session: {_sessionId.Id}");
                return null;
            }

            return userSid;
        }

        [SuppressMessage(
            "Critical Code Smell",
            "S3457:Format string problems should be resolved",
            Justification = "We log both with format '{variable}' and string interpolation")]
        [SuppressMessage(
            "Major Code Smell",
            "S2629:Logging templates should be constant",
            Justification = "False positive, we accept only string without any parameters")]
        private bool CheckIfEulaIsAcceptedInternal(string userSid)
        {
            // The registry wins; if it already shows acceptance, any leftover temporary file is
            // deleted so it is not applied again.
            if (IsEulaAcceptedInRegistry(userSid))
            {
                this.LogDebug($"EULA is accepted in registry for session: {_sessionId.Id}, user sid: {userSid}");

                CleanUpTempFile();

                return true;
            }

            this.LogDebug($"EULA is NOT accepted in registry for session: {_sessionId.Id}, user sid: {userSid}");

            // Otherwise the temporary file, if present, is copied into the registry and then
            // re-verified there.
            if (IsEulaAcceptedInTemporaryFile(userSid))
            {
                this.LogDebug($"EULA is accepted in temp file for session: {_sessionId.Id}, user sid: {userSid}");

                return true;
            }

            return false;
        }

        private void CleanUpTempFile()
        {
            // A failed delete is logged and swallowed, so it never changes the acceptance result.
            if (_fileSystem.FileExists(_temporaryAcceptFilePath))
            {
                try
                {
                    _fileSystem.Delete(_temporaryAcceptFilePath);
                }
                catch (Exception ex)
                {
                    this.LogError($"Failed to remove file {_temporaryAcceptFilePath} for for session: {_sessionId.Id}", ex);
                }
            }
        }

        private bool IsEulaAcceptedInRegistry(string userSid)
        {
            // Acceptance means the stored value parses as an EulaVersion; any version that parses
            // counts, and a null parse result means not accepted.
            var acceptedVersion =
                EulaVersion.TryParse(_serviceRegistry.ReadEULA("AcceptedEulaVersion", string.Empty, userSid));

            this.LogDebug($"Accepted Eula Version {acceptedVersion?.ToString() ?? "failed to parse"}");

            return acceptedVersion != null;
        }

        private bool IsEulaAcceptedInTemporaryFile(string userSid)
        {
            // True only when the file exists, its text is written to the registry, and the re-read
            // registry value then parses as a version.
            if (_fileSystem.FileExists(_temporaryAcceptFilePath))
            {
                if (PersistEulaAcceptDataToRegistry(userSid))
                {
                    if (IsEulaAcceptedInRegistry(userSid))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [SuppressMessage(
            "Critical Code Smell",
            "S3457:Format string problems should be resolved",
            Justification = "We log both with format '{variable}' and string interpolation")]
        private bool PersistEulaAcceptDataToRegistry(string userSid)
        {
            this.LogInfo($"Persisting EULA acceptance data to the registry for session: {_sessionId.Id}, user sid: {userSid}");

            string version;

            try
            {
                // Trimming makes a whitespace-only file count as empty; for example, "  " becomes
                // "", so this returns false and the file is left in place.
                version = _fileSystem.ReadAllText(_temporaryAcceptFilePath).Trim();

                if (string.IsNullOrEmpty(version))
                {
                    this.LogInfo($"Failed to parse Accepted Version '{version}' in temporary file for for session: {_sessionId.Id}, user sid: {userSid}");

                    return false;
                }

                // Installed is written before Accepted, and because of the short-circuit, a failed
                // Installed write leaves Accepted unwritten; both receive the same version text.
                if (!_serviceRegistry.WriteEULA("InstalledEulaVersion", version, userSid)
                    || !_serviceRegistry.WriteEULA("AcceptedEulaVersion", version, userSid))
                {
                    this.LogInfo($"Failed to write Accepted & Installed Eula Version {version} for session: {_sessionId.Id}, user sid: {userSid}");

                    return false;
                }

                // The file is deleted only after both writes succeed, so a failed write leaves it
                // for the next change event to retry.
                CleanUpTempFile();
            }
            catch (Exception ex)
            {
                // Any exception from reading the file or writing the registry yields false and
                // leaves the temporary file where it is.
                this.LogInfo("Error on updating eula acceptance for for session: {_sessionId}, user sid: {userSid}", ex);

                return false;
            }

            this.LogDebug($"Wrote Accepted & Installed Eula Version {version} for session: {_sessionId.Id}, user sid: {userSid}");

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls are no-ops; with disposing false, the watcher is left alone
            // and only the flag is set.
            if (_isDisposed)
                return;

            if (disposing && (_fileWatcher != null))
            {
                _fileWatcher.Changed -= FileWatcherOnChanged;
                _fileWatcher.Dispose();
            }

            _isDisposed = true;
        }
    }
}
