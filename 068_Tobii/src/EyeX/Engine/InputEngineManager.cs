/*
 * Keeps the input engine switched on only while eye tracking is enabled in global state and the
 * active eye-tracking host reports a usable state. The constructor follows host replacements.
 * Start reads the enabled setting, watches it for changes and subscribes to the current host's
 * state events. Every path ends in one re-evaluation that sets the engine's Enabled flag only when
 * the computed value differs. The host reference and the enabled flag are read and swapped under
 * _hostlock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.Engine
{
    /// <summary>
    /// Exported through MEF under its concrete type, with its dependencies supplied by the
    /// importing constructor.
    /// </summary>
    [Export(typeof (InputEngineManager))]
    public class InputEngineManager
    {
        private IEyeTrackingHost _eyeTrackingHost;
        private readonly IInputEngine _inputEngine;
        private readonly IStateManager _stateManager;
        private StateChangedNotifier _eyeTrackingEnabledChangedNotifier;
        private readonly object _lock = new object();
        /// <summary>
        /// Holds false until Start reads the setting, so a host change before Start evaluates the
        /// engine as disabled.
        /// </summary>
        private bool _eyeTrackingEnabled;
        private object _hostlock = new object();

        [ImportingConstructor]
        public InputEngineManager([Import] IEyeTrackingHostManager eyeTrackingHostManager, [Import] IInputEngine inputEngine, [Import] IStateManager stateManager) {
            // Host replacements are followed from construction onward, even before Start
            // subscribes to state events.
            eyeTrackingHostManager.HostChanged += OnHostHasChanged;
            lock (_hostlock) {
                _eyeTrackingHost = eyeTrackingHostManager.CurrentActiveHost;
            }
            _inputEngine = inputEngine;
            _stateManager = stateManager;
        }


        public void Start() {
            // A missing setting falls back to true, so eye tracking counts as enabled unless the
            // state explicitly turns it off.
            _eyeTrackingEnabled = _stateManager.GetStateValueOrFallback("global.eyeTrackingEnabled", true);
            _eyeTrackingEnabledChangedNotifier = new StateChangedNotifier(_stateManager, new List<PropertyPath> { "global.eyeTrackingEnabled" });
            // Re-evaluates against the current host's last state under _hostlock, so the host
            // cannot be swapped mid-evaluation.
            _eyeTrackingEnabledChangedNotifier.ObservedStateChanged += (sender, args) => {
                lock (_hostlock) {
                     _eyeTrackingEnabled = args.StateBag.GetValueOrFallback("global.eyeTrackingEnabled", true);

                    OnEnabledAndFunctionalEyeTrackerChanged(_eyeTrackingHost.State);
                }
            };


            lock (_hostlock) {
                // Setup listening to changes in the EyetrackingHost state
                _eyeTrackingHost.StateChanged += OnHostStateChanged;

                //initialize inputengine
                OnEnabledAndFunctionalEyeTrackerChanged(_eyeTrackingHost.State);
            }
        }

        private void OnHostHasChanged(object sender, EventArgs eventArgs) {
            lock (_hostlock) {
                // The previous host's handler is removed so its state changes no longer reach the engine.
                _eyeTrackingHost.StateChanged -= OnHostStateChanged;
                _eyeTrackingHost = ((IEyeTrackingHostManager)sender).CurrentActiveHost;

                    // Setup listening to changes in the EyetrackingHost state
                _eyeTrackingHost.StateChanged += OnHostStateChanged;

                //initialize inputengine
                OnEnabledAndFunctionalEyeTrackerChanged(_eyeTrackingHost.State);
            }
        }

        /// <summary>
        /// Uses the state carried by the event rather than rereading the host.
        /// </summary>
        private void OnHostStateChanged(object sender, EyeTrackingHostStateChangedEventArgs args) => OnEnabledAndFunctionalEyeTrackerChanged(args.State);

        /// <summary>
        /// For example, Tracking with the setting off gives false, and any state outside these
        /// three gives false regardless of the setting.
        /// </summary>
        private bool HasEnabledAndFunctionalEyeTracker(EyeTrackingHostState state) {
            switch (state) {
                
                case EyeTrackingHostState.Tracking:
                case EyeTrackingHostState.EyesClosed:
                case EyeTrackingHostState.NoEyesFound:
                    return _eyeTrackingEnabled;
                default:
                    return false;
            }
        }

        private void OnEnabledAndFunctionalEyeTrackerChanged(EyeTrackingHostState state) {
            // A separate lock serializes engine updates, because host state events arrive without
            // _hostlock held.
            lock (_lock) {
                bool hasEnabledAndFunctionalEyeTracker = HasEnabledAndFunctionalEyeTracker(state);
                // Returning early when the value already matches avoids repeated logging and
                // reassignment on redundant events.
                if (_inputEngine.Enabled == hasEnabledAndFunctionalEyeTracker) return;

                this.LogInfo($"Eye tracking state is '{state}' and disable tracking is {!_eyeTrackingEnabled}. Therefore setting inputengine enabled to {hasEnabledAndFunctionalEyeTracker}");

                _inputEngine.Enabled = hasEnabledAndFunctionalEyeTracker;
            }
        }
    }
}
