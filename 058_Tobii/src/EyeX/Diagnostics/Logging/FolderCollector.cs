using Tobii.Tech.NETCommon.Logging;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Tobii.EyeX.Diagnostics.Logging
{
    /// <summary>
    /// This class is used to collect files from a folder and all its subfolders
    /// </summary>
    public class FolderCollector : IDataCollector
    {
        private readonly string _folderName;

        public string Category { get; private set; }

        private DataCollectorReporter _logger;

        /// <summary>
        /// Each pattern is searched separately. A file that matches two patterns is copied twice,
        /// and the second CopyTo throws because the destination exists; that error is logged and
        /// skipped.
        /// </summary>
        private readonly string[] _filePatterns;

        private readonly bool _includeSubfolders;

        /// <summary>
        /// Only files written strictly after this time are copied. The shorter constructors pass
        /// DateTime.MinValue, which admits every file.
        /// </summary>
        private readonly DateTime _maxAge;

        /// <summary>
        /// Zero or less means no count limit.
        /// </summary>
        private readonly int _maxCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderCollector"/> class.
        /// </summary>
        /// <param name="category">Category for new data collector</param>
        /// <param name="folderName">The path to the folder to be harvested</param>
        /// <param name="includeSubfolders">Specifies if harvest should include subfolders</param>
        public FolderCollector(string category, string folderName, bool includeSubfolders)
            : this(category, folderName, includeSubfolders, new[] { "*" })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderCollector"/> class.
        /// </summary>
        /// <param name="category">Category for new data collector</param>
        /// <param name="folderName">The path to the folder to be harvested</param>
        /// <param name="includeSubfolders">Specifies if harvest should include subfolders</param>
        /// <param name="filePattern">Specifies the file pattern to select files to copy.</param>
        public FolderCollector(string category, string folderName, bool includeSubfolders, string[] filePattern)
            : this(category, folderName, includeSubfolders, filePattern, DateTime.MinValue, 0)
        {
        }

         /// <summary>
        /// Initializes a new instance of the <see cref="FolderCollector"/> class.
        /// </summary>
        /// <param name="category">Category for new data collector</param>
        /// <param name="folderName">The path to the folder to be harvested</param>
        /// <param name="includeSubfolders">Specifies if harvest should include subfolders</param>
        /// <param name="filePattern">Specifies the file pattern to select files to copy.</param>
        /// <param name="maxCount">Only the MaxCount newest files will be copied</param>
        public FolderCollector(string category, string folderName, bool includeSubfolders, string[] filePattern, int maxCount)
            : this(category, folderName, includeSubfolders, filePattern, DateTime.MinValue, maxCount)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderCollector"/> class.
        /// </summary>
        /// <param name="category">Category for new data collector</param>
        /// <param name="folderName">The path to the folder to be harvested</param>
        /// <param name="includeSubfolders">Specifies if harvest should include subfolders</param>
        /// <param name="filePattern">Specifies the file pattern to select files to copy.</param>
        /// <param name="lastWriteTime">Specifies the oldest date for after which files should be collected</param>
        public FolderCollector(string category, string folderName, bool includeSubfolders, string[] filePattern, DateTime lastWriteTime)
            : this(category, folderName, includeSubfolders, filePattern, lastWriteTime, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderCollector"/> class.
        /// </summary>
        /// <param name="category">Category for new data collector</param>
        /// <param name="folderName">The path to the folder to be harvested</param>
        /// <param name="includeSubfolders">Specifies if harvest should include subfolders</param>
        /// <param name="filePattern">Specifies the file pattern to select files to copy.</param>
        /// <param name="lastWriteTime">Specifies the oldest date for after which files should be collected</param>
        /// <param name="maxCount">Only the MaxCount newest files will be copied</param>
        public FolderCollector(string category, string folderName, bool includeSubfolders, string[] filePattern, DateTime lastWriteTime, int maxCount)
        {
            // Set input parameters
            Category = category;
            _folderName = folderName;
            _includeSubfolders = includeSubfolders;
            _filePatterns = filePattern;
            _maxAge = lastWriteTime;
            _maxCount = maxCount;
        }

        /// <summary>
        /// Gets the comparer to use when sorting files found in a folder
        /// </summary>
        public System.Collections.Generic.Comparer<FileInfo> GetListComparer
        {
            get
            {
                // With a count limit, files sort by last write time, newest first, so that Take
                // keeps the newest files. Without a limit, names sort ascending. A new comparer is
                // built on every get.
                return _maxCount > 0 ? Comparer<FileInfo>.Create((x, y) => y.LastWriteTimeUtc.CompareTo(x.LastWriteTimeUtc))
                    : Comparer<FileInfo>.Create((x, y) => string.CompareOrdinal(x.Name, y.Name));
            } 
        }

        /// <summary>
        /// Copy files from one folder to another - subfolder are also copied. The Operation will not log anything when executed.
        /// </summary>
        /// <param name="outputFolder">The path to the destination folder where data should be stored</param>
        public void Harvest(string outputFolder)
        {
            Harvest(outputFolder, null);
        }

        /// <summary>
        /// Copy files from one folder to another - subfolder are also copied. The Operation will log actions and results.
        /// </summary>
        /// <param name="outputFolder">The path to the destination folder where data should be stored</param>
        /// <param name="logger">A class for logging messages</param>
        public void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            _logger = logger;

            // A missing root folder ends the harvest without copying or logging anything.
            var dirInfo = new DirectoryInfo(_folderName);

            if (!dirInfo.Exists)
            {
                return;
            }

            // Patterns form the outer loop, so the whole folder tree is walked once for each
            // pattern.
            foreach (var filter in _filePatterns)
            {
                GetFilesInDirectory(outputFolder, dirInfo, filter);
            }
        }

        /// <summary>
        /// Gets files in the specified directory, using a filter file pattern.
        /// </summary>
        /// <param name="outputFolder">The output folder</param>
        /// <param name="inputDir">The input directory</param>
        /// <param name="filter">The file filter</param>
        private void GetFilesInDirectory(string outputFolder, DirectoryInfo inputDir, string filter)
        {
            // Only this level is listed; the recursion below handles subfolders. The sort and the
            // count limit therefore apply per folder and per pattern, not across the whole tree.
            var validFiles = inputDir.GetFiles(filter, SearchOption.TopDirectoryOnly).ToList();

            validFiles.Sort(this.GetListComparer);

            CopyFiles(outputFolder, validFiles);

            if (!_includeSubfolders)
            {
                return;
            }

            foreach (var subDir in inputDir.GetDirectories("*.*", SearchOption.TopDirectoryOnly))
            {
                // The output mirrors the input folder structure. A destination subfolder is only
                // created in CopyFiles when a file is actually copied into it.
                GetFilesInDirectory(Path.Combine(outputFolder, subDir.Name), subDir, filter);
            }
        }

        /// <summary>
        /// Copy files from one folder to another.
        /// </summary>
        /// <param name="outputFolder">The output folder</param>
        /// <param name="files">The files to be copied</param>
        private void CopyFiles(string outputFolder, List<FileInfo> files)
        {
            // Returning here means folders with no matches never get an output directory.
            if (files == null || files.Count == 0)
            {
                return;
            }

            // The age filter runs before Take, so the count limit only counts files newer than
            // _maxAge.
            var filesToHarvest = files.Where(f => f.LastWriteTime > _maxAge).Take(_maxCount > 0 ? _maxCount : files.Count);

            foreach (var file in filesToHarvest)
            {
                try
                {
                    // Copy file to output folder
                    string destinationFile = Path.Combine(outputFolder, file.Name);

                    if (_logger != null)
                    {
                        _logger.Log(String.Format(CultureInfo.InvariantCulture, "Copying \"{0}\" to \"{1}\"", file.FullName, destinationFile));
                    }

                    var outputFileInfo = new FileInfo(destinationFile);

                    // Create folder if required
                    if (outputFileInfo.Directory != null && !outputFileInfo.Directory.Exists)
                    {
                        // The directory is created on demand for the first file copied into it.
                        outputFileInfo.Directory.Create();
                    }

                    // Without the overwrite flag, CopyTo throws if the destination exists; the
                    // catch below handles it.
                    file.CopyTo(destinationFile);
                }
                catch (Exception e)
                {
                    // A failure on one file is logged and the loop moves on. With no logger, the
                    // failure is dropped silently.
                    if (_logger != null)
                    {
                        _logger.Log(e.Message);
                    }
                }
            }
        }
    }
}
