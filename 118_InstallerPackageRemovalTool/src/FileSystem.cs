/*
 * Static helpers for deleting, creating, copying, zipping and extracting files and folders. Each
 * one catches any exception and reports success or failure as a message to the optional logger
 * rather than throwing. CopyFile creates the destination's folder before copying. CopyFolder
 * builds on CopyFile and retries failed copies about once a second until they all succeed or a
 * timeout passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace InstallerPackageRemovalTool
{
    class FileSystem
    {
        /// <summary>
        /// A missing file is skipped without any log line, so the log tells a deleted file apart
        /// from one that was never there.
        /// </summary>
        public static void DeleteFile(string filePath, Action<string> logger)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    logger?.Invoke($"Deleted file \"{filePath}\"");
                }
            }
            catch (Exception e)
            {
                logger?.Invoke($"Could not delete file \"{filePath}\" because of error \"{e.Message}\"");
            }
        }

        /// <summary>
        /// With recursive false, Directory.Delete throws on a non-empty folder; that error is
        /// caught and only logged.
        /// </summary>
        public static void DeleteFolder(string folderPath, bool recursive, Action<string> logger = null)
        {
            try
            {
                if (Directory.Exists(folderPath))
                {
                    Directory.Delete(folderPath, recursive);
                    logger?.Invoke($"Deleted folder \"{folderPath}\"{(recursive ? " recursively" : "")}");
                }
            }
            catch (Exception e)
            {
                logger?.Invoke($"Could not delete folder \"{folderPath}\" {(recursive ? "recursively " : "")} because of error \"{e.Message}\"");
            }
        }

        /// <summary>
        /// An existing folder is left alone with no log line; Directory.CreateDirectory also
        /// creates any missing parent folders along the path.
        /// </summary>
        public static void CreateFolder(string folderPath, Action<string> logger)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    logger?.Invoke($"Created folder \"{folderPath}\"");
                }
            }
            catch (Exception e)
            {
                logger?.Invoke($"Could not create folder \"{folderPath}\" ({e.Message})");
            }
        }

        /// <summary>
        /// Returns true only when File.Copy succeeds, which lets CopyFolder collect the failures
        /// and retry them.
        /// </summary>
        public static bool CopyFile(string sourceFilePath, string destFilePath, bool overwrite, Action<string> logger)
        {
            // The destination's folder is made first so that copying into a new tree works. A
            // failure there is only logged, and the copy below then fails and returns false.
            CreateFolder(Path.GetDirectoryName(destFilePath), logger);
            try
            {
                File.Copy(sourceFilePath, destFilePath, overwrite);
                logger?.Invoke($"Copied file \"{sourceFilePath}\" to \"{destFilePath}\"");
            }
            catch (Exception e)
            {
                logger?.Invoke($"Could not copy \"{sourceFilePath}\" to \"{destFilePath}\" ({e.Message})");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies only the files directly inside the source folder, not subfolders, keeping each
        /// file name. Any file still failing when the timeout passes is dropped, and the only
        /// record of it is its per-file log lines.
        /// </summary>
        public static void CopyFolder(string sourceFolderPath, string replicaFolderPath, TimeSpan accessibilityTimeout, Action<string> logger)
        {
            FileSystem.CreateFolder(replicaFolderPath, logger);
            try
            {
                // The deadline is checked only before each round, so a round that has started can
                // run past it.
                DateTime giveUpTime = DateTime.Now + accessibilityTimeout;
                // A missing or unreadable source folder throws, and the outer catch logs it.
                IEnumerable<string> filesToCopyPaths = Directory.EnumerateFiles(sourceFolderPath);
                while (filesToCopyPaths.Any() && DateTime.Now < giveUpTime)
                {
                    List<string> failedToCopy = new List<string>();
                    foreach (string sourcePath in filesToCopyPaths)
                    {
                        if (!FileSystem.CopyFile(sourcePath, Path.Combine(replicaFolderPath, Path.GetFileName(sourcePath)), overwrite: true, logger))
                        {
                            failedToCopy.Add(sourcePath);
                            continue;
                        }
                    }
                    if (failedToCopy.Any())
                    {
                        logger?.Invoke($"Will retry to copy {failedToCopy.Count} files in a while");
                        // The next round retries only the failures. For example, if 2 of 10 files
                        // fail, the next round copies just those 2, overwriting any partial
                        // copies.
                        filesToCopyPaths = failedToCopy;
                        Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                    }
                    else
                    {
                        //Copy went well
                        filesToCopyPaths = Enumerable.Empty<string>();
                    }
                }
            }
            catch (Exception e)
            {
                logger?.Invoke($"Could not copy folder \"{sourceFolderPath}\" to folder \"{replicaFolderPath}\" ({e.Message})");
            }
        }

        /// <summary>
        /// ZipFile.CreateFromDirectory throws if the zip file already exists; that error is caught
        /// and logged like any other.
        /// </summary>
        public static void ZipFolder(string sourceFolderPath, string zipFilePath, Action<string> logger)
        {
            try
            {
                ZipFile.CreateFromDirectory(sourceFolderPath, zipFilePath);
                logger?.Invoke($"Created zip file \"{zipFilePath}\" from folder \"{sourceFolderPath}\"");
            }
            catch (Exception e)
            {
                logger?.Invoke($"Could not create zip \"{zipFilePath}\" from folder \"{sourceFolderPath}\" ({e.Message})");
            }
        }

        /// <summary>
        /// Extraction fails when a file it would write already exists in the destination; the error
        /// is caught and logged.
        /// </summary>
        public static void ExtractZip(string sourceZipFilePath, string destinationFolderPath, Action<string> logger)
        {
            try
            {
                ZipFile.ExtractToDirectory(sourceZipFilePath, destinationFolderPath);
                logger?.Invoke($"Extracted zip file \"{sourceZipFilePath}\" to folder \"{destinationFolderPath}\"");
            }
            catch (Exception e)
            {
                logger?.Invoke($"Could not extract zip \"{sourceZipFilePath}\" to \"{destinationFolderPath}\" ({e.Message})");
            }
        }
    }
}
