using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.ServiceModel;
using System.Windows;
using Tobii.QuavaRia.Common.ServiceBase;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client.Services
{
    using Tobii.QuavaRia.Common.Data;
    using Tobii.QuavaRia.Common.Settings;

    /// <summary>
    /// Forwards every IEyeControlService member to the WCF channel supplied by SubscriptionClient,
    /// rewrapping each transport failure as a QuavaRiaException so callers see one error type for any
    /// service call.
    /// </summary>
    internal class WcfEyeControlClient : SubscriptionClient<IEyeControlService, EyeControlServiceEventId>,
        IEyeControlService
    {
        /// <summary>
        /// The callback service receives the events pushed by the service, and the configuration
        /// supplies the endpoint settings; both go straight to the base class.
        /// </summary>
        public WcfEyeControlClient(IEyeControlServiceCallback callbackService, Configuration configuration)
            : base(callbackService, configuration) { }

        #region IEyeControlService Members

        /// <summary>
        /// Register is one of only two members here that also unwrap a typed service fault, so a
        /// rejected registration reaches the caller as the service's own message.
        /// </summary>
        public void Register(int processId, string clientName, string authorizationCode)
        {
            try
            {
                // Any exception other than the two caught below, such as a timeout or a
                // communication error on an open channel, propagates unchanged.
                Channel.Register(processId, clientName, authorizationCode);
            }
            catch (FaultException<ServiceFaultDescriptor> faultEx)
            {
                // Only the detail message is kept; the fault itself is not attached as an inner
                // exception.
                throw new QuavaRiaException(faultEx.Detail.Message);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                // Raised when the local service is not listening; the original exception is kept
                // as the inner exception for diagnostics.
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// Only an unreachable endpoint is translated here; a fault thrown by the service reaches
        /// the caller as a raw FaultException.
        /// </summary>
        public void SetOffWindowProcessingMode(bool enabled)
        {
            try
            {
                Channel.SetOffWindowProcessingMode(enabled);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        #endregion

        #region IInteractionService Members

        /// <summary>
        /// The channel is cast to the sub-contract that declares this member; the cast succeeds
        /// only while IEyeControlService inherits ILicensingService.
        /// </summary>
        public void ShowLicenseManager(bool showActivationKey)
        {
            try
            {
                ((ILicensingService)Channel).ShowLicenseManager(showActivationKey);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void BringWindowToTop()
        {
            try
            {
                ((ILicensingService)Channel).BringWindowToTop();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// Each get and set is a separate round trip to the service, so two reads in a row can
        /// return different values.
        /// </summary>
        public InteractionMode InteractionMode
        {
            get
            {
                try
                {
                    return ((IInteractionService)Channel).InteractionMode;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
            set
            {
                try
                {
                    ((IInteractionService)Channel).InteractionMode = value;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// Reads and writes go to the service on every access; nothing is cached on the client
        /// side.
        /// </summary>
        public bool IsWindowsControlEnabled
        {
            get
            {
                try
                {
                    return ((IInteractionService)Channel).IsWindowsControlEnabled;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
            set
            {
                try
                {
                    ((IInteractionService)Channel).IsWindowsControlEnabled = value;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        #endregion

        #region IEyeTrackerService Members

        /// <summary>
        /// The members in this region reach IEyeTrackerService by casting the channel, which relies
        /// on that contract being part of IEyeControlService.
        /// </summary>
        public void ShowTrackStatus()
        {
            try
            {
                ((IEyeTrackerService)Channel).ShowTrackStatus();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void ShowTrackStatusWith(TrackStatusSettings settings)
        {
            try
            {
                ((IEyeTrackerService)Channel).ShowTrackStatusWith(settings);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void ShowTrackStatusAt(Point location, Size size)
        {
            try
            {
                ((IEyeTrackerService)Channel).ShowTrackStatusAt(location, size);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }
        public void HideTrackStatus()
        {
            try
            {
                ((IEyeTrackerService)Channel).HideTrackStatus();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public bool IsTrackStatusVisible
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).IsTrackStatusVisible;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// A fresh result is fetched from the service on each read.
        /// </summary>
        public CalibrationResult CurrentCalibration
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).CurrentCalibration;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public bool IsCalibrating
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).IsCalibrating;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public string CurrentCalibrationFirmwareVersion
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).CurrentCalibrationFirmwareVersion;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// Calibration runs in the service; this call only forwards the request and the settings.
        /// </summary>
        public void Calibrate(CalibrationSettings settings)
        {
            try
            {
                ((IEyeTrackerService)Channel).Calibrate(settings);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// The target points are serialized and sent in the request, so a lazily evaluated sequence
        /// is enumerated here, on the calling thread.
        /// </summary>
        public void RecalibrateWithSettings(CalibrationSettings settings, IEnumerable<Point> targetPointsForRecalibration)
        {
            try
            {
                ((IEyeTrackerService)Channel).RecalibrateWithSettings(settings, targetPointsForRecalibration);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// The points passed here must be supplied by the caller; the points of the current
        /// calibration are not filled in by this class.
        /// </summary>
        public void Recalibrate(IEnumerable<Point> targetPointsForRecalibration)
        {
            try
            {
                ((IEyeTrackerService)Channel).Recalibrate(targetPointsForRecalibration);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void RemoveCalibrationPoints(IEnumerable<Point> targetPointsToBeRemoved)
        {
            try
            {
                ((IEyeTrackerService)Channel).RemoveCalibrationPoints(targetPointsToBeRemoved);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void InterruptCalibration()
        {
            try
            {
                ((IEyeTrackerService)Channel).InterruptCalibration();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void StepCalibration()
        {
            try
            {
                ((IEyeTrackerService)Channel).StepCalibration();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// The path is passed to the service as it stands and is resolved in the service process,
        /// not against this client's working directory.
        /// </summary>
        public void SaveCalibrationToFile(string filePath)
        {
            try
            {
                ((IEyeTrackerService)Channel).SaveCalibrationToFile(filePath);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// The path is resolved by the service, so it must be reachable from that process.
        /// </summary>
        public void LoadCalibrationFromFile(string filePath)
        {
            try
            {
                ((IEyeTrackerService)Channel).LoadCalibrationFromFile(filePath);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void SaveCalibrationToUserProfile(string userProfileName)
        {
            try
            {
                ((IEyeTrackerService)Channel).SaveCalibrationToUserProfile(userProfileName);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void LoadCalibrationFromUserProfile(string userProfileName)
        {
            try
            {
                ((IEyeTrackerService)Channel).LoadCalibrationFromUserProfile(userProfileName);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public Eye TrackedEye
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).TrackedEye;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public EyeTrackerInfo EyeTrackerInfo
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).EyeTrackerInfo;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public bool IsEyeTrackerAvailable
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).IsEyeTrackerAvailable;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// Together with Register, this is the only member that translates a typed service fault,
        /// so a failing gaze read yields the service's message instead of a raw FaultException.
        /// </summary>
        public Point CurrentCoordinate
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).CurrentCoordinate;
                }
                catch (FaultException<ServiceFaultDescriptor> faultEx)
                {
                    throw new QuavaRiaException(faultEx.Detail.Message);
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public Size CalibrationPlaneSize
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).CalibrationPlaneSize;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public void SetCalibrationPlane(CalibPlaneParameters calibPlaneParameters)
        {
            try
            {
                ((IEyeTrackerService)Channel).SetCalibrationPlane(calibPlaneParameters);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void ShowEyeTrackerBrowser()
        {
            try
            {
                ((IEyeTrackerService)Channel).ShowEyeTrackerBrowser();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }
        #endregion

        #region ILifecycleService Members
        /// <summary>
        /// No cast is needed here because the member is reached through the channel type itself.
        /// </summary>
        public ReadOnlyCollection<string> RegisteredClients
        {
            get
            {
                try
                {
                    return Channel.RegisteredClients;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }
        #endregion

        #region IEyeControlService Members

        public ReadOnlyCollection<string> PubliclyVisibleClients
        {
            get
            {
                try
                {
                    return Channel.PubliclyVisibleClients;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        #endregion IEyeControlService Members

        #region ISettingsService Members

        /// <summary>
        /// Returns the service's copy of the settings; changing the returned object does nothing
        /// until it is passed to UpdateServerSettings.
        /// </summary>
        public ServerSettings GetServerSettings()
        {
            try
            {
                return ((ISettingsService)Channel).GetServerSettings();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void UpdateServerSettings(ServerSettings serverSettings)
        {
            try
            {
                ((ISettingsService)Channel).UpdateServerSettings(serverSettings);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// Fully qualified because the client-side ClientSettings type in this library has the same
        /// name.
        /// </summary>
        public Tobii.QuavaRia.Common.Settings.ClientSettings GetClientSettings(string clientName)
        {
            try
            {
                return ((ISettingsService)Channel).GetClientSettings(clientName);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// Settings must already be in the server-side type; CurrentClientSettingsManager converts
        /// with ToServerType before calling this.
        /// </summary>
        public void UpdateClientSettings(string clientName, Tobii.QuavaRia.Common.Settings.ClientSettings settings)
        {
            try
            {
                ((ISettingsService)Channel).UpdateClientSettings(clientName, settings);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        #endregion //ISettingsService Members

        #region IUserProfileService Members

        public ReadOnlyCollection<string> UserProfileNames
        {
            get
            {
                try
                {
                    return ((IUserProfileService)Channel).UserProfileNames;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// Both the getter and the setter wrap connection failures in a QuavaRiaException.
        /// </summary>
        public string CurrentUserProfileName
        {
            get
            {
                try
                {
                    return ((IUserProfileService)Channel).CurrentUserProfileName;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
            set
            {
                try
                {
                    ((IUserProfileService)Channel).CurrentUserProfileName = value;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public UserProfile CurrentUserProfile
        {
            get
            {
                try
                {
                    return ((IUserProfileService)Channel).CurrentUserProfile;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// The new profile is created from basedOnProfile, and the profile the service returns is
        /// passed back to the caller.
        /// </summary>
        public UserProfile AddUserProfile(string userProfileName, string basedOnProfile)
        {
            try
            {
                return ((IUserProfileService)Channel).AddUserProfile(userProfileName, basedOnProfile);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void RemoveUserProfile(string userProfileName)
        {
            try
            {
                ((IUserProfileService)Channel).RemoveUserProfile(userProfileName);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public UserProfile GetUserProfile(string userProfileName)
        {
            try
            {
                return ((IUserProfileService)Channel).GetUserProfile(userProfileName);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void UpdateUserProfile(string userProfileName, UserProfile settings)
        {
            try
            {
                ((IUserProfileService)Channel).UpdateUserProfile(userProfileName, settings);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public InteractionSettings GetClientInteractionSettings(string userProfileName, string clientName)
        {
            try
            {
                return ((IUserProfileService)Channel).GetClientInteractionSettings(userProfileName, clientName);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void UpdateClientInteractionSettings(string userProfileName, string clientName, InteractionSettings settings)
        {
            try
            {
                ((IUserProfileService)Channel).UpdateClientInteractionSettings(userProfileName, clientName, settings);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public ClientPropertyCollection GetClientPropertyStore(string userProfileName)
        {
            try
            {
                return ((IUserProfileService)Channel).GetClientPropertyStore(userProfileName);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void UpdateClientPropertyStore(string userProfileName, ClientPropertyCollection properties)
        {
            try
            {
                ((IUserProfileService)Channel).UpdateClientPropertyStore(userProfileName, properties);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        #endregion //IUserProfileService Members

        #region IEyeTrackerService Members

        public bool IsEyeTrackerConnected
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).IsEyeTrackerConnected;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public bool CanUpgradeFirmware
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).CanUpgradeFirmware;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public bool IsFirmwareUpgradeInProgress
        {
            get
            {
                try
                {
                    return ((IEyeTrackerService)Channel).IsFirmwareUpgradeInProgress;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// This call only starts the upgrade; IsFirmwareUpgradeInProgress reports whether it is
        /// still running.
        /// </summary>
        public void BeginFirmwareUpgrade(string firmwareFilePath)
        {
            try
            {
                ((IEyeTrackerService)Channel).BeginFirmwareUpgrade(firmwareFilePath);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }



        #endregion IEyeTrackerService Members

        #region ILanguageService Members
        public string CurrentCulture
        {
            get
            {
                try
                {
                    return Channel.CurrentCulture;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
            set
            {
                try
                {
                    Channel.CurrentCulture = value;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }
        #endregion

        #region IKeyboardService Members

        /// <summary>
        /// A null dock is sent to the service as null, leaving the choice of dock side to the
        /// service.
        /// </summary>
        public void ShowKeyboard(WindowsControlKeyboardDockSide? dock, bool enterCloses)
        {
            try
            {
                ((IKeyboardService)Channel).ShowKeyboard(dock, enterCloses);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }
        public void HideKeyboard()
        {
            try
            {
                ((IKeyboardService)Channel).HideKeyboard();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        #endregion
    }
}
