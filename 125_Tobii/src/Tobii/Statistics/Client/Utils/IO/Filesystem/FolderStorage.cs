/*
 * Represents a directory on disk as IFolderStorage, creating the directory and granting access
 * when an instance is made. The factories pick the user, temp or system root. Folder and
 * SubFolders return further instances beneath the root, so each of those is created and granted
 * access in turn. File and Files only wrap paths in FileImplementation and create nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tobii.Statistics.Client.Common.Infrastructure;
using System.Security.AccessControl;
using System.Security.Principal;
using Tobii.Statistics.Client.Shared.Utils.IO.Filesystem;

namespace Tobii.Statistics.Client.Utils.IO.Filesystem
{
    public class FolderStorage : IFolderStorage
    {
        private readonly string _root;
        private readonly ILogger _logger;
        private readonly DirectoryInfo _directory;

        public static IFolderStorage CreateUserStorage(ILogger logger)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Gives the roaming application data folder followed by two fixed subfolder names, per
            // user.
            folder = Path.Combine(folder, "Tobii", "Tobii Interaction Statistics");
            return new FolderStorage(folder, logger);
        }

        public static IFolderStorage CreateTempStorage(ILogger logger)
        {
            // GetTempFileName creates an empty, uniquely named file; appending ".dir" yields a
            // distinct path beside it for the folder.
            var folder = Path.GetTempFileName()+".dir";
            folder = Path.Combine(folder, "Tobii", "Statistics");
            return new FolderStorage(folder, logger);
        }

        public static IFolderStorage CreateSystemStorage(ILogger logger)
        {
            var homebrew = "/Users/Shared";
            string folder = "";

            // When /Users/Shared exists, the data goes to a hidden .config folder there; otherwise
            // it goes to the machine-wide application data folder.
            if(Directory.Exists(homebrew)) {
                folder = Path.Combine(homebrew, ".config");
            }
            else {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }

            folder = Path.Combine(folder, "Tobii", "Statistics");

            return new FolderStorage(folder, logger);
        }

        /// <summary>
        /// If creation or granting access fails, the error is only logged; _directory still wraps
        /// the path so Name stays available. SubFolders and Files touch the disk again and throw if the
        /// folder is absent.
        /// </summary>
        public FolderStorage(string root, ILogger logger)
        {
            _root = root;
            _logger = logger;
            try
            {
                if (Directory.Exists(_root))
                {
                    _directory = new DirectoryInfo(_root);
                    // Access is granted on an existing folder here and on a newly created
                    // folder right after it is created.
                    Permissions.GrantAccess(_directory.FullName);
                }
                else
                {
                    // CreateDirectory also creates any missing parent folders, such as both fixed
                    // subfolders beneath the base folder.
                    _directory = Directory.CreateDirectory(_root);
                    _logger.Info(String.Format("Creating Folder: {0}", _root));
                    Permissions.GrantAccess(_directory.FullName);
                }
            }
            catch (Exception e)
            {
                logger.Warning(String.Format("Unable to create directory {0}. Reason {1}.", _root, e.Message));
                // The null check keeps an instance that was already set when the failure came
                // later, for example from GrantAccess.
                if (_directory == null)
                {
                    _directory = new DirectoryInfo(_root);
                }
            }
        }

        public String Name
        {
            get
            {
                return _directory.Name;
            }
        }

        public ICollection<IFolderStorage> SubFolders
        {
            get
            {
                // Each subfolder is wrapped in a new FolderStorage, which repeats the existence
                // check and access grant for it; the list is a fresh snapshot on every read.
                return Directory.GetDirectories(_root)
                    .Select(s => (IFolderStorage)new FolderStorage(s, _logger)).ToList();
            }
        }

        public ICollection<IFile> Files
        {
            get {
                return Directory.GetFiles(_root)
                    .Select(s => (IFile)new FileImplementation(s)).ToList();
            }
        }

        public IFolderStorage Folder(string name)
        {
            // Opening a named subfolder creates it on disk if it does not exist yet.
            var fullname = Path.Combine(_root, name);
            return new FolderStorage(fullname, _logger);
        }

        public IFile File(string name)
        {
            // No file is created or checked here; only the combined path is wrapped.
            return new FileImplementation(Path.Combine(_root, name));
        }
    }
}
