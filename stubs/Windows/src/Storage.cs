// Stands in for the Windows Runtime application-model APIs (Windows.ApplicationModel, Windows.Storage,
// Windows.Management.*, Windows.System launcher). A desktop process here has no package identity:
// Package.Current and ApplicationData.Current throw as they do for an unpackaged process, and no
// package is installed. Folders are plain directories under the user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public string FullName { get; internal set; }
        public string FamilyName { get; internal set; }
        public PackageVersion Version { get; internal set; }
    }

    public sealed class Package
    {
        internal Package()
        {
        }

        public PackageId Id { get; } = new PackageId();
        public DateTimeOffset InstalledDate { get; internal set; }

        /// <summary>
        /// Throws: the process runs without package identity.
        /// </summary>
        public static Package Current => throw new InvalidOperationException("The process has no package identity.");
    }
}

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3
    }

    public interface IStorageItem
    {
        string Path { get; }
        string Name { get; }
    }

    public interface IStorageFile : IStorageItem
    {
    }

    public sealed class StorageFolder : IStorageItem
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string Name => global::System.IO.Path.GetFileName(Path);
    }

    public sealed class StorageFile : IStorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string Name => global::System.IO.Path.GetFileName(Path);

        /// <summary>
        /// Application URIs (ms-appx) name files of the app's package; an unpackaged process has
        /// none.
        /// </summary>
        public static Task<StorageFile> GetFileFromApplicationUriAsync(Uri uri) =>
            Task.FromException<StorageFile>(new FileNotFoundException("The process has no package to read the file from.", uri?.ToString()));
    }

    public sealed class ApplicationDataContainer
    {
        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();
    }

    public sealed class ApplicationData
    {
        private readonly string _root;

        internal ApplicationData(string root)
        {
            _root = root;
        }

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
        public StorageFolder LocalFolder => new StorageFolder(global::System.IO.Path.Combine(_root, "LocalState"));

        public event Windows.Foundation.TypedEventHandler<ApplicationData, object> DataChanged;

        /// <summary>
        /// Throws: the process runs without package identity.
        /// </summary>
        public static ApplicationData Current => throw new InvalidOperationException("The process has no package identity.");

        public StorageFolder GetPublisherCacheFolder(string folderName) =>
            new StorageFolder(global::System.IO.Path.Combine(_root, "PublisherCache", folderName));

        public void SignalDataChanged() => DataChanged?.Invoke(this, null);
    }

    /// <summary>
    /// The user's Downloads folder (under the home folder here).
    /// </summary>
    public static class DownloadsFolder
    {
        public static Task<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            var path = Path.Combine(downloads, desiredName);
            for (var i = 2; option == CreationCollisionOption.GenerateUniqueName && Directory.Exists(path); i++)
            {
                path = Path.Combine(downloads, $"{desiredName} ({i})");
            }
            if (option == CreationCollisionOption.FailIfExists && Directory.Exists(path))
            {
                return Task.FromException<StorageFolder>(new IOException($"{path} exists."));
            }
            Directory.CreateDirectory(path);
            return Task.FromResult(new StorageFolder(path));
        }
    }
}

namespace Windows.Management.Core
{
    public static class ApplicationDataManager
    {
        /// <summary>
        /// Throws: no package of that family is installed here.
        /// </summary>
        public static Windows.Storage.ApplicationData CreateForPackageFamily(string packageFamilyName) =>
            throw new ArgumentException($"No package family {packageFamilyName} is installed.", nameof(packageFamilyName));
    }
}

namespace Windows.Management.Deployment
{
    /// <summary>
    /// Finds no installed packages.
    /// </summary>
    public sealed class PackageManager
    {
        public IEnumerable<Windows.ApplicationModel.Package> FindPackagesForUser(string userSecurityId, string packageName, string packagePublisher) =>
            new Windows.ApplicationModel.Package[0];

        public IEnumerable<Windows.ApplicationModel.Package> FindPackagesForUser(string userSecurityId, string packageFamilyName) =>
            new Windows.ApplicationModel.Package[0];
    }
}

namespace Windows.System
{
    public enum LaunchQuerySupportType
    {
        Uri = 0,
        UriForResults = 1
    }

    public enum LaunchQuerySupportStatus
    {
        Available = 0,
        AppNotInstalled = 1,
        AppUnavailable = 2,
        NotSupported = 3,
        Unknown = 4
    }

    /// <summary>
    /// No app is registered for any URI scheme or file type here, so nothing is launched.
    /// </summary>
    public static class Launcher
    {
        public static Task<bool> LaunchUriAsync(Uri uri) => Task.FromResult(false);
        public static Task<bool> LaunchFileAsync(Windows.Storage.IStorageFile file) => Task.FromResult(false);
        public static Task<LaunchQuerySupportStatus> QueryUriSupportAsync(Uri uri, LaunchQuerySupportType launchQuerySupportType) =>
            Task.FromResult(LaunchQuerySupportStatus.AppNotInstalled);
    }
}
