namespace Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods
{
    /// <summary>
    /// The display-required state of the system: while it is set, the display is kept on and the
    /// presence features hold back dimming, blurring and locking.
    /// </summary>
    public interface IDisplayRequiredFlag
    {
        /// <summary>
        /// True while any process, this one included, requires the display.
        /// </summary>
        bool IsSet { get; }

        /// <summary>
        /// Requires the display on behalf of this process until Unset.
        /// </summary>
        void Set();

        void Unset();
    }
}
