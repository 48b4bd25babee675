/*
 * Gives the brightness API's error results fixed numeric codes, each exposed as a read-only static
 * property whose getter returns a literal. Zero means success, and the failure kinds take the
 * distinct values 1 through 8, so callers compare a returned int against these names instead of
 * bare numbers.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    // ReSharper disable once CheckNamespace
    public static class BrightnessApiErrorCodes
    {
        /// <summary>
        /// Zero is the only non-failure code; every other property here names a distinct failure.
        /// </summary>
        public static int None
        {
            get
            {
                return 0;
            }
        }

        public static int NotInitialized
        {
            get
            {
                return 1;
            }
        }

        public static int NoDeviceDetected
        {
            get
            {
                return 2;
            }
        }

        public static int DeviceDoesNotSupportBrightnessControl
        {
            get
            {
                return 3;
            }
        }

        public static int UnableToInitializeBrightnessControl
        {
            get
            {
                return 4;
            }
        }

        public static int CannotReadLEDInformation
        {
            get
            {
                return 5;
            }
        }

        public static int Timeout
        {
            get
            {
                return 6;
            }
        }

        public static int InvalidZoneID
        {
            get
            {
                return 7;
            }
        }

        /// <summary>
        /// Highest code in the set, 8.
        /// </summary>
        public static int UnknownError
        {
            get
            {
                return 8;
            }
        }
    }
}
