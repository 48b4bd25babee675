/*
 * Reads a flag from the current user's registry once, when Start is called, and sets the global
 * logging level to debug or info from it. A missing or blank value counts as false and selects
 * info. A value that does not parse is logged and leaves the level as it was. Stop does nothing.
 */
using Microsoft.Win32;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.Configuration.Logging
{
    public class ForcedDebugLoggingHelper
    {
        private const string TobiiDebugKey = @"SOFTWARE\Tobii_debug";
        private const string ForceDebugModeValue = "ForceDebugMode";
        private const RegistryHive TobiiDebugHive = RegistryHive.CurrentUser;

        public void Start() => CheckRegistryKey();

        public void Stop()
        {
        }

        private void CheckRegistryKey()
        {
            using (var debugRegistryHelper = new RegistryHelper(TobiiDebugHive, TobiiDebugKey))
            {
                var logModeString = debugRegistryHelper.ReadKey(ForceDebugModeValue);
                bool forceDebugMode;

                // An absent or blank value is treated as an explicit false, so info is forced
                // rather than left unchanged.
                if (string.IsNullOrWhiteSpace(logModeString))
                {
                    forceDebugMode = false;
                }
                else
                {
                    // bool.TryParse accepts "true" or "false" in any letter case. Anything else,
                    // such as "1", ends the method with the level unchanged.
                    if (!bool.TryParse(logModeString, out forceDebugMode))
                    {
                        this.LogInfo($"Failed to parse log level key '{logModeString}'");
                        return;
                    }
                }

                if (forceDebugMode)
                {
                    LoggingService.SetLoggingLevelDebug();
                    this.LogInfo("Logging level force changed to DEBUG");
                    this.LogDebug("Logging level force changed to DEBUG");
                }
                else
                {
                    LoggingService.SetLoggingLevelInfo();
                    this.LogInfo("Logging level force changed to INFO");
                    this.LogDebug("Logging level force changed to INFO");
                }
            }
        }
    }
}
