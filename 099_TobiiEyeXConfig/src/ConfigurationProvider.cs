/*
 * Exposes eye tracker configuration (user profiles, calibrations, display areas, tracked eyes and
 * the default tracker) through calls into NativeMethodsWrapper, turning some native failures into
 * return values or TobiiConfigurationException. It also passes two kinds of notification on to
 * subscribers. Windows power and session events from SystemEvents are relayed on the thread pool.
 * Native settings-changed and log callbacks are registered with native code only while someone is
 * subscribed. Delegates handed to native code are kept in fields while registered, and disposal
 * undoes both the SystemEvents and native registrations.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config.Internal;
using static Tobii.EyeX.Config.Internal.CallbackTypes;
using static Tobii.EyeX.Config.Internal.DataTypes;
using Tobii.Tech.NETCommon.ClrExtensions;

using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Config
{
    public sealed class ConfigurationProvider : DisposableBase, IConfigurationProvider, INewConfigurationProvider,
        IUserProfileProvider
    {
        /// <summary>
        /// Guards both ConfigurationChanged and ConfigurationChangedError, because subscribers of
        /// either event keep the single native settings listener registered and the unregister
        /// check reads both.
        /// </summary>
        private readonly object _configurationChangedHandlerLock = new object();

        /// <summary>
        /// Serializes add and remove of the log event so the native log callback is registered once
        /// for the first subscriber and cleared after the last.
        /// </summary>
        private readonly object _configurationLogHandlerLock = new object();
        /// <summary>
        /// Keyed by the handler itself, so subscribing the same delegate twice stores it once and
        /// it runs once per notification, unlike an ordinary event field; the concurrent map lets
        /// notifications be enumerated while other threads subscribe.
        /// </summary>
        private readonly ConcurrentDictionary<EventHandler<PowerModeChangedEventArgs>, EventHandler<PowerModeChangedEventArgs>> 
            _powerModeChangedSubscribers = new ConcurrentDictionary<EventHandler<PowerModeChangedEventArgs>, EventHandler<PowerModeChangedEventArgs>>();

        private readonly ConcurrentDictionary<EventHandler<SessionChangedEventArgs>, EventHandler<SessionChangedEventArgs>> 
            _sessionChangedSubscribers = new ConcurrentDictionary<EventHandler<SessionChangedEventArgs>, EventHandler<SessionChangedEventArgs>>();

        /// <summary>
        /// Only these two Windows power modes are forwarded; any other mode, such as StatusChange,
        /// is not a key and is dropped by OnPowerModeChanged.
        /// </summary>
        private readonly Dictionary<Microsoft.Win32.PowerModes, PowerModes> _powerModeDict = new Dictionary<Microsoft.Win32.PowerModes, PowerModes>()
        {
            { Microsoft.Win32.PowerModes.Resume, PowerModes.Resume },
            { Microsoft.Win32.PowerModes.Suspend, PowerModes.Suspend }
        };

        /// <summary>
        /// Only lock and unlock are forwarded; other switch reasons such as logon, logoff or remote
        /// connect are ignored.
        /// </summary>
        private readonly Dictionary<SessionSwitchReason, SessionChangedReasons> _sessionModeDict = new Dictionary<SessionSwitchReason, SessionChangedReasons>()
        {
            { SessionSwitchReason.SessionLock, SessionChangedReasons.Lock },
            { SessionSwitchReason.SessionUnlock, SessionChangedReasons.Unlock }
        };

        /// <summary>
        /// SystemEvents raises static events, so these subscriptions keep this instance reachable
        /// until DisposeManagedResources removes them.
        /// </summary>
        public ConfigurationProvider()
        {
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            SystemEvents.SessionSwitch += OnSessionChanged;
        }

        private void OnSessionChanged(object sender, SessionSwitchEventArgs e)
        {
            // Reasons absent from the map return early, so subscribers only ever see Lock or
            // Unlock.
            if (!_sessionModeDict.Keys.Contains(e.Reason))
            {
                return;
            }
            var sessionChangedEvent = new SessionChangedEventArgs() { ChangedReason = _sessionModeDict[e.Reason] };
            // Handlers run in a thread-pool task rather than on the thread raising SystemEvents,
            // so this method returns without waiting for them; every handler receives the same
            // args instance.
            Task.Run(() => _sessionChangedSubscribers.Select(kvp => kvp.Value).ForEach(handler => handler(this, sessionChangedEvent)));
        }

        private void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // For example, a Suspend notification becomes PowerModes.Suspend and reaches each
            // registered handler on a pool thread, while StatusChange stops here.
            if (!_powerModeDict.ContainsKey(e.Mode))
            {
                return;
            }
            var powerModeChangedEvent = new PowerModeChangedEventArgs { Mode = _powerModeDict[e.Mode] };
            Task.Run(() => _powerModeChangedSubscribers.Select(kvp => kvp.Value).ForEach(handler => handler(this, powerModeChangedEvent)));
        }

        public event EventHandler<PowerModeChangedEventArgs> PowerModeChanged
        {
            add
            {
                // TryAdd returns false for a delegate that is already registered, and that repeat
                // subscription is ignored.
                _powerModeChangedSubscribers.TryAdd(value, value);
            }
            remove
            {
                // Drops the entry keyed by this delegate so later notifications no longer reach
                // it.
                _powerModeChangedSubscribers.Remove(value);
            }
        }

        public event EventHandler<SessionChangedEventArgs> SessionChanged
        {
            add
            {
                _sessionChangedSubscribers.TryAdd(value, value);
            }
            remove
            {
                _sessionChangedSubscribers.Remove(value);
            }
        }

        /// <summary>
        /// Field-like event raised just before ConfigurationChanged; subscribing to it alone does
        /// not register the native listener, so it fires only while ConfigurationChanged or
        /// ConfigurationChangedError has subscribers.
        /// </summary>
        public event EventHandler PreConfigurationChanged;


        public event EventHandler ConfigurationChanged
        {
            add
            {
                lock (_configurationChangedHandlerLock)
                {
                    _configurationChanged += value;
                    // Registers the native listener for the first subscriber only; later calls
                    // return early because the delegate field is already set.
                    RegisterSettingsChangedHandler();
                }
            }
            remove
            {
                lock (_configurationChangedHandlerLock)
                {
                    _configurationChanged -= value;
                    // Unregisters only once neither this event nor ConfigurationChangedError has
                    // handlers left.
                    UnregisterSettingsChangedListener();
                }
            }
        }

        public event EventHandler<ConfigurationChangedErrorEventArgs> ConfigurationChangedError
        {
            add
            {
                lock (_configurationChangedHandlerLock)
                {
                    _configurationChangedError += value;
                    // Error subscribers need the native listener too, since errors arrive through
                    // the same callback as changes.
                    RegisterSettingsChangedHandler();
                }
            }
            remove
            {
                lock (_configurationChangedHandlerLock)
                {
                    _configurationChangedError -= value;
                    UnregisterSettingsChangedListener();
                }
            }
        }

        public event EventHandler<ConfigurationLogEventArgs> ConfigurationLogMessage
        {
            add
            {
                lock (_configurationLogHandlerLock)
                {
                    _configurationLogging += value;

                    // The callback field doubles as the registered flag: null means native logging
                    // has no callback yet.
                    if (_configurationLogCallback == null)
                    {
                        // Kept in a field so the delegate given to native code stays reachable and
                        // is not garbage collected while registered.
                        _configurationLogCallback = ConfigurationLogCallback;
                        NativeMethodsWrapper.RegisterLogCallback(_configurationLogCallback);
                    }
                }
            }
            remove
            {
                lock (_configurationLogHandlerLock)
                {
                    _configurationLogging -= value;

                    // Clears native logging only after the last handler is gone; the second test
                    // skips a repeat clear when nothing is registered.
                    if ((_configurationLogging == null) && (_configurationLogCallback != null))
                    {
                        NativeMethodsWrapper.RegisterLogCallback(null);
                        _configurationLogCallback = null;
                    }
                }
            }
        }

        /// <summary>
        /// Non-null exactly while the native settings listener is registered; the reference keeps
        /// the delegate alive for native code and serves as the guard in register and unregister.
        /// </summary>
        private SettingsChangedCallback _settingsChangedCallbackDelegate;
        private LogCallback _configurationLogCallback;


        /// <summary>
        /// Backing events for the custom accessors above, invoked directly from the native
        /// callbacks.
        /// </summary>
        private event EventHandler _configurationChanged;
        private event EventHandler<ConfigurationLogEventArgs> _configurationLogging;
        private event EventHandler<ConfigurationChangedErrorEventArgs> _configurationChangedError;


        #region IConfigurationProvider Implementation

        /// <summary>
        /// Returns true only when the uri is non-null, the monitor has non-empty screen bounds, and
        /// the native layer returns a non-empty display area for those pixel dimensions; each
        /// failed check yields false instead of throwing.
        /// </summary>
        public bool MonitorIsConfigured(Uri uri, PhysicalMonitorInstanceId monitorInstanceId)
        {
            if (uri == null)
            {
                return false;
            }

            Rectangle screenBoundsPixels = NativeMethodsWrapper.GetScreenBoundsPixels(monitorInstanceId);
            if (screenBoundsPixels.Equals(Rectangle.Empty))
            {
                return false;
            }

            // The screen's pixel width and height fill the size arguments, for example 1920 and
            // 1080 for a 1920x1080 screen.
            Parallelogram3 displayArea = NativeMethodsWrapper.GetDisplayArea(uri,
                monitorInstanceId,
                (uint)screenBoundsPixels.Width,
                (uint)screenBoundsPixels.Height);

            if (displayArea == null || displayArea.Equals(Parallelogram3.Empty))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a TobiiConfigurationException from the native check into its status, so callers
        /// get a ConfigurationStatus either way; other exception types still propagate.
        /// </summary>
        public ConfigurationStatus ValidateUserProfile(Uri uri, PhysicalMonitorInstanceId monitorId)
        {
            try
            {
                return NativeMethodsWrapper.ValidateUserProfile(uri, monitorId, 1, 1);
            }
            catch (TobiiConfigurationException ex)
            {
                return ex.ConfigurationStatus;
            }
        }

        public Uri GetDefaultEyeTrackerUri()
        {
            return NativeMethodsWrapper.DefaultEyeTrackerUri;
        }

        public void SetDefaultEyeTrackerUri(Uri uri)
        {
            NativeMethodsWrapper.DefaultEyeTrackerUri = uri;
        }

        public string GetCurrentUserProfile()
        {
            return NativeMethodsWrapper.CurrentUserProfile;
        }

        /// <summary>
        /// Set tracked eyes in provided user profile.
        /// </summary>
        public void SetTrackedEye(string userProfile, TrackedEyes trackedEyes)
        {
            NativeMethodsWrapper.SetTrackedEyes(userProfile, trackedEyes);
        }

        public void SetCurrentUserProfile(string userProfile)
        {
            NativeMethodsWrapper.CurrentUserProfile = userProfile;
        }

        public IEnumerable<string> GetUserProfiles()
        {
            return NativeMethodsWrapper.GetUserProfiles();
        }

        public string ValidateUserProfileName(string profileName)
        {
            return NativeMethodsWrapper.ValidateUserProfileName(profileName);
        }

        public PhysicalMonitorInstanceId GetMonitorInstanceId(Uri uri)
        {
            return NativeMethodsWrapper.GetMonitorInstanceId(uri);
        }

        public void SetPhysicalMonitorInstanceId(Uri uri, PhysicalMonitorInstanceId monitorInstanceId)
        {
            NativeMethodsWrapper.SetMonitorInstanceId(uri, monitorInstanceId);
        }

        public void SetEyeTrackerMounting(Uri eyeTrackerUri, EyeTrackerIntegrationType eyeTrackerIntegrationType)
        {
            NativeMethodsWrapper.SetEyeTrackerMounting(eyeTrackerUri, eyeTrackerIntegrationType);
        }


        /// <summary>
        /// Looks up the monitor bound to this tracker first; with no stored monitor it throws
        /// IncompleteMonitorConfiguration rather than calling native code with a null id.
        /// </summary>
        public UserCalibrationData GetCalibration(Uri uri, string userProfile)
        {
            PhysicalMonitorInstanceId monitorId = NativeMethodsWrapper.GetMonitorInstanceId(uri);

            if (monitorId == null)
            {
                throw new TobiiConfigurationException(ConfigurationStatus.IncompleteMonitorConfiguration);
            }

            // The wrapper takes the profile before the uri, the reverse of this method's
            // parameters.
            return NativeMethodsWrapper.GetCalibration(
                userProfile,
                uri,
                monitorId);
        }

        /// <summary>
        /// Uses the caller's monitor id directly, skipping the lookup and its null check.
        /// </summary>
        public UserCalibrationData GetCalibration(Uri uri, PhysicalMonitorInstanceId monitorId, string userProfile)
        {
            return NativeMethodsWrapper.GetCalibration(userProfile, uri, monitorId);
        }

        public void SetCalibration(Uri uri, string userProfile, UserCalibrationData userCalibrationData)
        {
            // All arguments are checked before any native call, so a null argument throws
            // ArgumentNullException without touching stored configuration.
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            if (userProfile == null)
            {
                throw new ArgumentNullException("userProfile");
            }
            if (userCalibrationData == null)
            {
                throw new ArgumentNullException("userCalibrationData");
            }

            PhysicalMonitorInstanceId monitorId = NativeMethodsWrapper.GetMonitorInstanceId(uri);

            if (monitorId == null)
            {
                throw new TobiiConfigurationException(ConfigurationStatus.IncompleteMonitorConfiguration);
            }

            NativeMethodsWrapper.SetCalibration(userProfile, uri, monitorId, userCalibrationData);
        }

        /// <summary>
        /// Stores the calibration for the given monitor, like the GetCalibration overload that
        /// takes one.
        /// </summary>
        public void SetCalibration(Uri uri, string userProfile, PhysicalMonitorInstanceId monitorId, UserCalibrationData userCalibrationData)
        {
            // Unlike the other overload, this one checks no argument for null and does no monitor
            // lookup.
            NativeMethodsWrapper.SetCalibration(userProfile, uri, monitorId, userCalibrationData);
        }

        /// <summary>
        /// Follows the same monitor lookup and IncompleteMonitorConfiguration rule as
        /// GetCalibration before deleting.
        /// </summary>
        public void DeleteCalibration(Uri uri, string userProfile)
        {
            PhysicalMonitorInstanceId monitorId = NativeMethodsWrapper.GetMonitorInstanceId(uri);

            if (monitorId == null)
            {
                throw new TobiiConfigurationException(ConfigurationStatus.IncompleteMonitorConfiguration);
            }

            NativeMethodsWrapper.DeleteCalibration(userProfile, uri, monitorId);
        }

        public int GetNoOfCalibrationPoints(Uri uri, string userProfile)
        {
            PhysicalMonitorInstanceId monitorId = NativeMethodsWrapper.GetMonitorInstanceId(uri);

            if (monitorId == null)
            {
                throw new TobiiConfigurationException(ConfigurationStatus.IncompleteMonitorConfiguration);
            }

            // Besides a stored monitor id, the monitor must report non-empty screen bounds,
            // otherwise InvalidMonitorConfiguration is thrown.
            if (NativeMethodsWrapper.GetScreenBoundsPixels(monitorId) == Rectangle.Empty)
            {
                throw new TobiiConfigurationException(ConfigurationStatus.InvalidMonitorConfiguration);
            }

            return NativeMethodsWrapper.GetNoOfCalibrationPoints(
                userProfile,
                uri,
                monitorId);
        }

        public Parallelogram3 GetStoredDisplayArea(Uri uri, PhysicalMonitorInstanceId monitorId)
        {
            // Passes 1 and 1 in the size slots that MonitorIsConfigured fills with real screen
            // pixels.
            return NativeMethodsWrapper.GetDisplayArea(uri,
                monitorId,
                1,
                1);
        }

        /// <summary>
        /// Reports bad arguments or a failed native store by logging a warning and returning false;
        /// an exception other than TobiiConfigurationException from the store still propagates.
        /// </summary>
        public bool TryStoreDisplayArea(Uri uri, PhysicalMonitorInstanceId monitorId,
            Parallelogram3 displayArea)
        {
            if (uri == null)
            {
                this.LogWarning("Parameter 'url' cannot be null");
                return false;
            }
            if (monitorId == null)
            {
                this.LogWarning("Parameter 'monitorId' cannot be null");
                return false;
            }
            if (displayArea == null || displayArea == Parallelogram3.Empty)
            {
                this.LogWarning("Parameter 'displayArea' cannot be null or empty");
                return false;
            }

            // The size lookup falls back in three steps: native resolution, then screen bounds,
            // then 1x1. For example, if the resolution call throws and the screen bounds are
            // 2560x1440, the mapping is stored with 2560 and 1440.
            Size monitorSizePixels = Size.Empty;

            try
            {
                monitorSizePixels = NativeMethodsWrapper.GetMonitorNativeResolution(monitorId.InstanceId);
            }
            catch (Exception)
            {
                this.LogWarning("Could not get native resolution for monitorId " + monitorId);
            }
            // Reached both when the resolution call threw and when it returned Size.Empty.
            if (monitorSizePixels.Equals(Size.Empty))
            {
                try
                {
                    var screenBoundsPixels = NativeMethodsWrapper.GetScreenBoundsPixels(monitorId);
                    monitorSizePixels = new Size(screenBoundsPixels.Width, screenBoundsPixels.Height);
                }
                catch
                {
                    // Last fallback when the screen bounds lookup also throws, so a store is still
                    // attempted.
                    monitorSizePixels = new Size(1.0, 1.0);
                }
            }
            try
            {
                NativeMethodsWrapper.StoreStaticMapping(uri, monitorId, (uint)monitorSizePixels.Width, (uint)monitorSizePixels.Height, displayArea);
                return true;
            }
            catch (TobiiConfigurationException ex)
            {
                this.LogWarning("Could not store display area", ex);
                return false;
            }
        }

        public bool GetBlackBarsActive()
        {
            return NativeMethodsWrapper.GetBlackBarsActive();
        }

        public void SetBlackBarsActive(bool active)
        {
            NativeMethodsWrapper.SetBlackBarsActive(active);
        }

        /// <summary>
        /// Get tracked eyes for a provided userProfile
        /// </summary>
        public TrackedEyes GetTrackedEye(string userProfile)
        {
            // A missing native value falls back to tracking both eyes, so callers always get a
            // definite choice.
            TrackedEyes? trackedEyes = NativeMethodsWrapper.GetTrackedEyes(userProfile);
            if (!trackedEyes.HasValue)
            {
                return TrackedEyes.TrackBothEyes;
            }
            return trackedEyes.Value;
        }

        public void CreateUserProfile(string name)
        {
            NativeMethodsWrapper.CreateUserProfile(name);
        }

        public void DeleteUserProfile(string name)
        {
            NativeMethodsWrapper.DeleteUserProfile(name);
        }

        public void RenameUserProfile(string oldName, string newName)
        {
            NativeMethodsWrapper.RenameUserProfile(oldName, newName);
        }

        public bool MirrorEdidDataForHidSupport(PhysicalMonitorInstanceId physicalMonitorInstanceId)
        {
            return NativeMethodsWrapper.MirrorEdidDataForHidSupport(physicalMonitorInstanceId);
        }

        public bool MirrorMonitorRotationForHidSupport(MonitorRotation rotation)
        {
            return NativeMethodsWrapper.MirrorMonitorRotationForHidSupport(rotation);
        }

        #endregion

        /// <summary>
        /// Removes the static SystemEvents subscriptions made in the constructor, so they no longer
        /// keep this instance reachable.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            SystemEvents.SessionSwitch -= OnSessionChanged;
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        }

        /// <summary>
        /// Clears the native settings and log callbacks directly, so native code holds no pointer
        /// to this instance's delegates after disposal.
        /// </summary>
        protected override void DisposeNativeResources()
        {
            NativeMethods.tet_config_register_settings_changed_listener(null, IntPtr.Zero);

            NativeMethods.tet_config_set_logging(null);
        }

        /// <summary>
        ///     Registers settings changed callback so that we can act and notify user when settings are changed.
        /// </summary>
        private void RegisterSettingsChangedHandler()
        {
            // Guards against a second registration when both the change and error events gain
            // subscribers.
            if (_settingsChangedCallbackDelegate != null)
            {
                this.LogInfo("Settings changed handler already registered, ignore");
                return;
            }

            this.LogInfo("Registering event handler for configuration changes");

            _settingsChangedCallbackDelegate = HandleSettingsChanged;
            NativeMethodsWrapper.RegisterSettingsChangedListener(_settingsChangedCallbackDelegate);
        }

        /// <summary>
        ///     Unregisters the settings changed callback so that we don't keep track of unwanted events.
        /// </summary>
        private void UnregisterSettingsChangedListener()
        {
            // Runs on every remove of either event, so this check decides whether that remove was
            // the last handler across both.
            if ((this._settingsChangedCallbackDelegate != null) && (this._configurationChanged == null)
                && (this._configurationChangedError == null))
            {
                this.LogInfo("Unregistering event handler for configuration changes");

                // Native code lets go of the delegate first; only then may it be collected.
                NativeMethodsWrapper.RegisterSettingsChangedListener(null);
                _settingsChangedCallbackDelegate = null;
            }
        }

        /// <summary>
        /// The native status decides the route: Success raises PreConfigurationChanged then
        /// ConfigurationChanged, and any other status raises ConfigurationChangedError.
        /// </summary>
        private void HandleSettingsChanged(TetConfigStatus errorCode, IntPtr userData)
        {
            if (errorCode != TetConfigStatus.Success)
            {
                OnConfigurationChangedError(errorCode);
            }
            else
            {
                OnConfigurationChanged();
            }
        }

        private void OnConfigurationChanged()
        {
            // Each handler is copied to a local before its null check, so a concurrent remove
            // cannot null it between check and call.
            EventHandler preConfigurationChanged = PreConfigurationChanged;
            if (preConfigurationChanged != null)
            {
                this.LogInfo("Pre configuration changed");
                preConfigurationChanged(this, EventArgs.Empty);
            }

            // Raised after every PreConfigurationChanged handler has returned, so those handlers
            // act before this one.
            EventHandler handler = _configurationChanged;
            if (handler != null)
            {
                this.LogInfo("Configuration changed");
                handler(this, EventArgs.Empty);
            }
        }

        private void OnConfigurationChangedError(TetConfigStatus errorCode)
        {
            EventHandler<ConfigurationChangedErrorEventArgs> handler = _configurationChangedError;

            if (handler != null)
            {
                // Only ErroneousInputArguments maps to RegistryKeyDoesNotExist; every other
                // failing status becomes GeneralError.
                handler(
                    this,
                    new ConfigurationChangedErrorEventArgs(errorCode == TetConfigStatus.ErroneousInputArguments
                        ? ConfigurationChangedErrorCode.RegistryKeyDoesNotExist
                        : ConfigurationChangedErrorCode.GeneralError));
            }
        }

        /// <summary>
        /// Native Debug messages are reported as Info and Warning as Warning; every other log type,
        /// including unexpected values, is reported as Error.
        /// </summary>
        private void ConfigurationLogCallback(TetConfigLogType logType, string message)
        {
            EventHandler<ConfigurationLogEventArgs> handler = _configurationLogging;

            if (handler != null)
            {
                if (logType == TetConfigLogType.Debug)
                {
                    handler(this, new ConfigurationLogEventArgs(LogType.Info, message));
                }
                else if (logType == TetConfigLogType.Warning)
                {
                    handler(this, new ConfigurationLogEventArgs(LogType.Warning, message));
                }
                else
                {
                    handler(this, new ConfigurationLogEventArgs(LogType.Error, message));
                }
            }
        }
    }
}
