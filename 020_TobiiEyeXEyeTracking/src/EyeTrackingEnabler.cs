/*
 * Turns signals from the shared state manager and events from the host manager into enable and
 * disable calls on the current eye-tracking host. The constructor subscribes to face id and
 * presence subscriber-count signals, to the global enabled flag and to host changes. Each path
 * ends in a setter that first records the wanted flag and then pushes it to the host, but only
 * when a host exists and is running. When a host with a URI arrives, the enabled setting is
 * reloaded from per-user settings, or from a default built from installed driver settings, and is
 * published back to state. A small sealed class pairs a command type with a delegate that handles
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry;
using Microsoft.Win32;

namespace Tobii.EyeX.EyeTracking
{
    public class EyeTrackingEnabler : IEyeTrackingSession
    {
        private readonly IStateManager _stateManager;
        private readonly IUserSettings _userSettings;
        private readonly IRegistryHelper _registryHelper;

        /// <summary>
        /// The user's switch. It is written to the per-user "EyeTrackingEnabled" setting and
        /// combined with _clientsConnected in TrackingEnabled.
        /// </summary>
        private bool _eyeTrackingEnabledSetting;
        private bool _presenceEnabled;
        private bool _faceIdEnabled;
        private bool _clientsConnected;
        private readonly object _hostlock = new object();
        private readonly object _stateLock = new object();
        /// <summary>
        /// Starts true, so a host change that comes before any unlock notification still enables
        /// the gaze stream.
        /// </summary>
        private bool _sessionUnlocked = true;
        private IEyeTrackingHost _eyeTrackingHost;
        /// <summary>
        /// Running totals of signed deltas. For example, +1, +1, -1 leaves 1, so the stream stays
        /// enabled.
        /// </summary>
        private int _faceIdSubscriberCount;
        private int _presenceSubscriberCount;

        public EyeTrackingEnabler(IStateManager stateManager, IEyeTrackingHostManager eyeTrackingHostManager, IUserSettings userSettings, IRegistryHelper registryHelper, IEyeTrackerToggle eyeTrackerToggle)
        {
            _stateManager = stateManager;
            _userSettings = userSettings;
            _registryHelper = registryHelper;

            // Each notification carries a change, not a total. The stream is enabled while the
            // running count is above zero and disabled when it drops to zero or below.
            stateManager.CreateSimpleStateChangedNotifier<int>((PropertyPath)"signal.faceid.updateSubscriberCount", delta =>
            {
                _faceIdSubscriberCount += delta;
                var enabled = _faceIdSubscriberCount > 0;
                this.LogInfo("Setting face id stream enabled to: " + enabled + ", num subs: " + _faceIdSubscriberCount);
                SetFaceIdEnabled(enabled);
            });

            stateManager.CreateSimpleStateChangedNotifier<int>((PropertyPath)"signal.presence.updateSubscriberCount", delta =>
            {
                _presenceSubscriberCount += delta;
                var enabled = _presenceSubscriberCount > 0;
                this.LogInfo("Setting presence stream enabled to: " + enabled + ", num subs: " + _presenceSubscriberCount);
                SetPresenceEnabled(enabled);
            });

            stateManager.CreateSimpleStateChangedNotifier<bool>((PropertyPath)"global.eyeTrackingEnabled", enabled =>
            {
                lock (_stateLock)
                {
                    // Re-reads the stored state and uses the notified value only as a fallback, so
                    // the value currently held by the state manager decides.
                    enabled = stateManager.GetStateValueOrFallback((PropertyPath)"global.eyeTrackingEnabled", enabled);

                    this.LogInfo(String.Format("{0} changed to {1}",
                        "global.eyeTrackingEnabled", enabled));

                    if (_eyeTrackingEnabledSetting != enabled)
                    {
                        SetEyeTrackingEnabled(enabled);
                    }

                    // Runs on every notification, even when the setting did not change. A true
                    // result makes the host manager rebuild its device set.
                    if (eyeTrackerToggle.ToggleDevices(enabled))
                    {
                        eyeTrackingHostManager.ResetDeviceSet();
                    }
                }
            });

            eyeTrackingHostManager.HostChanged += (sender, args) =>
            {
                lock (_hostlock)
                {
                    // Moves the capability handler from the old host to the new one, so only the
                    // current host's capability changes drive the presence stream.
                    if (_eyeTrackingHost != null) _eyeTrackingHost.CapabilitiesChanged -= EyeTrackingHostOnCapabilitiesChanged;
                    _eyeTrackingHost =  ((IEyeTrackingHostManager)sender).CurrentActiveHost;
                    _eyeTrackingHost.CapabilitiesChanged += EyeTrackingHostOnCapabilitiesChanged;

                    this.LogInfo(String.Format("{0}: Eye tracking host changed to {1}", nameof(EyeTrackingEnabler), _eyeTrackingHost));

                    // Only a host that has a URI gets the stored setting loaded. Either way, the
                    // last known unlock state is then applied to the new host's gaze and presence
                    // streams.
                    if (_eyeTrackingHost.Uri != null)
                    {
                        SetEyeTrackingEnabledInitialValueForNewHost();
                    }

                    SetSessionUnlocked(_sessionUnlocked);
                }
            };

            lock (_hostlock)
            {
                // May still be null here, which is why every setter checks the host before using
                // it.
                _eyeTrackingHost = eyeTrackingHostManager.CurrentActiveHost;
            }
        }

        /// <summary>
        /// Uses the stored value when there is one, otherwise the driver-derived default. It
        /// assigns the field directly instead of calling SetEyeTrackingEnabled, so the host state
        /// and the stored setting are pushed even when the value is unchanged. Publishing
        /// afterwards means that, if the state notifier fires, it finds the setting already equal.
        /// </summary>
        private void SetEyeTrackingEnabledInitialValueForNewHost()
        {
            bool? eyeTrackingEnabledRegistryValue =
                _userSettings.TryGetBooleanSetting(RegistryKeys.LocalMachinePerUserSettingsRoot,
                    "EyeTrackingEnabled");

            if (eyeTrackingEnabledRegistryValue != null)
            {
                this.LogInfo(string.Format("Tracking enabled value persisted, value = {0}",
                    eyeTrackingEnabledRegistryValue.Value));
            }
            else
            {
                eyeTrackingEnabledRegistryValue = GetDefaultDeviceEnabled();

                this.LogInfo(string.Format("No tracking enabled value persisted, using default value '{0}'",
                    eyeTrackingEnabledRegistryValue.Value));
            }

            _eyeTrackingEnabledSetting = eyeTrackingEnabledRegistryValue.Value;
            SetEyeTrackerState();
            _stateManager.SetStateValue((PropertyPath)"global.eyeTrackingEnabled", eyeTrackingEnabledRegistryValue);
        }

        private void EyeTrackingHostOnCapabilitiesChanged(object o, IEnumerable<Capability> capabilities)
        {
            // Matches the Id exactly, unlike the bitwise test in IsStreamActive. SingleOrDefault
            // throws if more than one capability has exactly that Id.
            Capability gazeCapability = capabilities.SingleOrDefault(c => c.Id == StreamTypeBits.Gaze);

            // When no gaze capability is reported, the presence stream is left as it is.
            if (gazeCapability == default(Capability))
            {
                return;
            }

            // Presence follows gaze. It turns on whenever gaze is enabled, and turns off with gaze
            // only when no presence subscribers want it.
            if (gazeCapability.Enabled)
            {
                _eyeTrackingHost.EnableStream(StreamTypeBits.Presence);
            }
            else if (!_presenceEnabled)
            {
                _eyeTrackingHost.DisableStream(StreamTypeBits.Presence);
            }
        }

        public void SetPresenceEnabled(bool enabled)
        {
            lock (_hostlock)
            {
                _presenceEnabled = enabled;

                //The _eyeTrackingHost can still be null if we haven't recieved an uri from the host API yet
                if (_eyeTrackingHost == null || !_eyeTrackingHost.IsRunning())
                {
                    return;
                }

                // Same rule as the capability handler: presence stays on while it is requested or
                // while any gaze capability is active.
                if (_presenceEnabled || IsGazeStreamActive())
                {
                    _eyeTrackingHost.EnableStream(StreamTypeBits.Presence);
                }
                else
                {
                    _eyeTrackingHost.DisableStream(StreamTypeBits.Presence);
                }

            }
        }


        public void SetEyeTrackingEnabled(bool enabled)
        {
            // An equal value is a no-op, so nothing is pushed to the host or written to storage.
            if (_eyeTrackingEnabledSetting == enabled)
            {
                return;
            }

            _eyeTrackingEnabledSetting = enabled;
            SetEyeTrackerState();
        }

        public void SetClientConnected(bool connected)
        {
            // No equality check, so every call re-applies the tracking state and rewrites the
            // stored setting.
            _clientsConnected = connected;
            SetEyeTrackerState();
        }

        public void SetSessionUnlocked(bool unlocked)
        {
            lock (_hostlock)
            {
                _sessionUnlocked = unlocked;

                //The _eyeTrackingHost can still be null if we haven't recieved an uri from the host API yet
                //If this is the case we will instead set the values at HostChanged
                if (_eyeTrackingHost != null && _eyeTrackingHost.IsRunning())
                {
                    // Unlocking turns gaze on, and presence too if it is requested. Locking turns
                    // gaze off and turns presence off only when no subscribers want it.
                    if (unlocked)
                    {
                        _eyeTrackingHost.EnableStream(StreamTypeBits.Gaze);
                        if (_presenceEnabled)
                        {
                            _eyeTrackingHost.EnableStream(StreamTypeBits.Presence);
                        }
                    }
                    else
                    {
                        _eyeTrackingHost.DisableStream(StreamTypeBits.Gaze);
                        if (!_presenceEnabled)
                        {
                            _eyeTrackingHost.DisableStream(StreamTypeBits.Presence);
                        }
                    }
                }

                // Published even when no host is running, so state always reflects the last
                // requested lock status.
                _stateManager.SetStateValueAsync((PropertyPath)"global.session.unlocked", unlocked);
            }
        }

        private void SetEyeTrackerState()
        {
            lock (_hostlock)
            {
                // When the host is absent or stopped, the stored setting is not written either.
                // Only the in-memory fields keep the change until the next call.
                if (_eyeTrackingHost == null || !_eyeTrackingHost.IsRunning())
                {
                    this.LogDebug("SetEyeTrackerState has been called, but tracking host is not running. Ignoring the call.");
                    return;
                }

                // Tracking runs only when both the setting and a client connection are true.
                if (TrackingEnabled)
                {
                    this.LogInfo("SetEyeTrackerState: EnableEyeTracking");
                    _eyeTrackingHost.EnableEyeTracking();
                }
                else
                {
                    this.LogInfo("SetEyeTrackerState: DisableEyeTracking");
                    _eyeTrackingHost.DisableEyeTracking();
                }

                this.LogDebug(string.Format("Writing {0} to {1} registry value", _eyeTrackingEnabledSetting, "EyeTrackingEnabled"));
                // Stores the user's setting, not the effective state. For example, a setting of
                // true with no clients disables tracking but still stores true.
                _userSettings.SetBooleanSetting(RegistryKeys.LocalMachinePerUserSettingsRoot, "EyeTrackingEnabled", _eyeTrackingEnabledSetting);
            }
        }

        private bool TrackingEnabled
        {
            get
            {
                // Taking _hostlock again from SetEyeTrackerState does not deadlock, because C#
                // lock is re-entrant on the same thread.
                lock (_hostlock)
                {
                    this.LogDebug(string.Format("TrackingEnabled: settingEnabled {0}, clientsConnected {1}",
                        _eyeTrackingEnabledSetting, _clientsConnected));

                    return _eyeTrackingEnabledSetting && _clientsConnected;
                }
            }
        }

        private void SetFaceIdEnabled(bool enabled)
        {
            lock (_hostlock)
            {
                // The flag is recorded before the running check, but nothing re-applies it when a
                // host starts later in the code here.
                _faceIdEnabled = enabled;

                //The _eyeTrackingHost can still be null if we haven't recieved an uri from the host API yet
                if (_eyeTrackingHost == null || !_eyeTrackingHost.IsRunning())
                {
                    return;
                }

                if (_faceIdEnabled)
                {
                    _eyeTrackingHost.EnableStream(StreamTypeBits.FaceId);
                }
                else
                {
                    _eyeTrackingHost.DisableStream(StreamTypeBits.FaceId);
                }
            }
        }

        private bool IsGazeStreamActive()
        {
            return IsStreamActive(StreamTypeBits.Gaze);
        }

        private bool IsPresenceStreamActive()
        {
            return IsStreamActive(StreamTypeBits.Presence);
        }

        private bool IsStreamActive(StreamTypeBits streamType)
        {
            // Callers check the host for null before reaching this, because _eyeTrackingHost is
            // dereferenced without a check.
            var capabilities = _eyeTrackingHost.Capabilities;

            if (capabilities == null)
            {
                return false;
            }

            // A bitwise match: any enabled capability whose Id shares a bit with the requested
            // type counts. Null capabilities count as inactive.
            return capabilities.Any(cap => (cap.Id & streamType) != 0 && cap.Enabled);
        }

        private bool GetDefaultDeviceEnabled()
        {
            // Resets the shared helper's base key and subkey, so any later use of _registryHelper
            // starts from this location.
            _registryHelper.SetBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            _registryHelper.Subkey = "SYSTEM\\CurrentControlSet\\Services";

            // Reads "DeviceDefaultEnabled" under each driver's PlatformSettings subkey listed by
            // the helper.
            IEnumerable<bool> isDevicesEnabled = _registryHelper
                .GetAllSubkeysNamesForTobii()
                .Select(installedDriverName => _registryHelper.ReadNestedKey("DeviceDefaultEnabled", installedDriverName + "\\PlatformSettings"))
                .Select(value =>
                {
                    bool isEnabled;
                    //Invalid values are counted as enabled
                    return value == null || (!bool.TryParse(value, out isEnabled) || isEnabled);
                });

            // A single disabling driver makes the default false. For example, null, "True",
            // "false" gives true, true, false, so the method returns false. With no drivers at
            // all, the default is true.
            if (isDevicesEnabled.Any(v => v == false))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Adapts a plain delegate to ICommandHandler and reports the command type it was built with.
    /// </summary>
    internal sealed class CommandHandler : ICommandHandler
    {
        private readonly Action<ICommand> _commandHandler;
        private readonly Tobii.Interaction.Framework.CommandType _commandType;

        public CommandHandler(Tobii.Interaction.Framework.CommandType commandType,
            Action<ICommand> commandHandler)
        {
            _commandHandler = commandHandler;
            _commandType = commandType;
        }

        public Tobii.Interaction.Framework.CommandType GetCommandType()
        {
            return _commandType;
        }

        /// <summary>
        /// Explicit implementation, so HandleCommand is reachable only through the ICommandHandler
        /// interface. It passes the command straight to the delegate.
        /// </summary>
        void ICommandHandler.HandleCommand(ICommand command)
        {
            _commandHandler(command);
        }
    }

}
