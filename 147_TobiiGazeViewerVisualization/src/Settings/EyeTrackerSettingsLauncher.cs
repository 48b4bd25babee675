/*
 * Finds an installed eye tracker settings application and starts it. Four candidates are located
 * through string values under HKEY_LOCAL_MACHINE, and one through a fixed folder under Program
 * Files. A candidate counts only if its path is non-empty, the file exists and SourceContext does
 * not exclude it. IsSettingsApplicationAvailable and LaunchEyeTrackerSettings test the same five
 * candidates in the same order with the same exclusions, so a change to one must be mirrored in
 * the other. Both read SourceContext, so set it before calling either.
 */
using Microsoft.Win32;

using System.Diagnostics;
using System.IO;

using Tobii.GazeViewer.Common;

namespace Tobii.GazeViewer.Visualization.Settings
{
    /// <summary>
    /// This class supports launching eye tracker settings, including:
    /// 
    /// * Tobii Windows Control
    /// * Gaze Point Settings
    /// * Eye Tracking Core Windows Service
    /// 
    /// </summary>
    public static class EyeTrackerSettingsLauncher
    {
        #region Tobii Windows Control Settings

        private const string WindowsControlSettingsExecutablePathValueName = "ExecutablePath";

        private const string WindowsControlSettingsRegistryPath = @"Software\Tobii\WindowsControlSettings";

        /// <summary>
        /// Command-line arguments passed when starting Windows Control settings; Gaze Point passes
        /// the same string.
        /// </summary>
        private const string WindowsControlSettingsParameter = @"-l EyeTracking.Calibration";

        #endregion

        #region Gaze Point Settings

        private const string GazePointSettingsExecutablePathValueName = "ExecutablePath";

        private const string GazePointSettingsRegistryPath = @"Software\Tobii\GazePointSettings";

        private const string GazePointSettingsParameter = @"-l EyeTracking.Calibration";

        #endregion

        #region EyeX Settings

        /// <summary>
        /// The EyeX path is built from these three names rather than read from the registry, giving
        /// Program Files\Tobii\Tobii EyeX\Tobii.EyeX.Settings.exe.
        /// </summary>
        private const string TobiiProgramFilesFolderName = @"Tobii";

        private const string EyeXSettingsFolderName = @"Tobii EyeX";

        private const string EyeXSettingsExecutableFileName = @"Tobii.EyeX.Settings.exe";      

        #endregion
       
        #region Gaze Interaction Settings

        /// <summary>
        /// Unlike the other registry candidates, Gaze Interaction stores its path under the value
        /// name EyeControlOptionsPath.
        /// </summary>
        private const string GazeInteractionSettingsExecutablePathValueName = "EyeControlOptionsPath";

        private const string GazeInteractionSettingsRegistryPath = @"Software\Tobii\Eye Control Suite";

        private const string GazeInteractionSettingsParameter = @"-showsettings";

        #endregion

        #region Core Eye Tracking

        /// <summary>
        /// The core entry is started without arguments, so it has no parameter constant.
        /// </summary>
        private const string EyeTrackingCoreSettingsExecutablePathValueName = "TobiiEyeTrackingStartupPath";

        private const string EyeTrackingCoreSettingsRegistryPath = @"Software\Tobii\EyeX";

        #endregion

        /// <summary>
        /// Decides which candidates may be used. LeaptopOnly rules out every candidate except Gaze
        /// Interaction, and LeaptopEngineOnly rules out only Gaze Interaction. Any other value
        /// excludes nothing.
        /// </summary>
        public static SourceContext SourceContext
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true as soon as one candidate passes, checking in the same order as
        /// LaunchEyeTrackerSettings, so false means a launch would start nothing. Each path
        /// property is evaluated anew on every access, so every query reads the registry and the
        /// disk again.
        /// </summary>
        public static bool IsSettingsApplicationAvailable
        {
            get
            {
                // A settings application is available when its executable can be located and exists on disk.
                if (!string.IsNullOrEmpty(WindowsControlSettingsExecutablePath) && File.Exists(WindowsControlSettingsExecutablePath)
                    && SourceContext != SourceContext.LeaptopOnly)
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(GazePointSettingsExecutablePath) && File.Exists(GazePointSettingsExecutablePath)
                    && SourceContext != SourceContext.LeaptopOnly)
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(EyeXSettingsExecutablePath) && File.Exists(EyeXSettingsExecutablePath)
                    && SourceContext != SourceContext.LeaptopOnly)
                {
                    return true;
                }
                // Gaze Interaction is the one candidate kept under LeaptopOnly and the one skipped
                // under LeaptopEngineOnly.
                if (!string.IsNullOrEmpty(GazeInteractionSettingsExecutablePath) && File.Exists(GazeInteractionSettingsExecutablePath)
                    && SourceContext != SourceContext.LeaptopEngineOnly)
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(EyeTrackingCoreSettingsExecutablePath) && File.Exists(EyeTrackingCoreSettingsExecutablePath) 
                    && SourceContext != SourceContext.LeaptopOnly)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Opens the key on every read and disposes it before returning. It returns null when the
        /// key is missing, or when the value is absent or not a string.
        /// </summary>
        private static string WindowsControlSettingsExecutablePath
        {
            get
            {
                string result = null;

                using (RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(WindowsControlSettingsRegistryPath))
                {
                    if (hklmKey != null)
                    {
                        result = hklmKey.GetValue(WindowsControlSettingsExecutablePathValueName) as string;
                    }
                }

                return result;
            }
        }
        
        /// <summary>
        /// Same lookup as WindowsControlSettingsExecutablePath, against the Gaze Point key.
        /// </summary>
        private static string GazePointSettingsExecutablePath
        {
            get
            {
                string result = null;

                using (RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(GazePointSettingsRegistryPath))
                {
                    if (hklmKey != null)
                    {
                        result = hklmKey.GetValue(GazePointSettingsExecutablePathValueName) as string;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns null only when the folder is missing. If the folder exists, the path is returned
        /// even when the executable is absent, so callers still need File.Exists.
        /// </summary>
        private static string EyeXSettingsExecutablePath
        {
            get
            {
                string tobiiFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles),
                                                  Path.Combine(TobiiProgramFilesFolderName, EyeXSettingsFolderName));
                                
                if (!Directory.Exists(tobiiFolder))
                {
                    return null;
                }

                return Path.Combine(tobiiFolder, EyeXSettingsExecutableFileName);
            }
        }

        /// <summary>
        /// Same registry lookup pattern, reading EyeControlOptionsPath under the Eye Control Suite
        /// key.
        /// </summary>
        private static string GazeInteractionSettingsExecutablePath
        {
            get
            {
                string result = null;

                using (RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(GazeInteractionSettingsRegistryPath))
                {
                    if (hklmKey != null)
                    {
                        result = hklmKey.GetValue(GazeInteractionSettingsExecutablePathValueName) as string;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Same registry lookup pattern, reading TobiiEyeTrackingStartupPath under the EyeX key.
        /// </summary>
        private static string EyeTrackingCoreSettingsExecutablePath
        {
            get
            {
                string result = null;

                using (RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(EyeTrackingCoreSettingsRegistryPath))
                {
                    if (hklmKey != null)
                    {
                        result = hklmKey.GetValue(EyeTrackingCoreSettingsExecutablePathValueName) as string;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Starts at most one application, the first that passes, and returns without doing
        /// anything if none passes. For example, with SourceContext set to LeaptopOnly and both
        /// Windows Control and Gaze Interaction installed, steps 1 to 3 are skipped and Gaze
        /// Interaction starts with -showsettings. Exceptions from Process.Start are not caught
        /// here.
        /// </summary>
        public static void LaunchEyeTrackerSettings()
        {
            // Several settings applications may be installed side by side, so they are tried in order of preference.

            // 1. Windows Control settings.
            if (!string.IsNullOrEmpty(WindowsControlSettingsExecutablePath) && File.Exists(WindowsControlSettingsExecutablePath)
                && SourceContext != SourceContext.LeaptopOnly)
            {
                Process.Start(WindowsControlSettingsExecutablePath, WindowsControlSettingsParameter);
                return;
            }

            // 2. Gaze Point settings.
            if (!string.IsNullOrEmpty(GazePointSettingsExecutablePath) && File.Exists(GazePointSettingsExecutablePath)
                && SourceContext != SourceContext.LeaptopOnly)
            {
                Process.Start(GazePointSettingsExecutablePath, GazePointSettingsParameter);
                return;
            }

            // 3. EyeX settings.
            if (!string.IsNullOrEmpty(EyeXSettingsExecutablePath) && File.Exists(EyeXSettingsExecutablePath)
                && SourceContext != SourceContext.LeaptopOnly)
            {
                // EyeX and core settings are started with no arguments.
                Process.Start(EyeXSettingsExecutablePath);
                return;
            }

            // 4. Gaze Interaction settings.
            if (!string.IsNullOrEmpty(GazeInteractionSettingsExecutablePath) && File.Exists(GazeInteractionSettingsExecutablePath)
                && SourceContext != SourceContext.LeaptopEngineOnly)
            {
                Process.Start(GazeInteractionSettingsExecutablePath, GazeInteractionSettingsParameter);
                return;
            }

            // 5. Eye tracking core settings.
            if (!string.IsNullOrEmpty(EyeTrackingCoreSettingsExecutablePath) && File.Exists(EyeTrackingCoreSettingsExecutablePath)
                && SourceContext != SourceContext.LeaptopOnly)
            {
                Process.Start(EyeTrackingCoreSettingsExecutablePath);
                return;
            }
        }
    }
}
