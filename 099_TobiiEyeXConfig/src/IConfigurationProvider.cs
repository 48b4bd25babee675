namespace Tobii.EyeX.Config
{
    /// <summary>
    /// Facilitates interaction with the Tobii eye tracker configuration system.
    /// 
    /// Tobii Configuration is the software service for Tobii eye trackers and Tobii EyeX Platform which
    /// handles device configuration, calibration. 
    /// 
    /// This interface is separated into a number of related areas: <see cref="INewConfigurationProvider"/>,
    /// <see cref="IUserProfileProvider"/>, and IMonitorInfoProvider, all of which provides different aspects
    /// of the old IConfigurationProvider interface. The aforementioned interfaces should all be used instead of this one
    /// </summary>
    public interface IConfigurationProvider : System.IDisposable, INewConfigurationProvider, IUserProfileProvider
    {
        /// <summary>
        /// Event fired if the system changes the power mode.
        /// </summary>
        event System.EventHandler<PowerModeChangedEventArgs> PowerModeChanged;

        /// <summary>
        /// Event fired if the system changes the session.
        /// </summary>
        event System.EventHandler<SessionChangedEventArgs> SessionChanged;

        /// <summary>
        /// Event notifying the client that a new configuration is incoming
        /// within and that any currently used configuration is no longer valid.
        /// All calibration data retrieved previously is to be discarded.
        /// The application/client is advised to re-start / halt tracking
        /// while the configuration is being updated.
        /// </summary>
        event System.EventHandler PreConfigurationChanged;

        /// <summary>
        /// Event notifying that a new configuration was registered and is ready for use.
        /// By registering a configuration changed handler any cached calibration data should
        /// be discarded and all display info should be fetched again once the configuration has changed.
        /// In other words, any info using this class lib may have changed.
        /// </summary>
        event System.EventHandler ConfigurationChanged;

        /// <summary>
        /// Event notifying that a log message has been sent from the configuration library.
        /// </summary>
        event System.EventHandler<ConfigurationLogEventArgs> ConfigurationLogMessage;

        /// <summary>
        /// Event notifying that an error has occurred while fetching new configuration information
        /// e.g. as a response to ConfigurationChanged notification, as registered using RegisterConfigurationChangedHandler().
        /// </summary>
        event System.EventHandler<ConfigurationChangedErrorEventArgs> ConfigurationChangedError;

        /// <summary>
        /// Stores how the eye tracker with the specified uri is mounted on the Hardware.
        /// </summary>
        /// <param name="uri">The uri of the eye tracker (as opposed to the full device uri, which in practice 
        /// is the same but with a 'device information part' of the uri after the last '/').</param>
        /// <param name="eyeTrackerIntegrationType">The eye tracker integration type.</param>
        void SetEyeTrackerMounting(System.Uri uri, EyeTrackerIntegrationType eyeTrackerIntegrationType);

        /// <summary>
        /// Force the screen resolution and page-flip frequency validation check to succeed.
        /// </summary>
        /// <param name="physicalMonitorInstanceId">The monitor whose validation should be mirrored.</param>
        /// <returns>True if successful</returns>
        bool MirrorEdidDataForHidSupport(PhysicalMonitorInstanceId physicalMonitorInstanceId);

        /// <summary>
        /// Pass on the value of Rotation property of MonitorModeChangeParamerers object to Device.dll (used when mirroring HID functionality).
        /// </summary>
        /// <param name="rotation">The supplied rotation to pass to Device.dll.</param>
        /// <returns>True if successful</returns>
        bool MirrorMonitorRotationForHidSupport(MonitorRotation rotation);
    }
}
