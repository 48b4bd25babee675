using System;
using System.Windows;
using Tobii.QuavaRia.Client.Services;
using Tobii.QuavaRia.Common.ServiceBase;
using Tobii.QuavaRia.Common.ServiceContracts;
using Data = Tobii.QuavaRia.Common.Data;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Provides methods and properties related to the track status window.
    /// The track status window is a graphical interface that displays the quality of the tracking of
    /// the current user's eyes by the eye tracker device. The track status can help the user to
    /// position him/herself correctly for eye tracking and see how successfully the eye tracker device is tracking him/her. 
    /// <para>
    /// The TrackStatus class provides methods to show and hide the track status, and an event to know
    /// when it has been shown or hidden. 
    /// </para>
    /// </summary>
    public static class TrackStatus
    {
        private static bool _initialized;
        private static IInteractionManager _interactionManager;
        private static IEyeControlService _eyeControlService;

        #region Properties

        private static IInteractionManager InteractionManager
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("TrackStatus has not been initialized or has been disposed.");
                }

                return _interactionManager;
            }
        }

        private static IEyeControlService EyeControlService
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("TrackStatus has not been initialized or has been disposed.");
                }

                return _eyeControlService;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event that occurs when the track status window is shown or hidden. 
        /// TrackStatus.IsVisible can be used to check whether the track status window is visible or hidden. 
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when TrackStatus is not initialized.</exception>
        public static event EventHandler<VisibilityChangedEventArgs> VisibilityChanged
        {
            add { InteractionManager.TrackStatusVisiblityChanged += value; }
            remove { InteractionManager.TrackStatusVisiblityChanged -= value; }
        }

        #endregion Events

        #region Public methods

        /// <summary>
        /// Checks whether the track status window is visible. 
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when TrackStatus is not initialized.</exception>
        public static bool IsVisible
        {
            get { return EyeControlService.IsTrackStatusVisible; }
        }

        /// <summary>
        /// Shows the track status window with the Settings.DefaultTrackStatusSettings information. 
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when TrackStatus is not initialized.</exception>
        public static void Show()
        {
            EyeControlService.ShowTrackStatus();
        }

        /// <summary>
        /// Shows the track status window with the specified settings information
        /// (until the point that the client is deregistered/disconnected).
        /// </summary>
        /// <param name="settings">The track status settings to override default settings (only for this deregistering of this client).</param>
        /// <exception cref="System.InvalidOperationException">Thrown when TrackStatus is not initialized.</exception>
        public static void Show(TrackStatusSettings settings)
        {
            EyeControlService.ShowTrackStatusWith(settings.ToServerType());
        }

        /// <summary>
        /// Customize the position and size of the track status window
        /// </summary>
        /// <param name="location">The x- and y-coordinates of the window position</param>
        /// <param name="size">The width and height of the window</param>
        /// <exception cref="System.InvalidOperationException">Thrown when TrackStatus is not initialized.</exception>
        public static void Show(Point location, Size size)
        {
            EyeControlService.ShowTrackStatusAt(location, size);
        }

        /// <summary>
        /// Hides the track status window.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when TrackStatus is not initialized.</exception>
        public static void Hide()
        {
            EyeControlService.HideTrackStatus();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Initializes the TrackStatus module.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when an argument is null.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when TrackStatus is already initialized.</exception>
        internal static void Init(IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
            if (_initialized)
            {
                throw new InvalidOperationException("TrackStatus has already been initialized.");
            }

            if (interactionManager == null)
            {
                throw new ArgumentNullException("interactionManager");
            }

            if (eyeControlService == null)
            {
                throw new ArgumentNullException("eyeControlService");
            }

            _interactionManager = interactionManager;
            _eyeControlService = eyeControlService;

            _initialized = true;
        }

        /// <summary>
        /// Closes the TrackStatus module.
        /// </summary>
        internal static void Close()
        {
            if (_initialized)
            {
                _interactionManager = null;
                _eyeControlService = null;
                _initialized = false;
            }
        }

        #endregion

    }

    /// <summary>
    /// The event arguments for event TrackStatus.VisibilityChanged.
    /// </summary>
    public sealed class VisibilityChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the new interaction visibility.
        /// </summary>
        public bool IsVisible { get; private set; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="value">The visibility in the key-value pair associated with the server event.</param>
        public VisibilityChangedEventArgs(bool value)
        {
            IsVisible = value;
        }
    }

}
