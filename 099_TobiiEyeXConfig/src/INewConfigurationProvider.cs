using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Config
{
    /// <summary>
    /// Allows a client to query the default eye tracker URI and corresponding 
    /// information using a NEW API needed since the duplicate mode support was added.
    /// </summary>
    public interface INewConfigurationProvider
    {
        /// <summary>
        /// Gets the URI of the current default eye tracker.
        /// If there is no default eye tracker, null will be returned.
        /// </summary>
        System.Uri GetDefaultEyeTrackerUri();

        /// <summary>
        /// Sets the default eye tracker.
        /// The default eye tracker is the one that the client application will connect to when starting.
        /// NB: this method can only be invoked with administrator privileges.
        /// </summary>
        /// <param name="uri">The URI of the eye tracker to set as default.</param>
        void SetDefaultEyeTrackerUri(System.Uri uri);

        /// <summary>
        /// Gets the corresponding monitor degive instance identifier.
        /// </summary>
        /// <param name="uri">Eye tracker URI.</param>
        /// <returns>The monitor instance id of the monitor the eye tracker is attached to.</returns>
        PhysicalMonitorInstanceId GetMonitorInstanceId(System.Uri uri);

        /// <summary>
        /// Store monitor instance identifier, i.e. which monitor the eye tracker is attached to.
        /// </summary>
        /// <param name="uri">Eye tracker URI.</param>
        /// <param name="monitorInstanceId">The monitor instance id for the display the eye tracker is attached to.</param>
        void SetPhysicalMonitorInstanceId(System.Uri uri, PhysicalMonitorInstanceId monitorInstanceId);

        /// <summary>
        /// Check if the specified monitor is configured, i.e. if the monitor already has calibration data etc.
        /// </summary>
        /// <param name="trackeruri">Eye tracker URI</param>
        /// <param name="monitorInstanceId">Monitor instance id.</param>
        /// <returns>True if the monitor is configured</returns>
        bool MonitorIsConfigured(System.Uri trackeruri, PhysicalMonitorInstanceId monitorInstanceId);

        /// <summary>
        /// Gets the display area, i.e. the area the eye tracker covers on the monitor given by the supplied monitor id.
        /// </summary>
        /// <param name="uri">Eye tracker URI.</param>
        /// <param name="monitorId">The monitor id</param>
        /// <returns>The display area in mm.</returns>
        Parallelogram3 GetStoredDisplayArea(System.Uri uri, PhysicalMonitorInstanceId monitorId);

        /// <summary>
        /// Tries to store the display configuration for the given eye tracker and monitor
        /// configuration. Will return true if successful.
        /// 
        /// Typically only used in the factory process or when removing and restoring monitors.
        /// </summary>
        /// <param name="uri">Eye tracker URI</param>
        /// <param name="monitorId">Monitor mapping info</param>
        /// <param name="displayArea">Display area in mm</param>
        /// <returns>True if the static config was successfully stored</returns>
        bool TryStoreDisplayArea(System.Uri uri, PhysicalMonitorInstanceId monitorId, Parallelogram3 displayArea);

        /// <summary>
        /// Checks whether black bars are on/off.
        /// For example, a video player is capable of playing video using both
        /// the part of a monitor's screen with black bars, and the part of the screen without black bars.
        /// </summary>
        /// <returns>True if black bars are active, otherwise false.</returns>
        bool GetBlackBarsActive();

        /// <summary>
        /// Sets black bars to be on/off.
        /// For example, a video player is capable of playing video using both
        /// the part of a monitor's screen with black bars, and the part of the screen without black bars.
        /// </summary>
        /// <param name="active">Inidacates if black bars should be active</param>
        void SetBlackBarsActive(bool active);

        /// <summary>
        /// Validate the user profile corresponding to given monitor instance id.
        /// </summary>
        /// <param name="uri">Eye tracker URI.</param>
        /// <param name="monitorId">Monitor instance id.</param>
        /// <returns>Result of the validation</returns>
        ConfigurationStatus ValidateUserProfile(System.Uri uri,
                                                PhysicalMonitorInstanceId monitorId);
    }
}
