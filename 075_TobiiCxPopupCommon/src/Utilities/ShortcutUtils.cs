using System;
using System.IO;
using Microsoft.Win32;
using Tobii.Cx.Popup.Common.Logging;
using IWshRuntimeLibrary;
using Tobii.Cx.Popup.Common.Win32;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public static class ShortcutUtils
    {
        private static readonly string StartupShortcutPath =
            Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\";

        /// <summary>
        /// Creates a shortcut that runs on user login in the Startup folder
        /// </summary>
        /// <param name="shortcutName">The shortcut name. If .lnk is appended, only one .lnk will be added to name.</param>
        /// <param name="shortcutTargetPath">The full path target of the shortcut.</param>
        public static void CreateStartupShortcut(string shortcutName, string shortcutTargetPath)
        {
            CreateStartupShortcut(shortcutName, shortcutTargetPath, null);
        }

        /// <summary>
        /// Creates a shortcut in the start menu unders %AppData%\Microsoft\Windows\Start Menu.
        /// </summary>
        /// <param name="shortcutName">The name of the shortcut. If .lnk is appended, only one .lnk will be added to name.</param>
        /// <param name="shortcutTargetPath">The full path of the shortcut.</param>
        /// <param name="iconLocation">The location of the icon shown when the shortcut is displayed.</param>
        /// <param name="productName">The app data product folder name.</param>
        public static bool CreateStartMenuShortcut(string shortcutName, string shortcutTargetPath, string iconLocation, string productName)
        {
            return CreateShortcut(
                shortcutName, shortcutTargetPath, iconLocation, PathsAndConstants.GetUpdateNotifierStartMenuShortcutFolder(productName));
        }

        /// <summary>
        /// Creates a shortcut that runs on user login in the Startup folder
        /// </summary>
        /// <param name="shortcutName">The shortcut name. If .lnk is appended, only one .lnk will be added to name.</param>
        /// <param name="shortcutTargetPath">The full path target of the shortcut.</param>
        /// <param name="iconLocation">The location of the icon shown when the shortcut is displayed.</param>
        public static void CreateStartupShortcut(string shortcutName, string shortcutTargetPath, string iconLocation)
        {
            CreateShortcut(shortcutName, shortcutTargetPath, iconLocation, StartupShortcutPath);   
        }

        private static bool CreateShortcut(string shortcutName, string shortcutTargetPath, string iconLocation, string shortcutFolder)
        {
            if (!WindowsSecurityUtils.IsCurrentUserAdmin)
                return false;

            DeleteShortcut(shortcutName, shortcutFolder);

            IWshShell shell = new WshShellClass();             

            if (!Directory.Exists(shortcutFolder))
            {
                try
                {
                    Directory.CreateDirectory(shortcutFolder);
                }
                catch (IOException e)
                {
                    Log.Warn("Could not create Update Notifier shortcut folder: " + shortcutFolder, e);
                }
            }

            try
            {
                var shortcut = (IWshShortcut) (shortcutName.EndsWith(".lnk") ? shell.CreateShortcut(Path.Combine(shortcutFolder, shortcutName)) : shell.CreateShortcut(Path.Combine(shortcutFolder, shortcutName + ".lnk")));

                if (iconLocation != null)
                    shortcut.IconLocation = iconLocation;

                shortcut.TargetPath = shortcutTargetPath;
                shortcut.WorkingDirectory = Path.GetDirectoryName(shortcutTargetPath);
                shortcut.Save();

                return true;
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.Warn("A directory was not found and shortcut update failed.", ex);
            }
            catch (Exception ex)
            {
                Log.Error("Could not create shortcut", ex);
            }

            return false;
        }

        /// <summary>
        /// Delete the start menu shortcut located under %AppData%\Microsoft\Windows\Start Menu.
        /// </summary>
        /// <param name="shortcutName">The shortcut name without .lnk.</param>
        /// <param name="productName">The application data product folder name.</param>
        /// <returns>Bool indicating success or failure</returns>
        public static bool DeleteStartMenuShortcut(string shortcutName, string productName)
        {
            return DeleteShortcut(shortcutName, PathsAndConstants.GetUpdateNotifierStartMenuShortcutFolder(productName));
        }

        /// <summary>
        /// Deletes a shortcut that runs on user login in the Startup folder
        /// </summary>
        /// <param name="shortcutName">The shortcut name</param>
        public static void DeleteStartupShortcut(string shortcutName)
        {
            DeleteShortcut(shortcutName, StartupShortcutPath);
        }

        private static bool DeleteShortcut(string shortcutName, string shortcutFolder)
        {
            if (!WindowsSecurityUtils.IsCurrentUserAdmin)
                return false;

            string shortcut = shortcutName;
            if (!shortcut.EndsWith(".lnk")) shortcut += ".lnk";

            shortcut = Path.Combine(shortcutFolder, shortcut);

            bool success = true;
            try
            {
                if (System.IO.File.Exists(shortcut))
                    System.IO.File.Delete(shortcut);
            }
            catch (Exception e)
            {
                Log.Error("Could not delete shortcut", e);
                success = false;
            }

            const int HWND_BROADCAST = 0xffff;
            const int WM_SETTINGCHANGE = 0x1A;

            User32.SendMessageTimeout(
                new IntPtr(HWND_BROADCAST),
                WM_SETTINGCHANGE, 
                IntPtr.Zero, 
                null, 
                2,
                100, 
                IntPtr.Zero);

            return success;
        }
    }
}
