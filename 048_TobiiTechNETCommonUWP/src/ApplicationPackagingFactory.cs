/*
 * Picks one storage-and-notification backend per process and hands it out through Current.
 * Packaged apps get one backed by the app's local settings, publisher cache folder, Downloads
 * folder and toast notifier. Unpackaged executables get one that keeps key/value pairs in a JSON
 * file under the local application data folder and only logs toast requests. Current asks
 * IsStoreApp once, keeps the chosen instance in a static field and returns that same instance on
 * every later call. In the file-backed version every Set and Remove rewrites the whole JSON file
 * under a lock, and the finalizer writes it once more.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel;
using Windows.Data.Xml.Dom;
using Windows.Devices.Enumeration;
using Windows.Storage;
using Windows.System;
using Windows.UI.Notifications;
using Newtonsoft.Json;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Tech.NETCommon.UWP
{
    public class ApplicationPackagingFactory
    {
        private static IApplicationPackaging _applicationPackaging;

        public static IApplicationPackaging Current()
        {
            if (_applicationPackaging == null) {
                // Package identity decides the backend: IsStoreApp is true only when
                // Package.Current can be read, which selects the settings-backed implementation.
                _applicationPackaging = !ApplicationPackagingStoreApplication.IsStoreApp()
                    ? (IApplicationPackaging)new ApplicationPackagingStandaloneExe()
                    : new ApplicationPackagingStoreApplication();
            }

            return _applicationPackaging;
        }
    }

    internal class ApplicationPackagingStandaloneExe : AssemblyVersionProvider, IApplicationPackaging
    {
        /// <summary>
        /// Root folder for everything this backend writes; the constructor creates it if needed.
        /// </summary>
        private readonly string _packagePath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tobii",
                "ApplicationPackagingStandaloneExe");

        private readonly string _dictionaryPath;
        /// <summary>
        /// Starts empty so that a missing or unreadable JSON file still leaves a usable dictionary.
        /// </summary>
        private ConcurrentDictionary<string, object> _dictionary = new ConcurrentDictionary<string, object>();
        private string _cacheFolderPath;
        private string _logFilePath;
        private readonly object _storeLock = new object();


        public ApplicationPackagingStandaloneExe()
        {
            if (!Directory.Exists(_packagePath)) {
                Directory.CreateDirectory(_packagePath);
            }

            _dictionaryPath = Path.Combine(_packagePath, "ApplicationPackaging.json");

            // If the read or parse fails, the dictionary stays empty, and the next Set or Remove
            // writes that empty state over the file.
            try {
                if (File.Exists(_dictionaryPath)) {
                    _dictionary = JsonConvert
                        .DeserializeObject<ConcurrentDictionary<string, object>>(
                            File.ReadAllText(_dictionaryPath)) ?? new ConcurrentDictionary<string, object>();
                }
            }
            catch (Exception e) {
                this.LogError("Failed to read stored data", e);
            }
        }

        /// <summary>
        /// Set and Remove write the JSON file after each change. It is written once more here, when
        /// the object is finalized.
        /// </summary>
        ~ApplicationPackagingStandaloneExe()
        {
            Store();
        }

        private void Store()
        {
            // The lock keeps concurrent Set and Remove calls from writing the file at the same
            // time; each write serializes the whole dictionary.
            lock (_storeLock) {
                try {
                    File.WriteAllText(_dictionaryPath, JsonConvert.SerializeObject(_dictionary));
                }
                catch (Exception e) {
                    this.LogError("Failed to store data", e);
                }
            }
        }

        public override string GetVersionUsedForStatistics()
        {
            // Fixed value in place of the base class's version string, since this backend has no
            // package version.
            return "000";
        }

        public string GetPublisherCacheFolderPath(string folderName)
        {
            // Only the last requested folder is remembered. With the Logs folder cached, asking
            // for "Logs" again returns it, while asking for "Cache" recomputes the path and
            // replaces the cached one.
            try {
                // EndsWith compares the end of the path, including the separator before the name.
                if (!string.IsNullOrEmpty(_cacheFolderPath) &&
                    Path.GetFullPath(_cacheFolderPath).EndsWith(Path.DirectorySeparatorChar + folderName)) {
                    return _cacheFolderPath;
                }

                _cacheFolderPath = Path.Combine(_packagePath, folderName);
                // Unlike GetCacheFolderPath, this creates the folder; an exception here or above
                // makes the method return an empty string.
                Directory.CreateDirectory(_cacheFolderPath);
            }
            catch (Exception) {
                _cacheFolderPath = string.Empty;
            }

            return _cacheFolderPath;
        }

        public void Remove(string key)
        {
            object value;
            _dictionary.TryRemove(key, out value);
            Store();
        }

        public void Set<T>(string key, T value)
        {
            // Both factories return the new value, so an existing key is overwritten, not merged.
            _dictionary.AddOrUpdate(key, k => value, (k, old_value) => value);
            Store();
        }

        public bool TryGet<T>(string key, out T value)
        {
            // Values loaded from JSON come back as Json.NET types such as long or JObject. Simple
            // values are converted to T, but a JObject can still fail for keys stored correctly.
            if (_dictionary.TryGetValue(key, out var result)) {
                try {
                    // Example: an int 5 saved earlier is reloaded as long 5; the is-T test fails,
                    // and Convert.ChangeType turns it back into int 5. A null stored under a
                    // value-type T fails the cast and is dropped like any other failure.
                    value = result is T || result == null ? (T)result : (T)Convert.ChangeType(result, typeof(T));
                    return true;
                }
                catch {
                    // The removal only changes memory; the file keeps the bad entry until the next
                    // Set or Remove writes it.
                    _dictionary.TryRemove(key, out _);
                }
            }

            value = default(T);
            return false;
        }

        public string GetLogFolderPath(string desiredName)
        {
            if (_logFilePath == null) {
                // desiredName is not used here; the path is built once from the publisher "Logs"
                // folder, which also replaces that method's cached folder. If that folder comes
                // back empty, Path.Combine yields just the relative subfolder name.
                _logFilePath = Path.Combine(GetPublisherCacheFolderPath("Logs"), "Tobii Troubleshoot") ?? "";
            }

            return _logFilePath;
        }

        public string GetCacheFolderPath(string desiredName)
        {
            // Only builds the path; the folder is not created.
            return Path.Combine(_packagePath, desiredName);
        }


        public void ShowToast(string xmlString, DateTime? timeoutToStayInActionCenter = null)
        {
            xmlString.LogDebug($"Show toast (standalone)");
        }

        public void ShowScheduledToast(string xmlString, DateTimeOffset time, string toastId)
        {
            xmlString.LogDebug($"Create scheduled toast {toastId} (standalone)");
        }

        public void ClearScheduledToast(string toastId)
        {
            this.LogDebug($"Clear scheduled toast {toastId} (standalone)");
        }

        public string GetPackageVersion()
        {
            return "n/a";
        }
    }

    internal class ApplicationPackagingStoreApplication : AssemblyVersionProvider, IApplicationPackaging
    {
        /// <summary>
        /// Reads application data when the object is built, which is why the factory only builds
        /// this class after IsStoreApp returns true.
        /// </summary>
        private readonly ApplicationDataContainer _localSettings = ApplicationData.Current.LocalSettings;
        private string _cacheFolderPath;

        public static bool IsStoreApp()
        {
            Package package = null;
            // Package.Current throws InvalidOperationException in a process without package
            // identity; any other exception type escapes this method.
            try {
                package = Package.Current;
            }
            catch (InvalidOperationException e) {
                e.LogDebug("Did not find this to be a store app, will consider it a standalone executable.", e);
            }

            return package != null;
        }

        public string GetPublisherCacheFolderPath(string folderName)
        {
            try {
                if (!string.IsNullOrEmpty(_cacheFolderPath) &&
                    Path.GetFullPath(_cacheFolderPath).EndsWith(Path.DirectorySeparatorChar + folderName)) {
                    return _cacheFolderPath;
                }

                // Any exception from the publisher cache folder lookup falls through to the catch,
                // so callers get an empty string rather than an error.
                var cacheFolderPath = ApplicationData.Current.GetPublisherCacheFolder(folderName)?.Path;
                _cacheFolderPath = cacheFolderPath ?? string.Empty;
            }
            catch (Exception) {
                _cacheFolderPath = string.Empty;
            }

            return _cacheFolderPath;
        }

        public void Remove(string key)
        {
            _localSettings.Values.Remove(key);
            // Raises the application-data changed signal so that listeners see the new settings.
            ApplicationData.Current.SignalDataChanged();
        }

        public void Set<T>(string key, T value)
        {
            // The settings store accepts only its own supported value types, so an unsupported T
            // throws here instead of being stored.
            _localSettings.Values[key] = value;
            ApplicationData.Current.SignalDataChanged();
        }

        public bool TryGet<T>(string key, out T value)
        {
            if (_localSettings.Values.TryGetValue(key, out _)) {
                try {
                    // Plain cast with no conversion. Example: an int stored under the key and read
                    // as TryGet<long> fails to unbox, so the key is removed and false is returned.
                    value = (T)_localSettings.Values[key];
                    return true;
                }
                catch {
                    _localSettings.Values.Remove(key);
                }
            }

            value = default(T);
            return false;
        }

        public string GetLogFolderPath(string desiredName)
        {
            // Blocks on the async call. GenerateUniqueName makes each call create a new,
            // separately named folder rather than reuse an earlier one.
            return (DownloadsFolder.CreateFolderAsync(desiredName, CreationCollisionOption.GenerateUniqueName).GetAwaiter()
                .GetResult())?.Path ?? "";
        }

        public string GetCacheFolderPath(string desiredName)
        {
            // Builds the path under the local app folder without creating it.
            return Path.Combine(ApplicationData.Current.LocalFolder.Path, desiredName);
        }


        public void ShowToast(string xmlString, DateTime? timeoutToStayInActionCenter = null)
        {
            xmlString.LogDebug($"Show toast.");

            try {
                var doc = new XmlDocument();
                // Malformed XML throws here and is only logged by the catch below, so callers
                // never see the failure.
                doc.LoadXml(xmlString);
                var notifier = ToastNotificationManager.CreateToastNotifier();
                var notification = new ToastNotification(doc);
                if (timeoutToStayInActionCenter != null) {
                    // The optional DateTime becomes the notification's expiration; without one,
                    // the notifier's default applies.
                    notification.ExpirationTime = timeoutToStayInActionCenter;
                }

                notifier.Show(notification);
            }
            catch (Exception e) {
                this.LogError($"Failed to show a toast notification, {e}");
            }
        }

        public void ShowScheduledToast(string xmlString, DateTimeOffset time, string toastId)
        {
            xmlString.LogDebug($"Create scheduled toast {toastId}");

            try {
                var doc = new XmlDocument();
                doc.LoadXml(xmlString);
                // The Id is what ClearScheduledToast matches on later.
                var toast = new ScheduledToastNotification(doc, time) {Id = toastId};
                var notifier = ToastNotificationManager.CreateToastNotifier();
                notifier.AddToSchedule(toast);
            }
            catch (Exception e) {
                this.LogError($"Failed to schedule a toast notification, {e}");
            }
        }

        public void ClearScheduledToast(string toastId)
        {
            this.LogDebug($"Clear scheduled toast {toastId}");

            try {
                var notifier = ToastNotificationManager.CreateToastNotifier();
                // ToList copies the matches before removal, so the schedule is not changed while
                // it is being enumerated. Every toast with this Id is removed, and none matching
                // is a no-op.
                notifier.GetScheduledToastNotifications().Where(toast => toast.Id == toastId).ToList()
                    .ForEach(toast => notifier.RemoveFromSchedule(toast));
            }
            catch (Exception e) {
                this.LogError($"Failed to clear a scheduled toast notification, {e}");
            }
        }

        public string GetPackageVersion()
        {
            var version = Package.Current.Id.Version;
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }
    }
}
