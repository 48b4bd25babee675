namespace Tobii.GazeSelection.Common.EyeTracking
{
    using System;
    using DisplayAreaHandling;
    using LowLevelHooks;
    using SecureDesktop;

    /// <summary>
    /// The program's connection to an eye tracking engine: raw gaze, the engine's hooks and
    /// secure-desktop events, its calibration plane, and control over its interaction.
    /// </summary>
    public interface IEyeTrackingEngineClient : IInteractionController, IDisposable
    {
        event EventHandler<RawGazeCoordinateEventArgs> RawGazeData;

        /// <summary>
        /// The engine (or its licensing) asks the program to end.
        /// </summary>
        event EventHandler<ClientShutdownRequestedEventArgs> ClientShutdownRequested;

        event EventHandler<ClientIsEnabledChangedEventArgs> ClientIsEnabledChanged;

        bool IsInitialized { get; }

        /// <summary>
        /// A configuration tool (e.g. a calibration) is up that must stay above the taskbar.
        /// </summary>
        bool IsTopmostConfigurationActive { get; }

        EyeControlInteractionMode EyeControlInteractionMode { get; }

        ILowLevelHooksWrapper LowLevelHooksWrapper { get; }

        ISecureDesktopWrapper SecureDesktopWrapper { get; }

        IDisplayPlaneProvider CalibrationPlaneProvider { get; }

        IDisplaySetupStateProvider DisplaySetupStateProvider { get; }

        /// <summary>
        /// Connects to the engine; false when it could not be reached.
        /// </summary>
        bool TryInitialize();

        void Sleep();

        void Wake();

        void Calibrate();
    }

    /// <summary>
    /// Control over the engine's own gaze interaction.
    /// </summary>
    public interface IInteractionController
    {
        /// <summary>
        /// Stops the engine's own gaze interaction while the program's workflows take the gaze.
        /// </summary>
        void BlockInteraction();

        void UnblockInteraction();
    }

    /// <summary>
    /// Whether an eye tracker is connected.
    /// </summary>
    public interface IEyeTrackingDeviceStatusProvider
    {
        event EventHandler<EyeTrackerConnectedChangedEventArgs> EyeTrackerConnectedChanged;

        bool IsEyeTrackerConnected { get; }
    }

    public enum EyeControlInteractionMode
    {
        On,
        Off,
        Paused,
        OtherApplicationInFocus
    }

    public class ClientShutdownRequestedEventArgs : EventArgs
    {
    }

    public class ClientIsEnabledChangedEventArgs : EventArgs
    {
        public ClientIsEnabledChangedEventArgs(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; private set; }
    }

    public class EyeTrackerConnectedChangedEventArgs : EventArgs
    {
        public EyeTrackerConnectedChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; private set; }
    }

    public class CurrentUserNameChangedEventArgs : EventArgs
    {
        public CurrentUserNameChangedEventArgs(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; private set; }
    }

    public class UserPresenceChangedEventArgs : EventArgs
    {
        public UserPresenceChangedEventArgs(bool isUserPresent)
        {
            IsUserPresent = isUserPresent;
        }

        public bool IsUserPresent { get; private set; }
    }

    public class DisplaySizeChangedEventArgs : EventArgs
    {
        public DisplaySizeChangedEventArgs(System.Windows.Size displaySize)
        {
            DisplaySize = displaySize;
        }

        /// <summary>
        /// The display's size in millimetres.
        /// </summary>
        public System.Windows.Size DisplaySize { get; private set; }
    }
}

namespace Tobii.GazeSelection.Common.EyeTracking
{
    /// <summary>
    /// The names under which gaze selection registers with an engine as an interaction client.
    /// </summary>
    public enum InteractionClient
    {
        FramePlotter
    }
}
