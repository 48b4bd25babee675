/*
 * Forwards each ILogitechGsdk call unchanged to the matching static LogitechGSDK method and
 * returns its result, so callers can depend on an instance interface instead of the static class.
 */
using LedCSharp;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device.GSdk
{
    internal class LogitechGsdkWrapper : ILogitechGsdk
    {
        /// <summary>
        /// The internal constructor limits creation to this assembly.
        /// </summary>
        internal LogitechGsdkWrapper()
        {
        }

        public bool LogiLedInit()
        {
            return LogitechGSDK.LogiLedInit();
        }

        public bool LogiLedSaveCurrentLighting()
        {
            return LogitechGSDK.LogiLedSaveCurrentLighting();
        }

        public bool LogiLedRestoreLighting()
        {
            return LogitechGSDK.LogiLedRestoreLighting();
        }

        public void LogiLedShutdown()
        {
            LogitechGSDK.LogiLedShutdown();
        }

        /// <summary>
        /// Key code and colour percentages pass through without range checks, so any limits are
        /// enforced by the SDK.
        /// </summary>
        public bool LogiLedSetLightingForKeyWithHidCode(int keyCode, int redPercentage, int greenPercentage, int bluePercentage)
        {
            return LogitechGSDK.LogiLedSetLightingForKeyWithHidCode(
                keyCode,
                redPercentage,
                greenPercentage,
                bluePercentage);
        }
    }
}
