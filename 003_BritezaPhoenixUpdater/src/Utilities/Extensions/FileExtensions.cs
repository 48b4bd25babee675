/*
 * String extensions for file-system chores: delete, create or recreate a directory, test
 * emptiness, delete a file, copy a folder tree and check a file's MD5. The delete, create and
 * checksum helpers catch exceptions, write them to Trace and return false. CopyFolder lets
 * exceptions propagate.
 */
using Briteza.Common.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Briteza.Phoenix.Updater.Utilities.Extensions
{
    public static class FileExtensions
    {
        /// <summary>
        /// A directory that is already absent counts as success; deletion is recursive.
        /// </summary>
        public static bool DeleteDirectory(this string path)
        {
            if (path.IsWhitespace())
                return false;

            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);

                return true;
            }
            catch (Exception exception)
            {
                Trace.TraceError($"Failed to delete directory: {path}\n{exception}");
                return false;
            }
        }

        /// <summary>
        /// An existing directory counts as success.
        /// </summary>
        public static bool CreateDirectory(this string path)
        {
            if (path.IsWhitespace())
                return false;

            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return true;
            }
            catch (Exception exception)
            {
                Trace.TraceError($"Failed to create directory: {path}\n{exception}");
                return false;
            }
        }

        public static bool RecreateDirectory(this string path)
        {
            // Short-circuits: if deletion fails, nothing is created and false is returned.
            return DeleteDirectory(path) && CreateDirectory(path);
        }

        public static bool IsDirectoryEmpty(this string path)
        {
            // A blank path or a directory that doesn't exist is reported as empty, so callers
            // can't tell those cases apart from a real empty folder.
            if (path.IsWhitespace())
                return true;

            var directoryInfo = new DirectoryInfo(path);
            return !directoryInfo.Exists || !directoryInfo.EnumerateFileSystemInfos("*").Any();
        }

        public static bool DeleteFile(this string path)
        {
            if (path.IsWhitespace())
                return false;

            try
            {
                // A missing file counts as success.
                if (File.Exists(path))
                    File.Delete(path);

                return true;
            }
            catch (Exception exception)
            {
                Trace.TraceError($"Failed to delete file: {path}\n{exception}");
                return false;
            }
        }

        /// <summary>
        /// Copies the files of from into to, creating it, then recurses into each subdirectory
        /// under the same name, so from\a\x.txt becomes to\a\x.txt. Existing files are overwritten,
        /// and the first I/O error aborts the copy and leaves already-copied files in place.
        /// </summary>
        public static void CopyFolder(this string from, string to)
        {
            Copy(Directory.GetFiles(from).ToList(), to);

            foreach (var directory in Directory.GetDirectories(from))
            {
                CopyFolder(directory, Path.Combine(to, new DirectoryInfo(directory).Name));
            }
        }

        public static bool HasMatchingChecksum(this string filePath, string expectedChecksum)
        {
            bool isChecksumMatching;
            try
            {
                Trace.TraceInformation("Comparing checksums. [Expected checksum = " + expectedChecksum + ", File path = " + filePath + "]");
                // Any exception from the comparison is logged and reported as a mismatch.
                isChecksumMatching = HashUtils.CompareMd5Checksum(filePath, expectedChecksum, out var actualChecksum, true);
                Trace.TraceInformation($"Checksum comparison result: {isChecksumMatching}. [Expected checksum = {expectedChecksum}, File checksum = {actualChecksum}]");
            }
            catch (Exception exception)
            {
                Trace.TraceError($"Unknown error while trying to compare/calculate MD5 checksum! {exception.GetType()} : {exception.Message}");
                isChecksumMatching = false;
            }

            return isChecksumMatching;
        }

        private static void Copy(IEnumerable<string> files, string to)
        {
            Directory.CreateDirectory(to);

            foreach (var file in files)
            {
                var targetFilePath = Path.Combine(to, new FileInfo(file).Name);
                File.Copy(file, targetFilePath, true);
            }
        }
    }
}
