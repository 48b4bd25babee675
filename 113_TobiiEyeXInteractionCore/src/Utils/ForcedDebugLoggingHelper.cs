/*
 * Sets the global logging level once, when Start is called, from the ForceDebugMode value under a
 * per-user debug registry key. The value is parsed with bool.TryParse, so "True" or "false" in any
 * case work, but "1" does not. An unparsable value leaves the level unchanged, while a missing or
 * blank value forces INFO. Stop does nothing, and later registry changes are not watched.
 */
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    //
    // This class forces the debug level logging in the tobii debug registry key
    //
    public class ForcedDebugLoggingHelper
    {
        /*
         * The key for the debug level switch case
         */
        private const Microsoft.Win32.RegistryHive TobiiDebugHive = Microsoft.Win32.RegistryHive.CurrentUser;
        private const string TobiiDebugKey = @"SOFTWARE\Tobii_debug";
        private const string ForceDebugModeValue = "ForceDebugMode";

        public ForcedDebugLoggingHelper()
        {
        }

        public void Start()
        {
            CheckRegistryKey();
        }

        public void Stop()
        {
        }

        private void CheckRegistryKey()
        {
            // The helper is opened for this single read and disposed when the block ends.
            using (
                var registryHelper = new RegistryHelper(Microsoft.Win32.RegistryHive.CurrentUser,
                    @"SOFTWARE\Tobii_debug"))
            {
                var logLevelKey = registryHelper.ReadKey(ForceDebugModeValue);

                bool forceLogDebug;
                // A missing or whitespace-only value counts as false, so the level is set to INFO
                // instead of being left alone.
                if (string.IsNullOrWhiteSpace(logLevelKey))
                {
                    forceLogDebug = false;
                }
                else if (!bool.TryParse(logLevelKey, out forceLogDebug))
                {
                    this.LogInfo($@"Failed to parse log level key '{logLevelKey}'");
                    return;
                }

                if (forceLogDebug)
                {
                    LoggingService.SetLoggingLevelDebug();
                    this.LogInfo("Logging level force changed to DEBUG");
                    // Logged at both levels so the message appears under whichever level is now
                    // active.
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
