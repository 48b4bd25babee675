/*
 * Connects the application to the Tobii.QuavaRia.Client library. A static constructor loads the
 * client assembly, TryInitializeTecClient starts the client and subscribes to its events, and
 * CloseTecClient removes those subscriptions and closes the client. Library events become this
 * class's own events for server shutdown, raw gaze data, user name changes and device
 * identification changes, while calibration plane size and interaction mode are mirrored into
 * local state. The initialized flag is static and shared by all instances, but event subscriptions
 * belong to the instance that made them. Device and user properties return empty strings until the
 * client is initialized.
 */
using System;
using System.IO;
using System.Windows;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.QuavaRia.Client;
using Tobii.QuavaRia.Client.Interaction;
using ZalreRia.SharedComponents.Extensions;
using ZalreRia.SharedComponents.Logging;
using TecEyeTracker = Tobii.QuavaRia.Client.EyeTracker;
using InteractionMode = Tobii.QuavaRia.Client.InteractionMode;
using TecSettings = Tobii.QuavaRia.Client.Settings;

namespace Tobii.GazeViewer.TecSuiteInteraction
{
    public class TecSuiteClient : ITecSuiteClient, IEyeTrackerIdentificationProvider
    {
        /// <summary>
        /// Owned by this instance, kept in step with the client's calibration plane size and
        /// exposed through CalibrationPlaneProvider.
        /// </summary>
        private readonly DisplayPlaneProvider _calibrationPlaneProvider = new DisplayPlaneProvider();

        /// <summary>
        /// Static, so once any instance has initialized the client, TryInitializeTecClient on
        /// another instance returns true without subscribing that instance's handlers.
        /// </summary>
        private static bool _isTecClientInitialized;

        /// <summary>
        /// Cached tracked-eye answers; null means not yet read, and profile change or switch events
        /// set them back to null.
        /// </summary>
        private bool? _isTrackingLeftEye;
        private bool? _isTrackingRightEye;

        static TecSuiteClient()
        {
            // Runs once, before the type is first used, so the assembly load result is ready
            // before TryInitializeTecClient checks it.
            LoadTecClientAssembly();
        }

        public event EventHandler<EventArgs> TecSuiteServerClosing;

        public event EventHandler<RawGazeCoordinateEventArgs> RawGazeData;

        public event EventHandler<EventArgs> CurrentUserNameChanged;

        public event EventHandler<EyeTrackerIdentificationChangedEventArgs> IdentificationChanged;

        public static bool IsTecClientAssemblyLoaded { get; private set; }

        public static Version LoadedTecClientAssemblyVersion { get; private set; }

        public string SerialNumber => _isTecClientInitialized ? TecEyeTracker.DeviceInformation.SerialNumber : string.Empty;

        public string Model => _isTecClientInitialized ? TecEyeTracker.DeviceInformation.ProductName : string.Empty;

        public string CurrentUserName => _isTecClientInitialized ? TecSettings.CurrentUser.Name : string.Empty;

        public EyeControlInteractionMode EyeControlInteractionMode { get; private set; }

        public bool IsTrackingLeftEye
        {
            get
            {
                // Reads the current user's profile only when no cached value exists, then keeps
                // the answer until a profile event clears it.
                if (!_isTrackingLeftEye.HasValue)
                {
                    var trackedEye = TecSettings.CurrentUser.GetProfile().TrackedEye;
                    _isTrackingLeftEye = trackedEye == TrackedEye.Both || trackedEye == TrackedEye.Left;
                }
                // Comparing the nullable value to true turns it into a plain bool.
                return _isTrackingLeftEye == true;
            }
        }

        public bool IsTrackingRightEye
        {
            get
            {
                if (!_isTrackingRightEye.HasValue)
                {
                    var trackedEye = TecSettings.CurrentUser.GetProfile().TrackedEye;
                    // True for a profile that tracks both eyes or only the right eye.
                    return trackedEye == TrackedEye.Both || trackedEye == TrackedEye.Right;
                }
                return _isTrackingRightEye == true;
            }
        }

        public IDisplayPlaneProvider CalibrationPlaneProvider => _calibrationPlaneProvider;

        public bool TryInitializeTecClient()
        {
            // Fails without touching the library when the assembly could not be loaded.
            if (!IsTecClientAssemblyLoaded)
            {
                Log.Error("Tec client assembly has not been loaded, cannot be initialized.");
                return false;
            }

            // After a successful start, repeat calls return true at once.
            if (_isTecClientInitialized)
                return true;

            try
            {
                TecClient.Init("Tobii Gaze Viewer", "<QUAVARIA_CLIENT_LICENSE_KEY>");
            }
            catch (QuavaRiaException e)
            {
                // At this point nothing has been subscribed, so the flag stays false and a later
                // call can retry.
                Log.Debug("Could not initialize Tobii Eye Control", e);
                return false;
            }

            // Always use Eye Control instead of Mouse Emulation
            if (TecClient.InteractionMode == InteractionMode.MouseEmulation)
            {
                TecClient.InteractionMode = InteractionMode.EyeControl;
            }

            TecClient.ServerIsShuttingDown += TecClientOnServerIsShuttingDown;
            TecSettings.CurrentUser.UserProfileChanged += CurrentUserOnUserProfileChanged;
            TecSettings.CurrentUser.UserProfileSwitched += CurrentUserOnUserProfileSwitched;

            var clientSettings = TecSettings.CurrentClient.GetSettings();
            // Settings are written back only when the client is currently publicly visible; an
            // already hidden client causes no update.
            if (clientSettings.PubliclyVisible)
            {
                clientSettings.PubliclyVisible = false;
                TecSettings.CurrentClient.UpdateSettings(clientSettings);
            }

            // The current mode is read before subscribing to changes, so EyeControlInteractionMode
            // has a value even if no change event ever arrives; it also reflects the switch to
            // EyeControl made above.
            UpdateEyeTrackingInteractionMode(TecClient.InteractionMode);
            TecClient.InteractionModeChanged += TecClientOnInteractionModeChanged;

            Gaze.RawGazeData += GazeOnRawGazeData;

            // The plane size is seeded first, then kept current through the size-changed event.
            _calibrationPlaneProvider.UpdateSize(TecEyeTracker.CalibrationPlaneSize);
            TecEyeTracker.CalibrationPlaneSizeChanged += OnCalibrationPlaneSizeChanged;

            TecEyeTracker.DeviceInformationChanged += OnDeviceInformationChanged;

            // Set only after every step above has succeeded.
            _isTecClientInitialized = true;

            return true;
        }

        public void CloseTecClient()
        {
            // Does nothing if the client is not initialized.
            if (_isTecClientInitialized)
            {
                try
                {
                    // The device-information handler is unsubscribed here too, so it does not
                    // stay attached after closing.
                    TecEyeTracker.DeviceInformationChanged -= OnDeviceInformationChanged;
                    TecEyeTracker.CalibrationPlaneSizeChanged -= OnCalibrationPlaneSizeChanged;
                    Gaze.RawGazeData -= GazeOnRawGazeData;
                    TecClient.ServerIsShuttingDown -= TecClientOnServerIsShuttingDown;
                    TecSettings.CurrentUser.UserProfileChanged -= CurrentUserOnUserProfileChanged;
                    TecSettings.CurrentUser.UserProfileSwitched -= CurrentUserOnUserProfileSwitched;
                    TecClient.InteractionModeChanged -= TecClientOnInteractionModeChanged;

                    // Handlers are detached before the client closes.
                    TecClient.Close();

                    // If any step above throws QuavaRiaException, the exception is swallowed and
                    // this line is skipped, so the flag stays set and a later call runs the whole
                    // sequence again.
                    _isTecClientInitialized = false;
                }
                catch (QuavaRiaException)
                {
                }
            }
        }

        protected virtual void OnTecSuiteServerClosing()
        {
            TecSuiteServerClosing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnCurrentUserNameChanged()
        {
            CurrentUserNameChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnCalibrationPlaneSizeChanged(object sender, CalibrationPlaneSizeChangedEventArgs args)
        {
            // Keeps the owned plane provider in step with the client's calibration plane.
            _calibrationPlaneProvider.UpdateSize(args.Size);
        }

        private static void LoadTecClientAssembly()
        {
            // Guards against repeat calls; the static constructor is its only caller here, so the
            // load runs once.
            if (IsTecClientAssemblyLoaded)
            {
                return;
            }

            try
            {
                // Only FileLoadException and FileNotFoundException are caught; any other load
                // failure propagates out of the static constructor.
                LoadedTecClientAssemblyVersion = AppDomain.CurrentDomain.Load("Tobii.QuavaRia.Client, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null").GetName().Version;
            }
            catch (FileLoadException)
            {
                // The version property keeps its default of null when loading fails.
                IsTecClientAssemblyLoaded = false;
                return;
            }
            catch (FileNotFoundException)
            {
                IsTecClientAssemblyLoaded = false;
                return;
            }

            // Reached only when Load returned without throwing.
            IsTecClientAssemblyLoaded = true;
        }

        private void UpdateEyeTrackingInteractionMode(InteractionMode interactionMode)
        {
            // Any mode other than the three listed is treated as On.
            switch (interactionMode)
            {
                case InteractionMode.EyeControl:
                    EyeControlInteractionMode = EyeControlInteractionMode.On;
                    break;
                case InteractionMode.MouseEmulation:
                    EyeControlInteractionMode = EyeControlInteractionMode.Off;
                    break;
                case InteractionMode.Paused:
                    EyeControlInteractionMode = EyeControlInteractionMode.Paused;
                    break;
                default:
                    EyeControlInteractionMode = EyeControlInteractionMode.On;
                    break;
            }
        }

        private void TecClientOnInteractionModeChanged(object sender, InteractionModeChangedEventArgs e)
        {
            UpdateEyeTrackingInteractionMode(e.InteractionMode);
        }

        private void GazeOnRawGazeData(object sender, RawGazeDataEventArgs e)
        {
            // Arguments are built only when someone is subscribed, and the library's sender is
            // passed on rather than this instance.
            if (RawGazeData != null)
            {
                // Copies the camera-space eye positions, the gaze positions, the distances taken
                // from the camera eye positions, and the validities converted by
                // ToLocalRepresentation into this application's types.
                var args = new RawGazeCoordinateEventArgs
                {
                    CameraLeftEye = new Point(e.CameraLeftEye.X, e.CameraLeftEye.Y),
                    CameraRightEye = new Point(e.CameraRightEye.X, e.CameraRightEye.Y),
                    LeftEyeGazePosition  = new Point(e.LeftEyeGazePosition.X, e.LeftEyeGazePosition.Y),
                    RightEyeGazePosition = new Point(e.RightEyeGazePosition.X, e.RightEyeGazePosition.Y),
                    DistanceLeftEye = e.CameraLeftEye.Distance,
                    DistanceRightEye = e.CameraRightEye.Distance,
                    ValidityLeftEye = e.ValidityLeftEye.ToLocalRepresentation(),
                    ValidityRightEye = e.ValidityRightEye.ToLocalRepresentation()
                };
                RawGazeData(sender, args);
            }
        }

        private void OnDeviceInformationChanged(object sender, EyeTrackerInformationChangedEventArgs eyeTrackerInformationChangedEventArgs)
        {
            // Passes on the serial number and product name carried by the library's event rather
            // than re-reading DeviceInformation.
            IdentificationChanged.Raise(
                this,
                new EyeTrackerIdentificationChangedEventArgs(
                    eyeTrackerInformationChangedEventArgs.SerialNumber,
                    eyeTrackerInformationChangedEventArgs.ProductName));
        }

        private void TecClientOnServerIsShuttingDown(object sender, EventArgs e)
        {
            OnTecSuiteServerClosing();
        }

        private void CurrentUserOnUserProfileSwitched(object sender, UserProfileSwitchedEventArgs userProfileSwitchedEventArgs)
        {
            // A switched profile may track different eyes, so both cached values are cleared
            // before listeners hear of the new user.
            _isTrackingLeftEye = null;
            _isTrackingRightEye = null;

            OnCurrentUserNameChanged();
        }

        private void CurrentUserOnUserProfileChanged(object sender, UserProfileChangedEventArgs userProfileChangedEventArgs)
        {
            // A changed profile may have a new tracked-eye setting; only the cache is cleared, and
            // no event is raised.
            _isTrackingLeftEye = null;
            _isTrackingRightEye = null;
        }
    }
}
