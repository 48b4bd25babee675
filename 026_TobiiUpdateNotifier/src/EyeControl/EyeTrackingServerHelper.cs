using ZalreRia.FrameworkAbstraction.Client;

namespace Tobii.UpdateNotifier.EyeControl
{
    /// <summary>
    /// Whether the program was connected to the eye-tracking host before an install closed the
    /// connection.
    /// </summary>
    public enum EyeTrackingState
    {
        NotConnected,
        Connected
    }

    /// <summary>
    /// Holds the program's connection to the eye-tracking framework's host, and makes it again
    /// after an install of the eye-control software has closed it.
    /// </summary>
    public class EyeTrackingServerHelper
    {
        private HostManager _hostManager;

        /// <summary>
        /// The host manager, created on first use.
        /// </summary>
        public HostManager HostManager
        {
            get { return _hostManager ?? (_hostManager = new HostManager()); }
        }

        public EyeTrackingState CurrentEyeTrackingState
        {
            get { return _hostManager != null && _hostManager.IsEyeTrackingHostInitialized ? EyeTrackingState.Connected : EyeTrackingState.NotConnected; }
        }

        /// <summary>
        /// Makes sure a host manager exists to connect through.
        /// </summary>
        public void StartEyeTrackingServer()
        {
            if (_hostManager == null || !_hostManager.IsCreated)
            {
                _hostManager = new HostManager();
            }
        }

        /// <summary>
        /// Replaces the host manager (its connection was closed) with a new one.
        /// </summary>
        public HostManager ResetHostManager()
        {
            _hostManager?.Dispose();
            _hostManager = new HostManager();
            return _hostManager;
        }

        /// <summary>
        /// Connects to the eye-tracking host again when the program was connected before.
        /// </summary>
        public void StartEyeTrackingAccordingToState(EyeTrackingState state)
        {
            if (state == EyeTrackingState.Connected)
            {
                HostManager.InitializeEyeTrackingHost();
            }
        }
    }
}
