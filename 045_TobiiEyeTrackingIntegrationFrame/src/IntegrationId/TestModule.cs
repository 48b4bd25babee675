namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    /// <summary>
    /// The test module.
    /// </summary>
    public class TestModule
    {
        /// <summary>
        /// The base.
        /// </summary>
        public static readonly string Base = "Base";

        /// <summary>
        /// The local settings.
        /// </summary>
        public static readonly string LocalSettings = "LocalSettings";

        /// <summary>
        /// The eye tracking device state.
        /// </summary>
        public static readonly string EyeTrackingDeviceState = "EyeTrackingDeviceState";

        /// <summary>
        /// The calibration.
        /// </summary>
        public static readonly string Calibration = "Calibration";
    }
}
