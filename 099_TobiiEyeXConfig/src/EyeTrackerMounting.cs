/*
 * Gives fixed integer values, zero to four, to five mounting kinds.
 */
namespace Tobii.EyeX.Config
{
    #region Enumerations

    public enum EyeTrackerMounting
    {
        /// <summary>
        /// Zero is the enum's default, so an unset value reads as Unknown.
        /// </summary>
        Unknown = 0,

        Peripheral = 1,

        LaptopMonitorMounted = 2,

        LaptopBaseMounted = 3,

        ExternalMonitorMounted = 4,
    }
    #endregion
}
