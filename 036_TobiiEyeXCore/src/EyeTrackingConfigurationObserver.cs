/*
 * Connects the eye-tracking state tree with the configuration provider in both directions. The
 * constructor subscribes the observer to the state manager and installs five command handlers.
 * These handlers check their property-bag arguments, then store calibration data or create,
 * rename, delete or select user profiles. Any rejected input becomes a CommandException that
 * carries an "ErrorMessage" entry and a result code. When the state manager reports a bag,
 * StateChanged writes tracked eyes to the configuration and the active host, mirrors the profile
 * name under "user.currentprofile.name", and forwards the black-bars flag to the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Server.Common;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using TrackedEyes = Tobii.Interaction.Framework.TrackedEyes;

namespace Tobii.EyeX.Core
{
    public class EyeTrackingConfigurationObserver : IStateObserver
    {
        private readonly IStateManager _stateManager;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly ICommandManager _commandManager;
        private readonly IEyeTrackingHostManager _eyeTrackingHostManager;

        /// <summary>
        /// The three state paths this observer declares through ObservesPaths; StateChanged acts
        /// only on bags under "eyeTracking.currentprofile" or exactly at the black-bars path.
        /// </summary>
        private readonly IEnumerable<PropertyPath> _providesPaths = new List<PropertyPath>
        {
            (PropertyPath)"eyeTracking.currentprofile.trackedeyes",
            (PropertyPath)"eyeTracking.currentprofile.name",
            (PropertyPath)"eyeTracking.nonnativeaspectratioadaption.useblackbars"
        };

        public EyeTrackingConfigurationObserver(
            IStateManager stateManager,
            IConfigurationProvider configurationProvider,
            ICommandManager commandManager,
            IEyeTrackingHostManager eyeTrackingHostManager)
        {
            _stateManager = stateManager;
            _configurationProvider = configurationProvider;
            _commandManager = commandManager;
            _eyeTrackingHostManager = eyeTrackingHostManager;

            // This passes the instance to the state manager while the constructor is still
            // running, so all four fields are assigned first, because StateChanged reads them.
            _stateManager.AddObserver(this);
            RegisterCommands(commandManager);
        }

        private void RegisterCommands(ICommandManager commandManager)
        {
            // Checks run in a fixed order: profile name, uri, timestamp, point count, then data.
            // The first failure throws, so a caller sees one error per attempt, and the profile
            // must already be listed by GetUserProfiles.
            commandManager.RegisterCommandHandler(CommandType.AddCalibrationToProfile, cmd =>
            {
                var commandData = cmd.Data;

                var profileName = commandData.GetValueOrDefault<string>("ProfileName");
                if (string.IsNullOrEmpty(profileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Profile name cannot be empty");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidArgument);
                }
                else if (!_configurationProvider.GetUserProfiles().Contains(profileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Profile name argument does not match any of the existing profiles");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidProfileName);
                }

                var deviceUri = commandData.GetValueOrDefault<string>("Uri");
                if (string.IsNullOrEmpty(deviceUri))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Tracker uri cannot be empty");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidArgument);
                }
                else if (deviceUri.EndsWith("/"))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Invalid tracker uri. Trailing slash not allowed: " + deviceUri);
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidArgument);
                }

                Uri trackerUri;
                // RelativeOrAbsolute accepts relative strings as well, so this check refuses only
                // text that forms neither kind of uri.
                if (!Uri.TryCreate(deviceUri, UriKind.RelativeOrAbsolute, out trackerUri))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Malformed tracker uri");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidArgument);
                }

                var timestamp = commandData.GetValueOrDefault<string>("Timestamp");
                if (string.IsNullOrEmpty(timestamp))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Timestamp cannot be empty");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidArgument);
                }

                var numDataPoints = commandData.GetValueOrDefault<int>("NumOfCalibrationPoints");
                // Only exactly zero is refused; a negative count passes this check and reaches
                // UserCalibrationData unchanged.
                if (numDataPoints == 0)
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Calibration cannot have zero data points");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidArgument);
                }

                var data = commandData.GetValueOrDefault<byte[]>("Data");
                // A null array and an empty array are both refused with the same message and
                // result code.
                if (data == null || data.Length == 0)
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Calibration data cannot be null");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidArgument);
                }

                // The catch clauses are matched in order. ArgumentNullException and
                // TobiiConfigurationException get specific messages, and any other exception falls
                // to the generic one. All three report ResultCode.UnknownError, and the caught
                // exception is not passed on inside the CommandException.
                try
                {
                    _configurationProvider.SetCalibration(trackerUri, profileName,
                        new UserCalibrationData(timestamp, numDataPoints, data));
                }
                catch (ArgumentNullException ex)
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Could not set calibration: Argument " + ex.ParamName + " cannot be null");
                    throw new CommandException(errorMessage.Build(), ResultCode.UnknownError);
                }
                catch (TobiiConfigurationException ex)
                {
                    string detailedErrorMessage;
                    // Only ConfigurationInvalid and DataMissing get their own text; every other
                    // status reads "Unknown error happened".
                    switch (ex.ConfigurationStatus)
                    {
                        case ConfigurationStatus.ConfigurationInvalid:
                            detailedErrorMessage = "Monitor configuration invalid";
                            break;
                        case ConfigurationStatus.DataMissing:
                            detailedErrorMessage = "Monitor configuration incomplete";
                            break;
                        default:
                            detailedErrorMessage = "Unknown error happened";
                            break;
                    }

                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Could not set calibration: " + detailedErrorMessage);
                    throw new CommandException(errorMessage.Build(), ResultCode.UnknownError);
                }
                catch (Exception)
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Could not set calibration");
                    throw new CommandException(errorMessage.Build(), ResultCode.UnknownError);
                }
            });

            // An empty name is reported with ResultCode.UnknownError, and a name not returned by
            // GetUserProfiles with InvalidProfileName. Only a listed name reaches
            // SetCurrentUserProfile.
            commandManager.RegisterCommandHandler(CommandType.SetCurrentProfile, cmd =>
            {
                var profileName = cmd.Data.GetValueOrDefault<string>("ProfileName");
                if (string.IsNullOrEmpty(profileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Malformed profile name argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.UnknownError);
                }
                else if (!(_configurationProvider.GetUserProfiles().Contains(profileName)))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Profile name argument does not match any of the existing profiles");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidProfileName);
                }

                _configurationProvider.SetCurrentUserProfile(profileName);
            });

            // The reverse of the existence check in the other handlers: the name must be non-empty
            // and not yet listed, so creating a profile that already exists yields
            // ProfileAlreadyExists.
            commandManager.RegisterCommandHandler(CommandType.CreateUserProfile, cmd =>
            {
                var profileName = cmd.Data.GetValueOrDefault<string>("ProfileName");
                if (string.IsNullOrEmpty(profileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Malformed profile name argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidArgument);
                }
                else if (_configurationProvider.GetUserProfiles().Contains(profileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Profile name already exists");
                    throw new CommandException(errorMessage.Build(), ResultCode.ProfileAlreadyExists);
                }

                _configurationProvider.CreateUserProfile(profileName);
            });

            // Both names are read before any check. The old name must exist and the new name must
            // not, so renaming "A" to "A" is refused with ProfileAlreadyExists.
            commandManager.RegisterCommandHandler(CommandType.RenameUserProfile, cmd =>
            {
                var commandData = cmd.Data;

                var oldProfileName = commandData.GetValueOrDefault<string>("OldProfileName");
                var profileName = commandData.GetValueOrDefault<string>("ProfileName");
                if (string.IsNullOrEmpty(oldProfileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Malformed old profile name argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidArgument);
                }
                else if (string.IsNullOrEmpty(profileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Malformed profile name argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.UnknownError);
                }
                else if (!(_configurationProvider.GetUserProfiles().Contains(oldProfileName)))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Profile name argument does not match any of the existing profiles");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidProfileName);
                }
                else if (_configurationProvider.GetUserProfiles().Contains(profileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Profile name already exists");
                    throw new CommandException(errorMessage.Build(), ResultCode.ProfileAlreadyExists);
                }

                _configurationProvider.RenameUserProfile(oldProfileName, profileName);
            });

            // This handler checks the name the same way as SetCurrentProfile. It then moves the
            // current selection away from the profile before deleting it.
            commandManager.RegisterCommandHandler(CommandType.DeleteUserProfile, cmd =>
            {
                var commandData = cmd.Data;

                var profileName = commandData.GetValueOrDefault<string>("ProfileName");
                if (string.IsNullOrEmpty(profileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Malformed profile name argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.UnknownError);
                }
                else if (!_configurationProvider.GetUserProfiles().ToList().Contains(profileName))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Profile name argument does not match any of the existing profiles");
                    throw new CommandException(errorMessage.Build(), ResultCode.InvalidProfileName);
                }

                // The current profile is switched before deletion, so the selection never points
                // at a deleted profile. With profiles "A" and "B" and "A" current, "B" becomes
                // current and then "A" is removed. If "A" is the only profile, FirstOrDefault
                // yields null and the current profile is set to the empty string.
                if (_configurationProvider.GetCurrentUserProfile() == profileName)
                {
                    _configurationProvider.SetCurrentUserProfile(
                        _configurationProvider.GetUserProfiles()
                            .FirstOrDefault(x => x != profileName) ?? string.Empty);
                }

                _configurationProvider.DeleteUserProfile(profileName);
            });
        }

        public IEnumerable<PropertyPath> ObservesPaths { get { return _providesPaths; } }
        public bool IsStore { get { return true; } }

        /// <summary>
        /// The two top-level checks are independent, so one bag can in principle pass both. Each
        /// value inside is read with TryGetValue, so an absent value is skipped rather than thrown.
        /// </summary>
        public void StateChanged(IStateBag stateBag)
        {
            // Within this branch, tracked eyes and the profile name are handled separately. A bag
            // can carry either one, both or neither.
            if (stateBag.RepresentsNode.RepresentsSubsetOf((PropertyPath)"eyeTracking.currentprofile"))
            {
                TrackedEyes trackedEyes;
                if (stateBag.TryGetValue<TrackedEyes>(out trackedEyes,
                    "eyeTracking.currentprofile.trackedeyes"))
                {
                    try
                    {
                        // The configuration is written before the host. If SetTrackedEye throws
                        // TobiiConfigurationException, the host is not updated and the failure is
                        // only logged. The ?. skips the host call when there is no active host.
                        _configurationProvider.SetTrackedEye(_configurationProvider.GetCurrentUserProfile(),
                            trackedEyes.ToConfigTrackedEyes());

                        _eyeTrackingHostManager.CurrentActiveHost?.SetTrackedEyes(trackedEyes.ToConfigTrackedEyes());
                    }
                    catch (TobiiConfigurationException ex)
                    {
                        // Only TobiiConfigurationException is caught here; any other exception
                        // from either call leaves StateChanged.
                        this.LogWarning(
                            "Failed to set state value : eyeTracking.currentprofile.trackedeyes", ex);
                    }
                }

                string profileName;
                // A missing or empty name is not mirrored. The value returned by
                // SetStateValueAsync is not awaited, so StateChanged returns without waiting for
                // that write.
                if (stateBag.TryGetValue<string>(out profileName,
                    "eyeTracking.currentprofile.name") && !profileName.IsNullOrEmpty())
                {
                    _stateManager.SetStateValueAsync((PropertyPath)"user.currentprofile.name", profileName);
                }
            }

            // This branch needs an exact path match, unlike the subset test above, so a bag for a
            // parent node does not reach it.
            if (stateBag.RepresentsNode.Path == "eyeTracking.nonnativeaspectratioadaption.useblackbars")
            {
                bool useBlackBars;
                if (stateBag.TryGetValue(out useBlackBars, "eyeTracking.nonnativeaspectratioadaption.useblackbars"))
                {
                    _configurationProvider.SetBlackBarsActive(useBlackBars);
                }
                else
                {
                    // If the bag holds no bool at that path, the configuration is left unchanged
                    // and only a warning is logged, with no exception.
                    this.LogWarning("Failed to set state value eyeTracking.nonnativeaspectratioadaption.useblackbars", null);
                }
            }
        }
    }
}
