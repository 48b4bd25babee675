// Stands in for the Logitech G lighting SDK's C# binding (LedCSharp.LogitechGSDK) as LED control (032) calls it:
// a machine without the Logitech lighting engine. Initialization fails, so no call reaches a keyboard.
namespace LedCSharp
{
    public static class LogitechGSDK
    {
        private static bool _initialized;

        /// <summary>
        /// False: there is no lighting engine to connect to.
        /// </summary>
        public static bool LogiLedInit()
        {
            _initialized = false;
            return _initialized;
        }

        public static bool LogiLedSaveCurrentLighting() => _initialized;

        public static bool LogiLedRestoreLighting() => _initialized;

        public static bool LogiLedSetLightingForKeyWithHidCode(int keyCode, int redPercentage, int greenPercentage, int bluePercentage) => _initialized;

        public static void LogiLedShutdown()
        {
            _initialized = false;
        }
    }
}
