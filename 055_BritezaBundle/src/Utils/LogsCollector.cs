/*
 * Lets the user save the log folder as a zip archive. CollectLogsDialog asks for a target path,
 * starting in the desktop folder with a fixed file name. SafelyCreateZipFromDirectory then writes
 * one archive entry per file. A failure in either step is caught and logged by the dialog method,
 * not rethrown.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using Microsoft.Win32;
using Briteza.Bundle.Models.Configuration;

namespace Briteza.Bundle.Utils
{
    public static class LogsCollector
    {
        public static void CollectLogsDialog()
        {
            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = DefaultZipFolder, FileName = ZipFile, AddExtension = true, DefaultExt = "zip"
            };

            try
            {
                // ShowDialog returns a nullable bool, and only an explicit true (the user
                // confirmed) starts zipping.
                if (saveFileDialog.ShowDialog() == true)
                {
                    var archivePath = saveFileDialog.FileName;
                    Trace.TraceInformation("Saving logs to: " + archivePath);
                    SafelyCreateZipFromDirectory(SourceFolder, archivePath);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError($"Failed to zip the logs!\n{e}");
            }
        }

        private static void SafelyCreateZipFromDirectory(string sourceFolder, string zipFilePath)
        {
            // FileMode.Create overwrites an existing archive at the chosen path.
            using (var stream = new FileStream(zipFilePath, FileMode.Create))
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    // Only files directly in the folder are added; subfolders are not walked.
                    foreach (var filePath in Directory.GetFiles(sourceFolder))
                    {
                        var fileName = Path.GetFileName(filePath);
                        var entry = archive.CreateEntry(fileName);
                        entry.LastWriteTime = File.GetLastWriteTime(filePath);
                        // ReadWrite sharing lets this read log files that are still open for
                        // writing elsewhere.
                        using (var logFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read,
                            FileShare.ReadWrite))
                        using (var stream2 = entry.Open())
                        {
                            logFileStream.CopyTo(stream2);
                        }
                    }
                }
            }
        }

        #region Public properties

        private static readonly string DefaultZipFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        private static readonly string DefaultZipFileName =
            $"Computer Control Bundle_{Constants.BundleId}_Logs.zip";

        public static string SourceFolder { get; set; } = Config.Paths.BundleLogsFolderPath;

        /// <summary>
        /// This default relies on DefaultZipFileName being initialized first. Static initializers
        /// run in textual order, so that field must stay declared above this one.
        /// </summary>
        public static string ZipFile { get; set; } = DefaultZipFileName;

        #endregion
    }
}
