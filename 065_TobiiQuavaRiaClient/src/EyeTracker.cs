using System;
using System.ServiceModel;
using System.Windows;
using Tobii.QuavaRia.Client.Services;
using Tobii.QuavaRia.Common;
using Tobii.QuavaRia.Common.Data;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains information about the connected eye tracker such as the serial number and the friendly name.
    /// </summary>
    public sealed class EyeTrackerInfo
    {
        /// <summary>
        /// This holds the raw value as given. The public DynamicMinDistance getter clamps it to the
        /// box limits on every read, so the stored value can lie outside them.
        /// </summary>
        private double _dynamicMinDistance;

        /// <summary>
        /// Initializes a new instance of <see cref="EyeTrackerInfo"/>.
        /// </summary>
        public EyeTrackerInfo()
            : this(string.Empty, string.Empty, string.Empty, string.Empty, 400d, 400d, 800d, false)

        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="EyeTrackerInfo"/>.
        /// </summary>
        /// <param name="info">The info.</param>
        internal EyeTrackerInfo(Common.Data.EyeTrackerInfo info)
            : this(info.SerialNumber, info.FriendlyName, info.ProductName, info.FirmwareVersion, info.DistanceToNearLimitOfBox, info.DynamicMinDistance, info.DistanceToFarLimitOfBox, info.IsFixedToScreen)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="EyeTrackerInfo"/>.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="friendlyName">The friendly name.</param>
        /// <param name="productName">The name of the eye tracker model that is connected</param>
        /// <param name="distanceToNearLimitOfBox">Distance to the near limit of the TrackBox Guide.</param>
        /// <param name="dynamicMinDistance">Distance at which the dynamic min limit should be set.</param>
        /// <param name="distanceToFarLimitOfBox">Distance to the far limit of the TrackBox Guide.</param>
        /// <param name="isFixedToScreen">Flags that the eye tracker device is fixed to the screen.</param>
        public EyeTrackerInfo(string serialNumber, string friendlyName, string productName, double distanceToNearLimitOfBox, double dynamicMinDistance, double distanceToFarLimitOfBox, bool isFixedToScreen)
            : this(serialNumber, friendlyName, productName, string.Empty, distanceToNearLimitOfBox, dynamicMinDistance, distanceToFarLimitOfBox, isFixedToScreen)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="EyeTrackerInfo"/>.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="friendlyName">The friendly name.</param>
        /// <param name="productName">The name of the eye tracker model that is connected</param>
        /// <param name="firmwareVersion">The firmware version setup in the eye tracker.</param>
        /// <param name="distanceToNearLimitOfBox">Distance to the near limit of the TrackBox Guide.</param>
        /// <param name="dynamicMinDistance">Distance at which the dynamic min limit should be set.</param>
        /// <param name="distanceToFarLimitOfBox">Distance to the far limit of the TrackBox Guide.</param>
        /// <param name="isFixedToScreen">Flags that the eye tracker device is fixed to the screen.</param>
        public EyeTrackerInfo(string serialNumber, string friendlyName, string productName, string firmwareVersion, double distanceToNearLimitOfBox, double dynamicMinDistance, double distanceToFarLimitOfBox, bool isFixedToScreen)
        {
            // The assignments run in any order without affecting the result. DynamicMinDistance
            // clamps only when it is read, not when it is set.
            SerialNumber = serialNumber;
            FriendlyName = friendlyName;
            ProductName = productName;
            FirmwareVersion = firmwareVersion;
            DistanceToNearLimitOfBox = distanceToNearLimitOfBox;
            DynamicMinDistance = dynamicMinDistance;
            DistanceToFarLimitOfBox = distanceToFarLimitOfBox;
            IsFixedToScreen = isFixedToScreen;
        }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        /// <value>The friendly name.</value>
        public string FriendlyName { get; private set; }

        /// <summary>
        /// Gets the eye tracker device name.
        /// </summary>
        /// <value>The device name.</value>
        public string ProductName { get; private set; }

        /// <summary>
        /// Gets the firmware version of the connected eye tracker.
        /// </summary>
        public string FirmwareVersion { get; private set; }
        
        /// <summary>
        /// The distance to the near limit of the TrackBox.
        /// </summary>
        public double DistanceToNearLimitOfBox { get; private set; }

        /// <summary>
        /// Gets the distance to the far limit of the TrackBox.
        /// </summary>
        public double DistanceToFarLimitOfBox { get; private set; }

        /// <summary>
        /// Flags that the eye tracking device (e.g. eye tracker) is fixed to the screen.
        /// </summary>
        public bool IsFixedToScreen { get; private set; }

        /// <summary>
        /// The distance to which a head should be moved before the system moves the box.
        /// </summary>
        public double DynamicMinDistance
        {
            // The result is clamped into the box. With near 400 and far 800, a stored 900 reads as
            // 800, a stored 300 reads as 400, and a stored 600 reads as 600.
            get
            {
                // The far limit is tested first. If near were greater than far, a value above far
                // would return far even though it is below near, so this order decides the result
                // in that case.
                if (_dynamicMinDistance > DistanceToFarLimitOfBox)
                {
                    return DistanceToFarLimitOfBox;
                }

                if (_dynamicMinDistance < DistanceToNearLimitOfBox)
                {
                    return DistanceToNearLimitOfBox;
                }

                return _dynamicMinDistance;
            }

            // The value is stored unclamped, so a later change to the box limits changes what the
            // getter returns.
            set { _dynamicMinDistance = value; }
        }
    }
    
    /// <summary>
    /// Provides properties, methods, and events that gives access to the eye tracker.
    /// </summary>
    public static class EyeTracker
    {
        /// <summary>
        /// These static fields hold the service connection for the whole process. They are null
        /// until Init is called and are set back to null by Close.
        /// </summary>
        private static IInteractionManager _interactionManager;
        private static IEyeControlService _eyeControlService;
        /// <summary>
        /// This flag guards both services. It is set only after both fields have been assigned, and
        /// it is cleared by Close.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Occurs when the connection state to the eye tracker changes.
        /// </summary>
        public static event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged
        {
            // Every event is forwarded straight to the interaction manager, so subscribing or
            // unsubscribing before Init, or after Close, throws InvalidOperationException.
            // Handlers attached before Close stay attached to the old manager and are not moved to
            // a new one after a later Init.
            add { InteractionManager.ConnectionStateChanged += value; }
            remove { InteractionManager.ConnectionStateChanged -= value; }
        }

        /// <summary>
        /// Occurs when eye tracker information changes.
        /// </summary>
        public static event EventHandler<EyeTrackerInformationChangedEventArgs> DeviceInformationChanged
        {
            // The public event name differs from the one on the manager (EyeTrackerInfoChanged),
            // but both refer to the same event.
            add { InteractionManager.EyeTrackerInfoChanged += value; }
            remove { InteractionManager.EyeTrackerInfoChanged -= value; }
        }

        /// <summary>
        /// Occurs when calibration plane size changes.
        /// </summary>
        public static event EventHandler<CalibrationPlaneSizeChangedEventArgs> CalibrationPlaneSizeChanged
        {
            add { InteractionManager.CalibrationPlaneSizeChanged += value; }
            remove { InteractionManager.CalibrationPlaneSizeChanged -= value; }
        }

        /// <summary>
        /// Occurs when the eye tracker service has started a firmware upgrade.
        /// </summary>
        public static event EventHandler<FirmwareUpgradeStartedEventArgs> FirmwareUpgradeStarted
        {
            // The three firmware-upgrade events all go through the same interaction manager as the
            // connection events.
            add { InteractionManager.FirmwareUpgradeStarted += value; }
            remove { InteractionManager.FirmwareUpgradeStarted -= value; }
        }

        /// <summary>
        /// Occurs when the eye tracker service has completed a firmware upgrade.
        /// </summary>
        public static event EventHandler<FirmwareUpgradeEndedEventArgs> FirmwareUpgradeEnded
        {
            add { InteractionManager.FirmwareUpgradeEnded += value; }
            remove { InteractionManager.FirmwareUpgradeEnded -= value; }
        }

        /// <summary>
        /// Occurs to report the progress of a firmware upgrade.
        /// </summary>
        public static event EventHandler<FirmwareUpgradeProgressEventArgs> FirmwareUpgradeProgress
        {
            add { InteractionManager.FirmwareUpgradeProgress += value; }
            remove { InteractionManager.FirmwareUpgradeProgress -= value; }
        }

        /// <summary>
        /// Gets a value indicating whether an eye tracker is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if an eye tracker is available; otherwise, <c>false</c>.
        /// </value>
        public static bool IsAvailable
        {
            // Each property read is a live call to the service, not a cached value. It throws
            // InvalidOperationException if EyeTracker is not initialized.
            get { return EyeControlService.IsEyeTrackerAvailable; }
        }

        /// <summary>
        /// Gets a value indicating whether an eye tracker is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if an eye tracker is connected; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// <i>IsAvailable</i> will return <see langword="false"/> if there is a problem with USB drivers. A problem with USB drivers will cause data retrieved
        /// from the various info properties (for example <see cref="DistanceToNearLimitOfBox"/>) to use the default value instead of that of an eye tracker.
        /// It is recommended to check that this property is <see langword="true"/> before relying on data from other various info properties (for example <see cref="DistanceToNearLimitOfBox"/>). 
        /// </remarks>
        public static bool IsConnected
        {
            get { return EyeControlService.IsEyeTrackerConnected; }
        }

        /// <summary>
        /// Gets the device information from the eye tracker.
        /// </summary>
        /// <value>
        /// The <see cref="EyeTrackerInfo"/> object for the connected eye tracker.
        /// </value>
        public static EyeTrackerInfo DeviceInformation
        {
            // Each read builds a new EyeTrackerInfo from the service data, so two reads never
            // return the same instance, and a returned value does not update itself.
            get { return new EyeTrackerInfo(EyeControlService.EyeTrackerInfo); }
        }

        /// <summary>
        /// Gets the current calibration plane size.
        /// </summary>
        /// <value>The calibration plane size.</value>
        public static Size CalibrationPlaneSize
        {
            get { return EyeControlService.CalibrationPlaneSize; }
        }

        /// <summary>
        /// Gets a value indicating whether the connected eye tracker can be upgraded with new firmware.
        /// </summary>
        /// <value>
        /// <c>true</c> if firmware upgrades are supported; otherwise, <c>false</c>.
        /// </value>
        public static bool CanUpgradeFirmware
        {
            get { return EyeControlService.CanUpgradeFirmware; }
        }

        /// <summary>
        /// Gets a value indicating whether the eye tracker service is in the process of upgrading the firmware of the eye tracker.
        /// </summary>
        /// <value>
        ///   <c>true</c> if a firmware upgrade is currently in progress; otherwise, <c>false</c>.
        /// </value>
        public static bool IsFirmwareUpgradeInProgress
        {
            get { return EyeControlService.IsFirmwareUpgradeInProgress; }
        }

        /// <summary>
        /// All service access goes through this guard, so every public member fails with the same
        /// exception and message when EyeTracker is not initialized.
        /// </summary>
        private static IEyeControlService EyeControlService
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("EyeTracker has not yet been initialized or has been disposed.");
                }
                return _eyeControlService;
            }
        }

        /// <summary>
        /// This is the same guard as EyeControlService, applied to the event forwarding.
        /// </summary>
        private static IInteractionManager InteractionManager
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("EyeTracker has not yet been initialized or has been disposed.");
                }
                return _interactionManager;
            }
        }

        /// <summary>
        /// Shows the eye tracker browser.
        /// </summary>
        public static void ShowEyeTrackerBrowser()
        {
            EyeControlService.ShowEyeTrackerBrowser();
        }

        /// <summary>
        /// Sets the calibration plane.
        /// </summary>
        /// <param name="screenSize">The screen size in meters.</param>
        /// <param name="distance">The distance in meters.</param>
        /// <param name="height">The height in meters.</param>
        /// <param name="angle">The angle in radians.</param>
        /// <param name="mountOffsetX">The amount in meters the eye tracker is offset from its default location in the x-axis</param>
        /// <param name="mountOffsetY">The amount in meters the eye tracker is offset from its default location in the y-axis</param>
        /// <param name="mountOffsetZ">The amount in meters the eye tracker is offset from its default location in the z-axis</param>
        /// <param name="mountAngle">The angle in degrees from which the eye tracker is turned in the x-axis</param>
        public static void SetCalibrationPlane(Size screenSize, double distance, double height, double angle, double mountOffsetX, double mountOffsetY, double mountOffsetZ, double mountAngle)
        {
            try
            {
                // The individual values are packed into CalibPlaneParameters without being checked
                // on the client side. The units follow the parameter documentation: meters,
                // radians for angle, and degrees for mountAngle.
                EyeControlService.SetCalibrationPlane(new CalibPlaneParameters(screenSize, distance, height, angle, mountOffsetX, mountOffsetY, mountOffsetZ, mountAngle));
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }       
        }

        /// <summary>
        /// Starts a firmware upgrade.
        /// </summary>
        /// <param name="firmwareFilePath">The full path to the firmware file to upgrade to.</param>
        public static void BeginFirmwareUpgrade(string firmwareFilePath)
        {
            try
            {
                // The path is passed to the service as given. Progress and completion are reported
                // through the FirmwareUpgrade events, not by this call.
                EyeControlService.BeginFirmwareUpgrade(firmwareFilePath);
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Inits the specified interaction manager.
        /// </summary>
        /// <param name="interactionManager">The interaction manager.</param>
        /// <param name="eyeControlService">The eye control service.</param>
        internal static void Init(IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
            // Both arguments are checked before any field is written, so a failed Init leaves the
            // earlier state untouched.
            if (interactionManager == null)
            {
                throw new ArgumentNullException("interactionManager");
            }
            if (eyeControlService == null)
            {
                throw new ArgumentNullException("eyeControlService");
            }

            // Init can be called again without Close and replaces the services. Handlers
            // subscribed through the old manager are not carried over.
            _interactionManager = interactionManager;
            _eyeControlService = eyeControlService;
            // The flag is set last, so the guards never report initialized while either service is
            // missing.
            _initialized = true;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        internal static void Close()
        {
            // Close does not check whether EyeTracker was initialized, so calling it twice is
            // harmless. Later access throws through the guards.
            _interactionManager = null;
            _eyeControlService = null;
            _initialized = false;
        }
    }
}
