/*
 * Maps a directory on disk to the storage interface, creating the directory and granting access on
 * construction. Factory methods choose the per-user, temporary or machine-wide root. Folder,
 * SubFolders and Files then build child storages and files from paths under it. Nothing is cached,
 * so every property read goes back to the disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Shared.Utils.IO.Filesystem;

namespace Tobii.Statistics.Client.Utils.IO.Filesystem
{
    public class FolderStorage : IFolderStorage
    {
        private readonly string _root;
        private readonly ILogger _logger;
        /// <summary>
        /// Stays non-null after construction, even when creating the directory fails.
        /// </summary>
        private readonly DirectoryInfo _directory;

        public static IFolderStorage CreateUserStorage(ILogger logger)
        {
            return new FolderStorage(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tobii", "Tobii Interaction Statistics"), logger);
        }

        public static IFolderStorage CreateTempStorage(ILogger logger)
        {
            // GetTempFileName creates an empty temp file, and appending .dir gives a sibling path
            // that can become a directory.
            return new FolderStorage(Path.Combine(Path.GetTempFileName() + ".dir", "Tobii", "Statistics"), logger);
        }

        public static IFolderStorage CreateSystemStorage(ILogger logger)
        {
            var root = @"/Users/Shared";
            var directory = "";

            // If the shared users folder exists, storage goes under its hidden .config folder;
            // otherwise it goes under common application data.
            if (Directory.Exists(root))
            {
                directory = Path.Combine(root, ".config");
            }
            else
            {
                directory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            directory = Path.Combine(directory, "Tobii", "Statistics");
            return new FolderStorage(directory, logger);
        }

        public FolderStorage(string root, ILogger logger)
        {
            _root = root;
            _logger = logger;

            // A failure here is only logged; _directory still wraps the path so Name stays available.
            try
            {
                if (Directory.Exists(_root))
                {
                    _directory = new DirectoryInfo(_root);
                    // Access is granted on every construction, including existing folders and each
                    // child built by SubFolders or Folder.
                    Permissions.GrantAccess(_directory.FullName);
                }
                else
                {
                    _directory = Directory.CreateDirectory(_root);
                    _logger.Info($"Creating Folder: {_root}");
                    Permissions.GrantAccess(_directory.FullName);
                }
            }
            catch (Exception e)
            {
                logger.Warning($"Unable to create directory {_root}. Reason {e.Message}.");
                if (_directory == null)
                {
                    _directory = new DirectoryInfo(_root);
                }
            }
        }

        public string Name
        {
            get { return _directory.Name; }
        }

        public ICollection<IFolderStorage> SubFolders
        {
            get
            {
                // Each subfolder is wrapped in a new FolderStorage, so a listing also re-grants
                // access on every child. It throws if the root itself does not exist.
                return Directory.GetDirectories(_root).Select((s) => (IFolderStorage)new FolderStorage(s, _logger)).ToList();
            }
        }

        public ICollection<IFile> Files
        {
            get
            {
                return Directory.GetFiles(_root).Select((s) => (IFile)new FileImplementation(s)).ToList();
            }
        }

        public IFolderStorage Folder(string name)
        {
            // Creates the child directory on disk immediately, unlike File, which only builds a
            // path.
            return new FolderStorage(Path.Combine(_root, name), _logger);
        }

        public IFile File(string name)
        {
            return new FileImplementation(Path.Combine(_root, name));
        }
    }
}
