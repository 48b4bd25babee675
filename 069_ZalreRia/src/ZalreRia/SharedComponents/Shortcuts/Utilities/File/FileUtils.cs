namespace ZalreRia.SharedComponents.Shortcuts.Utilities.File
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using IWshRuntimeLibrary;

    // http://support.microsoft.com/kb/902092
    // http://www.codeproject.com/Articles/1773/Get-uninstall-string-for-msi-created-shortcut
    public static class FileUtils
    {
        #region Const fields

        private const char IconPathAndIndexDelimiter = ',';

        #endregion

        #region Methods

        /// <summary>
        /// Gets the <see cref="IFileInformation"/> for a given file path.
        /// </summary>
        /// <param name="filePath">The path to the file.</param>
        /// <returns>An <see cref="IFileInformation"/> for the file if it exists, otherwise null.</returns>
        public static IFileInformation GetInfo(string filePath)
        {
            // Returns null for a missing or blank path, or when the file information cannot be
            // built.
            if (string.IsNullOrWhiteSpace(filePath) || !Exists(filePath, PathType.File).GetValueOrDefault())
            {
                return null;
            }

            try
            {
                return new FileInformation(new FileInfo(filePath).FullName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Determines whether <paramref name="pathA"/> is the same as <paramref name="pathB"/>.
        /// </summary>
        /// <param name="pathA">The first path.</param>
        /// <param name="pathB">The second path.</param>
        /// <returns>True if <paramref name="pathA"/> and <paramref name="pathB"/> are the same, otherwise False.</returns>
        public static bool IsSamePath(string pathA, string pathB)
        {
            // Two blank paths count as the same. A blank path never matches a non-blank one.
            var isNullOrEmptyVarA = string.IsNullOrWhiteSpace(pathA);
            var isNullOrEmptyVarB = string.IsNullOrWhiteSpace(pathB);

            if (isNullOrEmptyVarA)
            {
                return isNullOrEmptyVarB;
            }

            if (isNullOrEmptyVarB)
            {
                return false;
            }

            // The comparison is ordinal and case-insensitive after both paths are expanded.
            return Path.GetFullPath(pathA).Equals(Path.GetFullPath(pathB), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets an icon from a file or a folder (e.g. .exe / .dll / .cpl). 
        /// </summary>
        /// <param name="filePath">The path to the file to extract the icon from, including the index inside the file (the last index is the *default* icon; index 0 is the first icon). E.g. C:\Windows\System32\main.cpl,0</param>
        /// <returns>The extracted icon as a <see cref="BitmapSource"/> or null if there was no icon to extract.</returns>
        public static BitmapSource GetIcon(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }
            
            var oldValue = IntPtr.Zero;

            try
            {
                // Disables WOW64 file redirection so that System32 paths reach the native folder
                // from a 32-bit process. The finally block restores it on every exit path.
                NativeMethods.Wow64DisableWow64FsRedirection(ref oldValue);
                
                if (Exists(filePath, PathType.File).GetValueOrDefault())
                {
                    // If the path points directly to a file, use Icon.ExtractAssociatedIcon to get the associated icon of the file.
                    // This does not work for .dll's for example.
                    using (var associatedIcon = Icon.ExtractAssociatedIcon(filePath))
                    {
                        return ToBitmapSource(associatedIcon);
                    }
                }

                // If it's not a file, try to split the path and the index of the an icon (e.g. "%Path%\explorer.exe,1")
                var pathAndIndex = SplitIconPathAndIndex(filePath);
                // Gets back null when no part of the path resolves, a single element when there is
                // no comma, or a path and an index.
                if (pathAndIndex == null)
                {
                    return null;
                }

                var path = pathAndIndex[0];
                // -1 marks "no index given": "a.dll" returns null. A non-numeric index falls back
                // to 0, so "a.dll,x" uses icon 0.
                var index = -1;
                if (pathAndIndex.Length > 1 && !int.TryParse(pathAndIndex[1], out index))
                {
                    index = 0;
                }

                if (index == -1)
                {
                    return null;
                }
                
                // Using the API ExtractIcon, returns the icon from a path and index
                var handle = NativeMethods.ExtractIcon(IntPtr.Zero, path, index);
                if (handle == IntPtr.Zero)
                {
                    return null;
                }

                // The handle is copied into the BitmapSource first and only then destroyed.
                // Destroying it before the conversion would leave an invalid handle.
                var icon = ToBitmapSource(Icon.FromHandle(handle));
                NativeMethods.DestroyIcon(handle);
                return icon;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                NativeMethods.Wow64RevertWow64FsRedirection(oldValue);
            }
        }

        /// <summary>
        /// Gets the <see cref="IFileInformation.TargetPath"/> from the shortcut specified by <paramref name="shortcutPath"/>.
        /// </summary>
        /// <param name="shortcutPath">The path to the shortcut.</param>
        /// <returns>The <see cref="IFileInformation.TargetPath"/> from the shortcut specified by <paramref name="shortcutPath"/>.</returns>
        /// <remarks>
        /// The target of an installer (MSI) shortcut is tried first, then the target of a regular shell shortcut.
        /// </remarks>
        public static string GetTargetPathFromShortcut(string shortcutPath)
        {
            var isFile = Exists(shortcutPath, PathType.File);
            if (!isFile.HasValue || !isFile.Value)
            {
                return null;
            }

            // An MSI shortcut has no usable target in the link itself, so the installer API is
            // tried first and the shell link is read only when that fails.
            var path = GetTargetPathFromMsiShortcut(shortcutPath);
            if (string.IsNullOrWhiteSpace(path))
            {
                path = GetTargetPathFromShellShortcut(shortcutPath);
            }

            return GetFullPath(path);
        }

        /// <summary>
        /// Gets the <see cref="IFileInformation.IconPath"/> from the shortcut specified by <paramref name="shortcutPath"/>.
        /// </summary>
        /// <param name="shortcutPath">The shortcut path.</param>
        /// <returns>The path to the icon or null.</returns>
        public static string GetIconPathFromShortcut(string shortcutPath)
        {
            var isFile = Exists(shortcutPath, PathType.File);
            if (!isFile.HasValue || !isFile.Value)
            {
                return null;
            }

            var shortcut = (IWshShortcut)new WshShell().CreateShortcut(shortcutPath);
            if (shortcut == null || string.IsNullOrWhiteSpace(shortcut.IconLocation))
            {
                return null;
            }

            // Icon locations may hold environment variables and a ",index" suffix. GetValidPath
            // keeps the suffix.
            return GetValidPath(Environment.ExpandEnvironmentVariables(shortcut.IconLocation));
        }
        
        /// <summary>
        /// Gets a new path with a temporary file extension.
        /// </summary>
        /// <param name="extension">The extension of the temporary file to create.</param>
        /// <returns>The new path with the temporary file extension.</returns>
        public static string TempFile(string extension)
        {
            // GetTempPath ends with a separator. The extension must include its dot, e.g. ".png"
            // gives "<temp>\<guid>.png".
            return Path.GetTempPath() + Guid.NewGuid() + extension;
        }

        /// <summary>
        /// Ensures the path is valid, returning the actual valid path.
        /// </summary>
        /// <param name="path">The path to make valid</param>
        /// <returns>A valid path.</returns>
        /// <remarks>
        /// This helps deal with the typical 32/64-bit issue:
        /// On some computers the shortcut has C:\Program Files, and on others the application was installed to C:\Program Files (x86). 
        /// The information in the shortcut always points to ProgramFiles.
        /// This needs to resolve the issue.
        /// </remarks>
        public static string GetValidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var oldValue = IntPtr.Zero;
            
            try
            {
                // Redirection is disabled so the existence checks below see the native Program
                // Files and System32 folders.
                NativeMethods.Wow64DisableWow64FsRedirection(ref oldValue);
                
                // Gets icon index from path. A path that is itself an existing file keeps its commas.
                var delimiterIndex = Exists(path, PathType.File).GetValueOrDefault() ? -1 : path.LastIndexOf(IconPathAndIndexDelimiter);
                var pathAndIndex = delimiterIndex < 0
                    ? new[] { path }
                    : new[] { path.Substring(0, delimiterIndex), path.Substring(delimiterIndex + 1) };
                // Only the part after the last comma is kept as the index.
                if (pathAndIndex.Length == 0 || string.IsNullOrWhiteSpace(pathAndIndex[0]))
                {
                    return null;
                }

                path = pathAndIndex[0];

                string index = null;
                if (pathAndIndex.Length > 1)
                {
                    // Add index back on later on
                    index = IconPathAndIndexDelimiter + pathAndIndex[1];
                }

                // Path to the folder and file exists.
                if (Exists(Path.GetDirectoryName(path), PathType.Directory).GetValueOrDefault() && Exists(path, PathType.File).GetValueOrDefault())
                {
                    return path + index;
                }

                // If after all it doesn't exists, we can try to get the right program files path from the registry
                if (path.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.OrdinalIgnoreCase))
                { 
                    var programFilesPath = path.Replace(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), RegistryHelper.GetProgramFilesPath);
                    if (!string.IsNullOrWhiteSpace(programFilesPath))
                    {
                        var newProgramFilesPathFolder = Path.GetDirectoryName(programFilesPath);

                        if (Exists(newProgramFilesPathFolder, PathType.Directory).GetValueOrDefault())
                        {
                            return programFilesPath + index;
                        }
                    }
                }

                // Path doesn't exist
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                NativeMethods.Wow64RevertWow64FsRedirection(oldValue);
            }
        }

        /// <summary>
        /// Gets a full path from <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The (relative) path to expand.</param>
        /// <returns>A full path from <paramref name="path"/>.</returns>
        public static string GetFullPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            try
            {
                // Environment variables are expanded before resolving, so "%WINDIR%\x.exe" becomes
                // an absolute path. A relative path resolves against the current directory.
                return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path));
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets the <see cref="IFileInformation.Arguments"/> from the shortcut path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The arguments of the shortcut or null.</returns>
        public static string GetArgumentsFromShortcut(string path)
        {
            try
            {
                // CreateShortcut reads an existing link without saving anything.
                var shortcut = (IWshShortcut)new WshShell().CreateShortcut(path);
                if (shortcut == null 
                    || string.IsNullOrWhiteSpace(shortcut.Arguments))
                {
                    return null;
                }
                
                return shortcut.Arguments;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Splits the icon path and index from the icon path & index string <paramref name="pathAndIndex"/>.
        /// </summary>
        /// <param name="pathAndIndex">The path and index</param>
        /// <returns>An array containing the icon path and it's index (if valid), otherwise null.</returns>
        public static string[] SplitIconPathAndIndex(string pathAndIndex)
        {
            // The last comma is used, so a path containing commas keeps all but the final part.
            var lastIndexOfDelimiter = pathAndIndex.LastIndexOf(IconPathAndIndexDelimiter);
            if (lastIndexOfDelimiter < 0 || lastIndexOfDelimiter >= pathAndIndex.Length)
            {
                var validPath = GetValidPath(pathAndIndex);
                if (string.IsNullOrWhiteSpace(validPath))
                {
                    return null;
                }

                return new[] { validPath };
            }
            
            // The path before the comma must be an existing file and not a directory, or the whole
            // string is rejected.
            var path = GetValidPath(pathAndIndex.Substring(0, lastIndexOfDelimiter));
            var isFile = Exists(path, PathType.File);
            if (string.IsNullOrWhiteSpace(path) || !isFile.HasValue || !isFile.Value || Exists(path, PathType.Directory).GetValueOrDefault())
            {
                // Error, not a valid path at all!
                return null;
            }
            
            // Process the index - If it's undefined, the default is 0
            var index = "0";
            // A trailing comma, as in "a.dll,", gives index "0".
            if (lastIndexOfDelimiter + 1 < pathAndIndex.Length)
            {
                index = pathAndIndex.Substring(lastIndexOfDelimiter + 1);
            }

            return new[] { path, index };
        }

        /// <summary>
        /// Determines whether the file or directory specified by <paramref name="path"/> exists.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="type">Whether the path is a file or a directory.</param>
        /// <returns>True if it exists, False if it doesn't, null if it could not be determined.</returns>
        public static bool? Exists(string path, PathType type)
        {
            // A blank path is reported as missing (false), not unknown (null).
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            var oldValue = IntPtr.Zero;

            try
            {
                NativeMethods.Wow64DisableWow64FsRedirection(ref oldValue);

                if (type == PathType.File)
                {
                    return System.IO.File.Exists(path);
                }

                if (type == PathType.Directory)
                {
                    return System.IO.Directory.Exists(path);
                }

                // Null means the answer is unknown: either the PathType is unhandled or the check
                // threw.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                NativeMethods.Wow64RevertWow64FsRedirection(oldValue);
            }
        }

        /// <summary>
        /// Gets the target path of an installer (MSI) shortcut.
        /// </summary>
        /// <param name="path">The path to the shortcut.</param>
        /// <returns>The target path or null.</returns>
        private static string GetTargetPathFromMsiShortcut(string path)
        {
            // 39 characters fit a braced GUID string of 38 characters plus the terminator.
            var productCode = new StringBuilder(39);
            var featureId = new StringBuilder(39);
            var componentCode = new StringBuilder(39);
            if (NativeMethods.MsiGetShortcutTarget(path, productCode, featureId, componentCode) != 0)
            {
                return null;
            }

            // 260 is the Windows MAX_PATH. pathLength is passed by reference, and the API updates
            // it.
            var pathLength = 260;
            var componentPath = new StringBuilder(pathLength);
            // Only a component installed locally has a path to run; every other install state
            // gives null.
            if (NativeMethods.MsiGetComponentPath(productCode.ToString(), componentCode.ToString(), componentPath, ref pathLength) != NativeMethods.InstallState.Local)
            {
                return null;
            }

            return componentPath.ToString();
        }

        /// <summary>
        /// Gets the target path of a shell shortcut.
        /// </summary>
        /// <param name="path">The path to the shortcut.</param>
        /// <returns>The target path or null.</returns>
        private static string GetTargetPathFromShellShortcut(string path)
        {
            var shortcut = (IWshShortcut)new WshShell().CreateShortcut(path);
            if (shortcut == null || string.IsNullOrWhiteSpace(shortcut.TargetPath))
            {
                return null;
            }

            return GetFullPath(shortcut.TargetPath);
        }

        /// <summary>
        /// Converts <paramref name="icon"/> to a <see cref="BitmapSource"/>.
        /// </summary>
        /// <param name="icon">The icon to convert.</param>
        /// <returns>The converted icon or null.</returns>
        private static BitmapSource ToBitmapSource(Icon icon)
        {
            // A null or released icon yields null instead of an exception from the conversion.
            if (icon == null || icon.Handle == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
