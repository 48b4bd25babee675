/*
 * Gives the client one object for the whole eye-control service contract: each call, property read
 * and property write goes straight to the Channel supplied by the SubscriptionClient base. The
 * class has no fields and keeps no results, so every property access, even repeated getters, is a
 * separate remote call. Every member turns EndpointNotFoundException into QuavaRiaException with
 * one fixed message and the original kept as inner exception. Register and CurrentCoordinate also
 * turn FaultException<ServiceFaultDescriptor> into a QuavaRiaException holding only the fault
 * detail's message. Any other exception from the channel reaches the caller unchanged.
 */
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
        /// Both arguments go unchanged to the base class, which supplies Channel; this class adds
        /// no setup of its own.
        /// </summary>
        public WcfEyeControlClient(IEyeControlServiceCallback callbackService, Configuration configuration)
            : base(callbackService, configuration) { }

        #region IEyeControlService Members

        /// <summary>
        /// One of only two members here that also translate service faults; the other is
        /// CurrentCoordinate.
        /// </summary>
        public void Register(int processId, string clientName, string authorizationCode)
        {
            try
            {
                Channel.Register(processId, clientName, authorizationCode);
            }
            catch (FaultException<ServiceFaultDescriptor> faultEx)
            {
                // The new exception carries just the detail's message, with no inner exception, so
                // the fault object itself is not passed on.
                throw new QuavaRiaException(faultEx.Detail.Message);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                // The text is the same in every member; the EndpointNotFoundException stays
                // reachable through InnerException for diagnosis.
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void SetOffWindowProcessingMode(bool enabled)
        {
            try
            {
                // The flag is sent as given and nothing records it locally, so the server holds
                // the only copy of this mode.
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
        /// The call goes through Channel viewed as ILicensingService; only
        /// EndpointNotFoundException is translated, so any other exception, including one raised by
        /// the cast, reaches the caller as is.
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

        /// <summary>
        /// Uses the same ILicensingService view of Channel as ShowLicenseManager, with the same
        /// exception handling.
        /// </summary>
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
        /// The getter and the setter each make their own remote call; a read straight after a write
        /// returns whatever the server now reports, not a value stored here.
        /// </summary>
        public InteractionMode InteractionMode
        {
            get
            {
                try
                {
                    return Channel.InteractionMode;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
            // The assignment becomes a remote call; if it fails with a connection error the caller
            // gets a QuavaRiaException rather than a silent no-op.
            set
            {
                try
                {
                    Channel.InteractionMode = value;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// Same read-and-write pattern as InteractionMode: no local copy, one round trip per
        /// access.
        /// </summary>
        public bool IsWindowsControlEnabled
        {
            get
            {
                try
                {
                    return Channel.IsWindowsControlEnabled;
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
                    Channel.IsWindowsControlEnabled = value;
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
        /// The first of three ways to show track status: with no arguments, with a
        /// TrackStatusSettings object, or at an explicit location and size.
        /// </summary>
        public void ShowTrackStatus()
        {
            try
            {
                Channel.ShowTrackStatus();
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
                // The settings object is forwarded unchanged; no check of its contents happens on
                // the client.
                Channel.ShowTrackStatusWith(settings);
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
                // Point and Size are the WPF types from System.Windows and are sent as given, so
                // negative or zero sizes are not caught here.
                Channel.ShowTrackStatusAt(location, size);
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
                // Pairs with the three Show methods; the result can be read back through
                // IsTrackStatusVisible.
                Channel.HideTrackStatus();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// Read-only here; visibility changes only through the Show and Hide methods.
        /// </summary>
        public bool IsTrackStatusVisible
        {
            get
            {
                try
                {
                    return Channel.IsTrackStatusVisible;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// Each read fetches the calibration result from the server again, so two reads may return
        /// different objects.
        /// </summary>
        public CalibrationResult CurrentCalibration
        {
            get
            {
                try
                {
                    return Channel.CurrentCalibration;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// Also read-only and uncached; code that polls it makes one remote call per poll.
        /// </summary>
        public bool IsCalibrating
        {
            get
            {
                try
                {
                    return Channel.IsCalibrating;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// The version string is returned exactly as the server sends it, including null.
        /// </summary>
        public string CurrentCalibrationFirmwareVersion
        {
            get
            {
                try
                {
                    return Channel.CurrentCalibrationFirmwareVersion;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public void Calibrate(CalibrationSettings settings)
        {
            try
            {
                // The settings pass through without any client-side validation.
                Channel.Calibrate(settings);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void RecalibrateWithSettings(CalibrationSettings settings, IEnumerable<Point> targetPointsForRecalibration)
        {
            try
            {
                // Differs from Recalibrate only in also sending CalibrationSettings; both hand the
                // point sequence to the channel as given.
                Channel.RecalibrateWithSettings(settings, targetPointsForRecalibration);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void Recalibrate(IEnumerable<Point> targetPointsForRecalibration)
        {
            try
            {
                Channel.Recalibrate(targetPointsForRecalibration);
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
                // Uses the same kind of point sequence as the recalibration calls, but names
                // points to remove rather than points to recalibrate.
                Channel.RemoveCalibrationPoints(targetPointsToBeRemoved);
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
                // Like every member here, the call is made whether or not IsCalibrating is true;
                // no local state is checked first.
                Channel.InterruptCalibration();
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
                // Takes no arguments; what a single step does is decided entirely on the server
                // side.
                Channel.StepCalibration();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void SaveCalibrationToFile(string filePath)
        {
            try
            {
                // The path is not checked, resolved or made absolute on the client; it travels as
                // plain text in the server call.
                Channel.SaveCalibrationToFile(filePath);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void LoadCalibrationFromFile(string filePath)
        {
            try
            {
                // Mirrors SaveCalibrationToFile: the path is forwarded untouched.
                Channel.LoadCalibrationFromFile(filePath);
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
                // Takes a user profile name rather than a path; the name is not checked against
                // UserProfileNames first.
                Channel.SaveCalibrationToUserProfile(userProfileName);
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
                // Mirrors SaveCalibrationToUserProfile with the same unchecked profile name.
                Channel.LoadCalibrationFromUserProfile(userProfileName);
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
                    // A plain read of the server's current value; it has no setter here.
                    return Channel.TrackedEye;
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
                    // The info object comes back from the channel each time it is read; nothing is
                    // kept between reads.
                    return Channel.EyeTrackerInfo;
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
                    // A separate remote call from IsEyeTrackerConnected below; each of the two
                    // reports only what the server returns for it.
                    return Channel.IsEyeTrackerAvailable;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        /// <summary>
        /// The only property that translates service faults as well as connection errors, so a
        /// caller polling it sees just QuavaRiaException for both.
        /// </summary>
        public Point CurrentCoordinate
        {
            get
            {
                try
                {
                    return Channel.CurrentCoordinate;
                }
                catch (FaultException<ServiceFaultDescriptor> faultEx)
                {
                    // As in Register, only the fault detail's message survives in the new
                    // exception.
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
                    // Read-only here; it can be changed only through SetCalibrationPlane.
                    return Channel.CalibrationPlaneSize;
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
                // The parameters object is sent unchanged, and a later CalibrationPlaneSize read
                // asks the server again rather than reusing it.
                Channel.SetCalibrationPlane(calibPlaneParameters);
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
                // Takes no arguments and returns nothing; any result has to be read through other
                // members.
                Channel.ShowEyeTrackerBrowser();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }
        #endregion

        #region ILifecycleService Members
        public ReadOnlyCollection<string> RegisteredClients
        {
            get
            {
                try
                {
                    // The collection comes back from the channel on each read; repeated reads make
                    // repeated calls.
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
                    // Same handling as RegisteredClients; the two lists come from separate service
                    // members.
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

        public ServerSettings GetServerSettings()
        {
            try
            {
                // Returns the server's object directly, with no copy or cache on the client.
                return Channel.GetServerSettings();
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
                // The whole settings object is sent in one call; there is no partial update here.
                Channel.UpdateServerSettings(serverSettings);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        /// <summary>
        /// Service faults are not translated here; CurrentClientSettingsManager calls this method
        /// on its IEyeControlService and converts FaultException&lt;ServiceFaultDescriptor&gt;
        /// itself.
        /// </summary>
        public Tobii.QuavaRia.Common.Settings.ClientSettings GetClientSettings(string clientName)
        {
            try
            {
                return Channel.GetClientSettings(clientName);
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        public void UpdateClientSettings(string clientName, Tobii.QuavaRia.Common.Settings.ClientSettings settings)
        {
            try
            {
                // The same holds for this update call, which CurrentClientSettingsManager makes
                // after converting its settings with ToServerType.
                Channel.UpdateClientSettings(clientName, settings);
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
                    // The names are fetched on each read, so a profile added through
                    // AddUserProfile appears on the next read only if the server lists it.
                    return Channel.UserProfileNames;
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
                    return Channel.CurrentUserProfileName;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
            // Setting the name is a remote call; the getter does not return the assigned value
            // from a local field.
            set
            {
                try
                {
                    Channel.CurrentUserProfileName = value;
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
                    // A separate call from CurrentUserProfileName, so the two reads are not taken
                    // together and can disagree if the server changes between them.
                    return Channel.CurrentUserProfile;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public UserProfile AddUserProfile(string userProfileName, string basedOnProfile)
        {
            try
            {
                // Both names are forwarded as given, including null; how an unknown or missing
                // base profile is handled is up to the server.
                return Channel.AddUserProfile(userProfileName, basedOnProfile);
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
                // No local check that the name exists or is the current profile before the call.
                Channel.RemoveUserProfile(userProfileName);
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
                // Returns the server's UserProfile for the given name without caching it.
                return Channel.GetUserProfile(userProfileName);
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
                // The profile name and the settings object are sent separately, so the name passed
                // here selects the target on the server.
                Channel.UpdateUserProfile(userProfileName, settings);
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
                // Settings are looked up by both profile name and client name; neither is checked
                // on the client.
                return Channel.GetClientInteractionSettings(userProfileName, clientName);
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
                // Counterpart of GetClientInteractionSettings with the same two-name key.
                Channel.UpdateClientInteractionSettings(userProfileName, clientName, settings);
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
                // The store is read per user profile, and the whole collection is returned in one
                // call.
                return Channel.GetClientPropertyStore(userProfileName);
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
                // The whole collection is sent back in one call, matching how
                // GetClientPropertyStore returns it.
                Channel.UpdateClientPropertyStore(userProfileName, properties);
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
                    // Sits in a second IEyeTrackerService region but is handled exactly like the
                    // members of the first one.
                    return Channel.IsEyeTrackerConnected;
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
                    // A plain uncached read, like the other status flags.
                    return Channel.CanUpgradeFirmware;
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
                    // Callers that wait for an upgrade must read this repeatedly, and each read is
                    // its own remote call.
                    return Channel.IsFirmwareUpgradeInProgress;
                }
                catch (EndpointNotFoundException timeoutEx)
                {
                    throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
                }
            }
        }

        public void BeginFirmwareUpgrade(string firmwareFilePath)
        {
            try
            {
                // The firmware path is forwarded as text without any check on the client.
                Channel.BeginFirmwareUpgrade(firmwareFilePath);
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
                    // The culture is exchanged as a string; no CultureInfo parsing or validation
                    // happens here.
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
                    // An invalid culture name is passed on unchecked, so any rejection comes from
                    // the server.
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
        /// A null dock is forwarded as null rather than replaced with a default, so that case is
        /// left to the server.
        /// </summary>
        public void ShowKeyboard(WindowsControlKeyboardDockSide? dock, bool enterCloses)
        {
            try
            {
                Channel.ShowKeyboard(dock, enterCloses);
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
                // Takes no arguments, so it does not depend on the dock or enterCloses values
                // given to ShowKeyboard.
                Channel.HideKeyboard();
            }
            catch (EndpointNotFoundException timeoutEx)
            {
                throw new QuavaRiaException("There was a problem trying to communicate with the server.", timeoutEx);
            }
        }

        #endregion
    }
}
