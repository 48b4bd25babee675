using System;
using System.Collections.Generic;
using System.Windows;
using Tobii.QuavaRia.Client.Services;
using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Common;
using Tobii.QuavaRia.Common.Data;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// The static Calibration helper class. This class is used to perform
    /// all calibration operations on the connected eye tracker.
    /// A calibration may be much faster if the ambient lighting is not too bright.
    /// </summary>
    public static class Calibration
    {
        /// <summary>
        /// These three fields are set together in Init and cleared together in Close. Only
        /// _initialized is checked by the accessors below.
        /// </summary>
        private static bool _initialized;
        private static IInteractionManager _interactionManager;
        private static IEyeControlService _eyeControlService;

        #region Event Handling
        /// <summary>
        /// Every public event goes through this accessor, so using an event before Init or after
        /// Close throws InvalidOperationException instead of a NullReferenceException.
        /// </summary>
        private static IInteractionManager InteractionManager
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Calibration is not yet initialized or has been disposed.");
                }
                return _interactionManager;
            }
        }

        /// <summary>
        /// Occurs when a new calibration operation is started.
        /// </summary>
        public static event EventHandler<EventArgs> Started
        {
            // Subscribing needs Init to have run. The handler is attached to the current
            // interaction manager itself, so it does not carry over to a manager passed to a later
            // Init.
            add
            {
                InteractionManager.CalibrationStarted += value;
            }

            // Removing a handler also throws once Close has run, so handlers cannot be detached
            // through this event after shutdown.
            remove
            {
                InteractionManager.CalibrationStarted -= value;
            }
        }

        /// <summary>
        /// Occurs when the calibration is asking for the next point to start calibrating.
        /// </summary>
        public static event EventHandler<CalibrationMoveNextPointEventArgs> MoveToNextPoint
        {
            add
            {
                InteractionManager.MoveToNextPoint += value;
            }

            remove
            {
                InteractionManager.MoveToNextPoint -= value;
            }
        }

        /// <summary>
        /// Occurs when the calibration is informing that it's computing the calibration data.
        /// </summary>
        public static event EventHandler<EventArgs> CalculatingCalibration
        {
            add
            {
                InteractionManager.CalculatingCalibration += value;
            }

            remove
            {
                InteractionManager.CalculatingCalibration -= value;
            }
        }

        /// <summary>
        /// Occurs when the calibration has ended.
        /// </summary>
        public static event EventHandler<CalibrationFinishedEventArgs> Finished
        {
            add
            {
                InteractionManager.CalibrationFinished += value;
            }

            remove
            {
                InteractionManager.CalibrationFinished -= value;
            }
        }

        /// <summary>
        /// Occurs when the CalibrationResult information is changed between calibrations.
        /// </summary>
        public static event EventHandler<CalibrationChangedEventArgs> Changed
        {
            add
            {
                InteractionManager.CalibrationChanged += value;
            }

            remove
            {
                InteractionManager.CalibrationChanged -= value;
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Every public method and property except IsInitialized reads the service through here, so
        /// all of them throw the same InvalidOperationException outside Init and Close.
        /// </summary>
        private static IEyeControlService EyeControlService
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Calibration is not yet initialized or has been disposed.");
                }
                return _eyeControlService;
            }
        }

        /// <summary>
        /// Returns if the object is initialized or not
        /// </summary>
        public static bool IsInitialized
        {
            get { return _initialized; }
        }

        /// <summary>
        /// Gets the CalibrationResult of the last calibration calculation.
        /// </summary>
        public static CalibrationResult Current
        {
            get
            {
                // The service may return null or the shared server-side empty value; both are
                // handled below.
                var calibration = EyeControlService.CurrentCalibration;

                // Null and the server Empty both map to a fresh client Empty, so callers never
                // receive null.
                if (calibration == Common.Data.CalibrationResult.Empty || calibration == null)
                {
                    return CalibrationResult.Empty;
                }
                // Otherwise the server result is wrapped in a client-side result on every read, so
                // two reads give two separate instances.
                return new CalibrationResult(calibration);
            }
        }

        /// <summary>
        /// Gets whether the EyeTracker is currently performing a calibration.
        /// True if the EyeTracker is currently performing a calibration, otherwise false.
        /// </summary>
        public static bool IsCalibrating
        {
            get { return EyeControlService.IsCalibrating; }
        }

        /// <summary>
        /// Gets the firmware version of the last calibration result data.
        /// If CalibrationResult property is of type Empty, empty string will be returned
        /// </summary>
        public static string CurrentCalibrationFirmwareVersion
        {
            get { return EyeControlService.CurrentCalibrationFirmwareVersion; }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Starts a calibration with the calibration settings of the current user on the current
        /// calibration plane position.
        /// Monitor the calibration state by listening to the corresponding events; Started, MoveToNextPoint,
        /// CalculatingCalibration, and Finished.
        /// </summary>
        public static void Calibrate()
        {
            // Uses the stored profile of the current user; a caller who wants other settings must
            // use the overload below.
            var settings = Settings.CurrentUser.GetProfile().CalibrationSettings;
            Calibrate(settings);
        }

        /// <summary>
        /// Starts a calibration with the given calibration settings on the current
        /// calibration plane position.
        /// Monitor the calibration state by listening to the corresponding events; Started, MoveToNextPoint,
        /// CalculatingCalibration, and Finished.
        /// </summary>
        /// <param name="settings">The settings to use for this calibration</param>
        public static void Calibrate(CalibrationSettings settings)
        {
            // settings must not be null, because it is converted to the server type before the
            // call.
            EyeControlService.Calibrate(settings.ToServerType());
        }

        /// <summary>
        /// Performs a Recalibration with the given settings
        /// The recalibration points passed to this function should be either the existing points or a subset of the existing points.
        /// Recalibration points should also be unique
        /// Monitor the calibration state by listening to the corresponding events; Started, MoveToNextPoint,
        /// CalculatingCalibration, and Finished.
        /// </summary>
        /// <param name="targetPointsForRecalibration">A collection of points that should be included in the recalibration</param>        
        /// <param name="settings">The calibration settings to be used</param>
        public static void RecalibrateWithSettings(CalibrationSettings settings, IEnumerable<Point> targetPointsForRecalibration)
        {
            // The points are passed through as given; neither the subset rule nor uniqueness is
            // checked on this side.
            EyeControlService.RecalibrateWithSettings(settings.ToServerType(), targetPointsForRecalibration);
        }

        /// <summary>
        /// Performs a Recalibration with the specified calibration points.
        /// The recalibration points passed to this function should be either the existing points or a subset of the existing points.
        /// Recalibration points should also be unique
        /// Monitor the calibration state by listening to the corresponding events; Started, MoveToNextPoint,
        /// CalculatingCalibration, and Finished.
        /// </summary>
        /// <param name="targetPointsForRecalibration">A collection of points that should be included in the recalibration</param>
        public static void Recalibrate(IEnumerable<Point> targetPointsForRecalibration)
        {
            // The points are passed on unchanged, with no check for duplicates or for points
            // outside the existing set.
            EyeControlService.Recalibrate(targetPointsForRecalibration);
        }

        /// <summary>
        /// Removes the calibration points from the latest valid calibration and re-calculates calibration.
        /// The points to be removed are specified by the targetPointsForRecalibration collection.
        /// Monitor the calibration state by listening to the corresponding events.
        /// </summary>
        /// <param name="targetPointsToBeRemoved">A collection of points to be removed.</param>
        public static void RemovePoints(IEnumerable<Point> targetPointsToBeRemoved)
        {
            // The points are forwarded as given; any matching against the existing calibration is
            // left to the service.
            EyeControlService.RemoveCalibrationPoints(targetPointsToBeRemoved);
        }
        /// <summary>
        /// Interrupts a running calibration.
        /// </summary>
        public static void Interrupt()
        {
            EyeControlService.InterruptCalibration();
        }

        /// <summary>
        /// Continue to the next step in the calibration process.
        /// </summary>
        /// <remarks>
        /// In certain scenarios, an overlay isn't available to guide the user through the various steps in
        /// the calibration process. The Calibration API always waits for CalibrationStarted,
        /// CalibrationFinished and CalculatingCalibration until the application takes action.
        /// If an overlay isn't available, the application needs to call Step() to move onto the next step
        /// of the calibration. If using an overlay, calling Step() will have no effect.
        /// </remarks>
        public static void Step()
        {
            EyeControlService.StepCalibration();
        }

        /// <summary>
        /// Saves the last calibration helper result to a file.
        /// </summary>
        /// <param name="filePath">The absolute path to the file to save to.</param> 
        public static void SaveToFile(string filePath)
        {
            EyeControlService.SaveCalibrationToFile(filePath);
        }

        /// <summary>
        /// Loads the last calibration helper result from a file.
        /// </summary>
        /// <param name="filePath">The absolute path to a file containing calibration data.</param>  
        public static void LoadFromFile(string filePath)
        {
            EyeControlService.LoadCalibrationFromFile(filePath);
        }

        /// <summary>
        /// Saves the last calibration helper result to the given user profile
        /// (the user needs to already be logged in given the user profile name).
        /// </summary>
        /// <param name="userProfileName">The user to save the calibration to.</param>
        public static void SaveToUserProfile(string userProfileName)
        {
            EyeControlService.SaveCalibrationToUserProfile(userProfileName);
        }

        /// <summary>
        /// Loads the last calibration helper result from the given user profile
        /// (the user needs to already be logged in given the user profile name).
        /// </summary>
        /// <param name="userProfileName">The user to load the calibration from.</param>      
        public static void LoadFromUserProfile(string userProfileName)
        {
            EyeControlService.LoadCalibrationFromUserProfile(userProfileName);
        }

        #endregion

        #region Internal init and close methods
        /// <summary>
        /// Both arguments are checked before any field is written, so a failed Init leaves the
        /// previous state untouched.
        /// </summary>
        internal static void Init(IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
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

            // The flag is set last, so it only becomes true after both references are stored.
            _initialized = true;
        }

        /// <summary>
        /// This can also be called when not initialized; it only clears the state, and after it
        /// every accessor throws.
        /// </summary>
        internal static void Close()
        {
            _interactionManager = null;
            _eyeControlService = null;

            _initialized = false;
        }
        #endregion
    }
}
