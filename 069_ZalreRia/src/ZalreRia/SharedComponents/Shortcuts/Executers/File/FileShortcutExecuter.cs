namespace ZalreRia.SharedComponents.Shortcuts.Executers.File
{
    using System;
    using System.Diagnostics;
    using Shortcuts.File;
    using Shortcuts.Utilities.File;

    public class FileShortcutExecuter : IFileShortcutExecuter
    {
        #region Methods

        /// <summary>
        /// Executes the specified <paramref name="fileShortcut"/>.
        /// </summary>
        /// <param name="fileShortcut">The file shortcut.</param>
        /// <returns>True if the <paramref name="fileShortcut"/> was executed successfully, otherwise False.</returns>
        public bool Execute(FileShortcut fileShortcut)
        {
            if (fileShortcut == null)
            {
                return false;
            }

            return Execute(fileShortcut.File);
        }

        /// <summary>
        /// Executes the file specified by <paramref name="file"/>.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>True if the <paramref name="file"/> was executed successfully, otherwise False.</returns>
        public virtual bool Execute(IFileInformation file)
        {
            // Any failure while launching, including a bad path, returns false instead of
            // throwing.
            if (file == null)
            {
                return false;
            }

            try
            {
                var path = file.Path;
                
                // TargetPath is null for non-shortcuts, and Exists returns false for null, so
                // plain files keep their own path.
                var isTargetPathValid = FileUtils.Exists(file.TargetPath, PathType.File);

                if (file.IsShortcut && isTargetPathValid.HasValue && isTargetPathValid.Value)
                {
                    // We check for the target path instead of just blindly using the file path, in case
                    // the link has an invalid target. In that case, we prefer to fail silently
                    // instead of opening a dialog box on the screen asking the user what to do! 
                    // It's better if nothing happens when they press the button.
                    path = file.TargetPath;
                }
                
                // Arguments come from the link and are null when it has none.
                using (Process.Start(path, file.Arguments))
                {
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
