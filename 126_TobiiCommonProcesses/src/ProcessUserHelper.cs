/*
 * Works out which Windows user to act for and where that user's local application data lives. The
 * user's SID is taken from a session's user token when a session id is given, otherwise from a
 * string value under a fixed key in the 32-bit HKLM view, and otherwise from the current identity.
 * That SID then indexes HKEY_USERS. There the user's Shell Folders key, or failing that User Shell
 * Folders, gives the local application data path. The statistics folder and the system
 * configuration file path are built from that path. The methods report failure through a false
 * result and the optional logger.
 */
using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.Tech.NETCommon.Processes
{
    public class ProcessUserHelper : Tobii.Experience.Logging.Abstractions.Statistics.IStatisticsDatabasePath
    {
        /// <summary>
        /// The statistics folder in the acting user's local application data; null when that folder is unknown.
        /// </summary>
        public string DatabasePath => GetLocalAppDataFolder(out var localAppDataPath)
            ? Path.Combine(localAppDataPath, TobiiFolderNameHelper.TobiiFolder, "Statistics")
            : null;

        /// <summary>
        /// Opened read-only in HKLM's 32-bit view. When it holds a CustomUserValueKey value, that
        /// value overrides which user is acted for.
        /// </summary>
        private const string TobiiTestKey = @"SOFTWARE\TobiiTest";
        private const string CustomUserValueKey = "CustomUserValueKey";

        /// <summary>
        /// The SID passes through a local because a lambda cannot assign an out parameter. Returns
        /// true only when the value exists and is a string.
        /// </summary>
        private static bool GetCustomUser(out string userSid, Action<string> logger = null)
        {
            string tempUserSid = null;
            var result = WithRegistryKey(key =>
            {
                var consoleUserSid = key.GetValue(CustomUserValueKey);
                if (consoleUserSid == null)
                {
                    logger?.Invoke($"No value set for custom user '{TobiiTestKey}\\{CustomUserValueKey}'");
                    return false;
                }

                // A value that is not a string, such as a DWORD, makes this cast throw.
                // WithRegistryKey catches that and returns false.
                tempUserSid = (string)consoleUserSid;
                logger?.Invoke($"User is customized to '{tempUserSid}'");
                return true;
            }, TobiiTestKey, writable: false, logger: logger);
            userSid = tempUserSid;
            return result;
        }

        /// <summary>
        /// uint.MaxValue means no session was given. The order is the session's user, then the
        /// registry override, then the current identity. A failed session lookup falls back to the
        /// override inside GetUserFromSession, and the same check then runs once more here.
        /// </summary>
        public static bool GetUserSid(out string userSid, uint sessionId = uint.MaxValue, Action<string> logger = null)
        {
            if (sessionId != uint.MaxValue)
            {
                var found = GetUserFromSession(sessionId, out var userToken, out userSid, logger);
                // The token is closed whether or not a SID was found, because GetUserFromSession
                // leaves the token for its caller to release.
                if (userToken != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(userToken);
                }
                if (found)
                {
                    return true;
                }
            }

            if (GetCustomUser(out userSid, logger))
            {
                return true;
            }
            
            try
            {
                // WindowsIdentity.GetCurrent reflects the thread's impersonation token if there is
                // one, otherwise the process token.
                userSid = WindowsIdentity.GetCurrent()?.User?.ToString();
                if (userSid == null)
                {
                    logger?.Invoke($"Could not get sid of current user ({WindowsIdentity.GetCurrent()})");
                }
                return userSid != null;
            }
            catch (Exception e)
            {
                logger?.Invoke($"Failed to get current user ({e.Message})");
                return false;
            }
        }

        /// <summary>
        /// True exactly when the registry override holds a string value; the SID itself is thrown
        /// away.
        /// </summary>
        public static bool IsRunningOnJenkins(Action<string> logger = null)
        {
            return GetCustomUser(out _, logger);
        }
        
        /// <summary>
        /// When userToken comes back non-zero, the caller owns it and must close it. A zero token
        /// makes the result come from the registry override instead, and userToken stays zero.
        /// </summary>
        public static bool GetUserFromSession(uint sessionId, out IntPtr userToken, out string userSid, Action<string> logger)
        {
            userToken = ProcessHelper.QueryUserToken(sessionId);
            if (userToken != IntPtr.Zero)
            {
                try
                {
                    userSid = new WindowsIdentity(userToken).User?.ToString();
                }
                catch (Exception e)
                {
                    logger?.Invoke($"Could not get user sid from token ({e.Message}).");
                    userSid = null;
                    return false;
                }
                // A token whose identity has no User SID gives false without a log line.
                return userSid != null;
            }
            return GetCustomUser(out userSid, logger);
        }

        /// <summary>
        /// When userSid is given, no user lookup is done and sessionId is ignored.
        /// </summary>
        public static bool GetLocalAppDataFolder(out string localAppDataPath, string userSid = null, uint sessionId = uint.MaxValue, Action<string> logger = null)
        {
            if (userSid == null)
            {
                if (!ProcessUserHelper.GetUserSid(out userSid, sessionId, logger: logger))
                {
                    logger?.Invoke("Could not get local app data because of fail to get user.");
                    localAppDataPath = null;
                    return false;
                }
            }
            return GetShellFolderForUser(userSid, "Local AppData", out localAppDataPath, logger);
        }

        /// <summary>
        /// The user's system configuration file: Tobii\tobii_system_configuration in the user's local
        /// application data folder, found as GetLocalAppDataFolder finds it.
        /// </summary>
        public static bool GetSystemConfigurationPath(out string systemConfigurationPath, string userSid = null, uint sessionId = uint.MaxValue, Action<string> logger = null)
        {
            if (!GetLocalAppDataFolder(out var localAppDataPath, userSid, sessionId, logger) || localAppDataPath == null)
            {
                systemConfigurationPath = null;
                return false;
            }

            systemConfigurationPath = Path.Combine(localAppDataPath, TobiiFolderNameHelper.TobiiFolder, TobiiFileNameHelper.SystemConfigurationFileName);
            return true;
        }

        /// <summary>
        /// Creates the key when writable, else only opens it, runs perform on it and then disposes
        /// it. A missing key, or an exception from the open or from perform itself, gives false.
        /// </summary>
        private static bool WithRegistryKey(Func<RegistryKey, bool> perform, string registryPath, bool writable, Action<string> logger = null)
        {
            try
            {
                using (var key = writable ? RegistryHive32Helper.CreateSubKey(RegistryHive.LocalMachine, RegistryView.Registry32, registryPath) : RegistryHive32Helper.OpenSubKey(RegistryHive.LocalMachine, RegistryView.Registry32, registryPath, writable: false))
                {
                    if (key == null)
                    {
                        logger?.Invoke($"Could not {(writable ? "create" : "open")} registry path at '{registryPath}'");
                        return false;
                    }
                    return perform(key);
                }
            }
            catch (Exception e)
            {
                logger?.Invoke($"Failed to read at registry path '{registryPath}' ({e.Message})");
                return false;
            }
        }

        /// <summary>
        /// True means the key opened, even if the value is absent; in that case value is null.
        /// </summary>
        private static bool GetRegistryValue(RegistryHive hive, RegistryView view, string keyPath, string valueKey, out object value, Action<string> logger)
        {
            RegistryKey shellFolderKey;
            try
            {
                shellFolderKey = RegistryHive32Helper.OpenSubKey(hive, view, keyPath, writable: false);
            }
            catch (Exception e)
            {
                logger?.Invoke($"Error on opening registry key:'{keyPath}' error:'{e.Message}'");
                value = null;
                return false;
            }
            if (shellFolderKey == null)
            {
                logger?.Invoke($"Could not open registry key:'{keyPath}'");
                value = null;
                return false;
            }

            try
            {
                value = shellFolderKey.GetValue(valueKey);
            }
            catch (Exception e)
            {
                logger?.Invoke($"Error on getting registry value at:'{keyPath}\\{valueKey}' error:'{e.Message}'");
                value = null;
                return false;
            }
            shellFolderKey.Close();

            return true;
        }

        private static bool GetShellFolderForUser(string sid, string regValue, out string shellFolder, Action<string> logger)
        {
            // By default RegistryKey.GetValue expands %VARIABLES% in expandable string values
            // using the current process's environment, not the given user's.
            var success = GetRegistryValue(RegistryHive.Users, RegistryView.Registry32, $@"{sid}\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", regValue, out var value, logger);
            // A null here covers both a key that could not be opened and a missing value, so
            // either case tries User Shell Folders.
            if (value == null)
            {
                success = GetRegistryValue(RegistryHive.Users, RegistryView.Registry32, $@"{sid}\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders", regValue, out value, logger);
            }

            // Forcing success to false makes a key that opened but has no such value count as a
            // failure.
            if (!success || value == null)
            {
                logger?.Invoke($"could not find shell folder '{regValue}' for user '{sid}'");
                success = false;
            }

            shellFolder = success ? (string) value : null;
            return success;
        }
    }
}
