/*
 * Applies an update packaged as a .NET assembly whose embedded manifest resources are the files to
 * install. Start queues RunProcess on the thread pool. RunProcess checks that the file exists,
 * calls RenameAndExtractFiles and then fires ProcessFinished whatever the outcome, so the caller
 * reads HasError, ErrorMessage and LogMessage from that handler. Extraction copies the assembly to
 * a temporary name and loads it. It moves each existing target aside under a unique
 * *.update_tempfile name, writes the resource in its place and then updates the product's
 * uninstall registry entry. On failure the moved files are put back before the exception
 * propagates, and leftover temp files in UpdateDirectory are deleted in every case.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Tobii.UpdateNotifier.Wrappers;
using IRegistryHelper = Tobii.Cx.Popup.Common.Utilities.IRegistryHelper;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    public class SelfUpdatingProcess : IAsyncProcess
    {
        private readonly StringBuilder _logMessage = new StringBuilder();

        public SelfUpdatingProcess(string assemblyFile, Software softwareItem, string updateDirectory)
        {
            AssemblyFile = assemblyFile;
            SoftwareItem = softwareItem;
            IsAborted = false;
            UpdateDirectory = updateDirectory;
        }

        public string LogMessage => _logMessage.ToString();
        public string AssemblyFile { get; set; }
        public Software SoftwareItem { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public int ErrorCode { get; set; }
        public bool IsAborted { get; set; }
        public string UpdateDirectory { get; set; }
        /// <summary>
        /// Always reports false and ignores assignments, so callers never treat this step as a
        /// Windows Installer run.
        /// </summary>
        public bool IsUsingWindowsInstaller { get { return false; } set { } }
        public bool RequiresRestart { get; set; }

        public void Start()
        {
            // Returns at once, and the work runs on a pool thread. Completion is reported only
            // through ProcessFinished, which is also raised on that pool thread.
            ThreadPool.QueueUserWorkItem(o => RunProcess());
        }

        public event EventHandler ProcessFinished;

        private void RunProcess()
        {
            try
            {
                if (File.Exists(AssemblyFile))
                {
                    RenameAndExtractFiles(AssemblyFile);
                }
                else
                {
                    HasError = true;
                    ErrorMessage = string.Format("The specified file ({0}) does not exist.", AssemblyFile);
                    LogInternal("The specified file ({0}) does not exist.", AssemblyFile);
                }
            }
            catch (Exception exception)
            {
                // Walks the InnerException chain so that each nested message and stack trace ends
                // up in ErrorMessage, not just the outer wrapper's.
                var errorMessage = string.Empty;
                while (exception != null)
                {
                    errorMessage += Environment.NewLine + Environment.NewLine + exception.Message + Environment.NewLine + exception.StackTrace;
                    exception = exception.InnerException;
                }

                HasError = true;
                ErrorMessage = errorMessage;
                LogInternal("Could not run self update with file {0}{1}{2}", AssemblyFile, Environment.NewLine, errorMessage);
            }
            finally
            {
                // Raised in finally, so ProcessFinished fires on success, on a missing file and on
                // an exception alike; a queue driver that waits for it never stalls.
                EventHelper.Fire(ProcessFinished, this, new EventArgs());
            }
        }

        /// <summary>
        /// Formats only when arguments are given, so a message containing braces but no args is
        /// logged verbatim. Each line goes both to the shared log and to LogMessage.
        /// </summary>
        private void LogInternal(string message, params string[] args)
        {
            if (!string.IsNullOrEmpty(message))
            {
                if (args != null && args.Length > 0)
                {
                    message = string.Format(message, args);
                }

                Log.Info(message);
                _logMessage.AppendLine(message);
            }
        }

        private void RenameAndExtractFiles(string assemblyFile)
        {
            var tempTargetName = GetTempName(assemblyFile);
            // The copy sits next to the source file. A null directory from GetDirectoryName
            // becomes an empty string, so the copy lands in the current directory.
            var tempTargetPath = Path.Combine(Path.GetDirectoryName(assemblyFile) ?? string.Empty, tempTargetName);
            File.Copy(assemblyFile, tempTargetPath);
            // Loads the copy, not the source, so the resources and version below come from the
            // temp file.
            var assembly = Assembly.LoadFile(tempTargetPath);
            var resources = assembly.GetManifestResourceNames();
            // Maps the temporary aside path to the original path, so the catch block can restore
            // each file that was moved.
            var movedFiles = new Hashtable();
            try
            {
                foreach (var resource in resources)
                {
                    // GetTargetPath throws for a resource name that escapes UpdateDirectory. That
                    // exception lands in the catch below and triggers the rollback.
                    var fullOldPath = GetTargetPath(resource);
                    if (File.Exists(fullOldPath))
                    {
                        // Example: resource "a.dll" is moved to "a.dll.<guid>.update_tempfile" in
                        // UpdateDirectory, freeing the original path for the new file.
                        var fullTempPath = Path.Combine(UpdateDirectory, GetTempName(resource));
                        File.Move(fullOldPath, fullTempPath);
                        movedFiles[fullTempPath] = fullOldPath;
                    }

                    using (var manifestResourceStream = assembly.GetManifestResourceStream(resource))
                    using (Stream fileStream = new FileStream(fullOldPath, FileMode.CreateNew))
                    {
                        // A null stream still leaves the empty file created above in place.
                        if (manifestResourceStream != null)
                        {
                            int nextByte;
                            while ((nextByte = manifestResourceStream.ReadByte()) != -1)
                            {
                                fileStream.WriteByte((byte)nextByte);
                            }
                        }
                    }
                }
                // Correct version number
                var productCode = SoftwareItem != null ? SoftwareItem.ProductCode : string.Empty;
                if (!string.IsNullOrEmpty(productCode))
                {
                    var productPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + productCode;
                    using (var productRegistryHelper = WrapperFactory.GetRegistryHelper(Microsoft.Win32.RegistryHive.LocalMachine, productPath))
                    {
                        var fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                        productRegistryHelper.WriteKey("DisplayVersion", string.Concat(fileVersion.FileMajorPart, ".", fileVersion.FileMinorPart, ".", fileVersion.FileBuildPart, ".", fileVersion.FilePrivatePart), true);
                        productRegistryHelper.WriteKey("Publisher", "Tobii Peltemex", true);
                        var displayName = productRegistryHelper.ReadKey("DisplayName");
                        // The Contains check makes the rename below run only once. After the
                        // display name holds the publisher word, the Replace is skipped on later
                        // updates.
                        if (!displayName.Contains("Peltemex"))
                        {
                            // Display name is outdated, sync it up
                            displayName = displayName.Replace("Tobii ", "Tobii Peltemex ");
                            productRegistryHelper.WriteKey("DisplayName", displayName, true);
                        }

                        //Append hardcoded values
                        productRegistryHelper.WriteKey("HelpLink", "http://www.vendor.example", false);
                        productRegistryHelper.WriteKey("URLInfoAbout", "http://www.vendor.example", false);
                    }
                }
            }
            catch
            {
                // Rolls back by deleting each newly written file at its original path and moving
                // the saved copy back. Files never moved aside are not restored.
                foreach (DictionaryEntry movedFile in movedFiles)
                {
                    var key = movedFile.Value as string;
                    var value = movedFile.Key as string;
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    {
                        if (File.Exists(key))
                        {
                            File.Delete(key);
                        }
                        File.Move(value, key);
                    }
                }
                
                // Rethrows after the rollback so that RunProcess still records the error and fires
                // ProcessFinished.
                throw;
            }
            finally
            {
                // On success this deletes the moved-aside originals; after a rollback it removes
                // whatever temp files remain.
                CleanupTemporaryFiles();
            }
        }

        /// <summary>
        /// The GUID makes each name unique, so repeated updates never collide with a leftover temp
        /// file.
        /// </summary>
        private static string GetTempName(string oldName)
        {
            return $"{oldName}.{Guid.NewGuid()}.update_tempfile";
        }

        /// <summary>
        /// Combines the resource name with UpdateDirectory and requires that the full resolved path
        /// stays inside that directory.
        /// </summary>
        private string GetTargetPath(string resource)
        {
            var targetPath = Path.Combine(UpdateDirectory, resource);
            // An empty UpdateDirectory is measured against the current directory.
            var baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(UpdateDirectory) ? "." : UpdateDirectory);
            // The trailing separator stops a sibling such as "C:\AppOther" from passing the prefix
            // test for "C:\App".
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseDirectory += Path.DirectorySeparatorChar;
            }

            // Example: resource "..\x.dll" resolves above UpdateDirectory, fails this test and
            // throws InvalidDataException.
            if (!Path.GetFullPath(targetPath).StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"The resource name ({resource}) does not resolve to a file in {UpdateDirectory}.");
            }

            return targetPath;
        }

        // Try to delete any leftover temporary files.
        internal void CleanupTemporaryFiles()
        {
            // Each delete is attempted on its own, and the listed exceptions are swallowed so that
            // one undeletable file does not stop the rest.
            foreach (var tempFile in Directory.GetFiles(UpdateDirectory, "*.update_tempfile"))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                catch (SecurityException) { }
            }
        }
    }
}
