/*
 * Drives keyboard backlighting from eye tracking on a background thread. Starting reads the
 * settings, initialises the light manager and the strategies, then starts the loop, unless the
 * controller was built to run manually; in that case the owner must call DoUpdate. On each tick
 * the loop waits at a go-dark gate, chooses strategies from which of the two features are running
 * and from the device's capability flags, then sleeps for a period taken from the update
 * frequency. Halting stops the loop, sets brightness and releases the strategies and the lights. A
 * lid close halts, and the next lid open restarts only what the lid stopped.
 */
using System;
using System.Threading;
using LightFX;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Features;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    public class BehaviorController : RunnableBase
    {
        private readonly IKeyboardLightManager _keyboardLightManager;
        private readonly IKeyboardLightStrategyFactory _strategyFactory;
        private readonly IKeyboardLightStrategy _enlightZoneAtGaze;
        private readonly IKeyboardLightStrategy _everythingOnPresence;
        private readonly IKeyboardLightStrategy _atGaze;
        private readonly IKeyboardLightStrategy _everythingExceptKeyboardOnPresence;
        private readonly IUserSettings _userSettings;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private readonly TurnOffLightsFeature _turnOffLightsFeature;
        private readonly KeyboardLightAtGazeFeature _keyboardLightAtGazeFeature;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        /// <summary>
        /// Checked once in the constructor. When it is false, OnRun, StartUpdateLoop, OnHalt and
        /// disposal skip all light work, so a later change in the check is never seen.
        /// </summary>
        private readonly bool _canUseKeyboardLight;

        /// <summary>
        /// Starts signalled so the loop runs at once. Enabling go-dark resets it, which blocks the
        /// loop at WaitOne until go-dark is disabled again.
        /// </summary>
        private readonly ManualResetEvent _goDarkManualResetEvent = new ManualResetEvent(true);
        /// <summary>
        /// A Thread can be started only once, so Initialize creates a new one each time it runs
        /// after a halt has cleared _isInitialized.
        /// </summary>
        private Thread _updateLoopThread;
        private bool _running;
        private int _millisecondsToSleep;
        private bool _isInitialized;

        private readonly bool _runManually;
        private DeviceCapability _capability = DeviceCapability.SimpleGaze;
        private bool _turnedOffByClosingLid;
        /// <summary>
        /// Starts signalled. The loop thread resets it when it begins and sets it in its finally
        /// block, which lets StopUpdateLoop wait briefly for the loop to exit on its own.
        /// </summary>
        private ManualResetEvent _updateLoopExitedManualResetEvent = new ManualResetEvent(true);

        public BehaviorController(IKeyboardLightManager keyboardLightManager, IKeyboardLightStrategyFactory strategyFactory, IUserSettings userSettings, ICanUseKeyboardLight canUseKeyboardLight, ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider, TurnOffLightsFeature turnOffLightsFeature, KeyboardLightAtGazeFeature keyboardLightAtGazeFeature, IPowerSettingsWatcher powerSettingsWatcher, bool runManually = false)
        {
            _keyboardLightManager = keyboardLightManager;
            _strategyFactory = strategyFactory;

            _enlightZoneAtGaze = strategyFactory.EnlightZoneAtGaze();
            _everythingOnPresence = strategyFactory.PresenceStrategy();
            _atGaze = strategyFactory.GazeStrategy();
            _everythingExceptKeyboardOnPresence = strategyFactory.EverythingExceptKeyboardOnPresence();

            _userSettings = userSettings;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;

            _turnOffLightsFeature = turnOffLightsFeature;
            _keyboardLightAtGazeFeature = keyboardLightAtGazeFeature;

            _powerSettingsWatcher = powerSettingsWatcher;
            _canUseKeyboardLight = canUseKeyboardLight.Check();
            _runManually = runManually;
            // Subscribed in the constructor rather than in OnRun, so lid events still arrive while
            // the controller is halted; it is removed only on disposal.
            _powerSettingsWatcher.LidSwitchStatusChanged += OnLidSwitchStatusChanged;
        }

        private void OnLidSwitchStatusChanged(bool lidOpened)
        {
            // A lid close always halts and marks the halt as caused by the lid. Only a later open
            // with that mark set restarts, so a controller halted for some other reason stays
            // halted when the lid opens.
            if (lidOpened == false)
            {
                this.LogInfo("Turning Off Keyboard Light feature because of lid closed");
                Halt();
                _turnedOffByClosingLid = true;
                return;
            }

            if (_turnedOffByClosingLid)
            {
                this.LogInfo("Turning On Keyboard Light feature because of lid opened");
                Run();
                _turnedOffByClosingLid = false;
                return;
            }
        }

        private void TrackingDeviceCapabilityChanged(object sender, EventArgs e)
        {
            // The capability is read from the provider, not from the event arguments; DoUpdate
            // checks its Hub flag on the next tick.
            _capability = _trackingDeviceCapabilityProvider.CurrentDeviceCapability;
        }

        private void KeyboardLightManagerOnGoDarkEnabledChanged(object sender, GoDarkEventArgs goDarkEventArgs)
        {
            if (goDarkEventArgs.GoDarkEnabled)
            {
                _goDarkManualResetEvent.Reset();
            }
            else
            {
                _goDarkManualResetEvent.Set();
            }
        }

        protected override void OnRun()
        {
            // When lights cannot be used, nothing is subscribed, initialised or started.
            if (_canUseKeyboardLight == false)
            {
                return;
            }

            if (_trackingDeviceCapabilityProvider != null)
            {
                _capability = _trackingDeviceCapabilityProvider.CurrentDeviceCapability;
                _trackingDeviceCapabilityProvider.CurrentCapabilityChanged += TrackingDeviceCapabilityChanged;
            }

            // Called directly first so _millisecondsToSleep is set before Initialize can start the
            // loop; otherwise the first ticks would sleep for 0 ms.
            SettingsUpdated(null, null);

            Initialize();

            // Presence checking starts only after the strategies are initialised. The settings
            // handler is attached last, and OnHalt detaches it.
            _strategyFactory?.Run();

            _userSettings.SettingsUpdated += SettingsUpdated;
        }

        private void SettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            // This is integer division: an UpdateFrequency of 30 gives 33 ms per tick, and any
            // value above 1000 gives 0, so the loop does not sleep at all. A value of zero throws
            // DivideByZeroException.
            _millisecondsToSleep = 1000 / _userSettings.Moonshot.UpdateFrequency;
        }

        private void StartUpdateLoop()
        {
            if (_canUseKeyboardLight == false)
            {
                return;
            }

            // _running is set before Start so the while test in the loop sees true on its first
            // pass.
            _running = true;
            _updateLoopThread.Start();
        }

        private void UpdateLoop()
        {
            try
            {
                _updateLoopExitedManualResetEvent.Reset();
                while (_running)
                {
                    // Blocks while go-dark is enabled. The wait has no timeout, so _running is
                    // only checked again once the gate opens; for a thread waiting here,
                    // StopUpdateLoop falls back to Abort.
                    _goDarkManualResetEvent.WaitOne();

                    // Any exception from DoUpdate, such as an unknown strategy in HandleGaze, is
                    // caught below and logged, and it ends this thread's loop; ticks resume only
                    // after a halt and a new run create a new thread.
                    DoUpdate();

                    Thread.Sleep(_millisecondsToSleep);
                }

                this.LogInfo("UpdateLoop - Exited");
            }
            catch (ThreadAbortException)
            {
                this.LogInfo("UpdateLoop - Aborted");
            }
            catch (Exception e)
            {
                this.LogError("UpdateLoop", e);
            }
            finally
            {
                _updateLoopExitedManualResetEvent.Set();
            }
        }

        /// <summary>
        /// Public so an owner built with runManually can drive the ticks itself. It reads the
        /// feature states and _capability again on every call.
        /// </summary>
        public void DoUpdate()
        {
            // With only the gaze feature running, gaze drives the keyboard zones. With only
            // turn-off running, presence lights everything. With both on a device with the Hub
            // flag, the work is split: presence drives everything except the keyboard and gaze
            // drives the keyboard; without the Hub flag, presence drives all zones. With neither
            // running, the lights are left untouched this tick.
            if (_keyboardLightAtGazeFeature.IsRunning && !_turnOffLightsFeature.IsRunning)
            {
                HandleGaze();
            }

            else if (!_keyboardLightAtGazeFeature.IsRunning && _turnOffLightsFeature.IsRunning)
            {
                _everythingOnPresence.Update();
            }

            else if (_keyboardLightAtGazeFeature.IsRunning && _turnOffLightsFeature.IsRunning)
            {
                if (_capability.HasFlag(DeviceCapability.Hub))
                {
                    _everythingExceptKeyboardOnPresence?.Update();
                    HandleGaze();
                }
                else
                {
                    _everythingOnPresence.Update();
                }
            }
        }

        private void HandleGaze()
        {
            switch (_userSettings.Moonshot.Keyboard.Strategy)
            {
                case KeyboardLightStrategy.GazedLeftRightRegion:
                case KeyboardLightStrategy.GazedRegionOnly:
                    _enlightZoneAtGaze.Update();
                    return;
                case KeyboardLightStrategy.AtGaze:
                    _atGaze.Update();
                    return;
            }

            // Reached for any strategy value other than the three listed; inside the update loop
            // this ends the loop.
            throw new ArgumentOutOfRangeException();
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            // StopUpdateLoop also returns at once if the loop is not running, for example under
            // runManually.
            if (_canUseKeyboardLight)
            {
                StopUpdateLoop();
            }
            _powerSettingsWatcher.LidSwitchStatusChanged -= OnLidSwitchStatusChanged;
        }

        private void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            // On failure _isInitialized stays false and no thread is created, so the loop never
            // starts and a later OnRun tries again.
            if (_keyboardLightManager.Initialize() == false)
            {
                this.LogInfo("Failed initializing Light FX, aborting keyboard light.");
                return;
            }

            // The strategies are initialised before the go-dark subscription and the thread exist,
            // so the first tick finds them ready.
            _strategyFactory.Inititialize(_keyboardLightManager);

            _keyboardLightManager.GoDarkEnabledChanged += KeyboardLightManagerOnGoDarkEnabledChanged;

            _updateLoopThread = new Thread(UpdateLoop) { IsBackground = true };

            _isInitialized = true;

            // With runManually the thread is created but never started, and _running stays false.
            if (_runManually == false)
            {
                StartUpdateLoop();
            }
        }

        /// <summary>
        /// Sets all zones to full brightness once the loop has stopped, so the keyboard is left fully lit
        /// rather than partly dimmed. The lights are released last, after the strategies and
        /// presence checking have stopped.
        /// </summary>
        protected override void OnHalt()
        {
            if (_canUseKeyboardLight)
            {
                // These handlers are removed here and added again by OnRun and Initialize, so
                // repeated halt and run cycles do not stack handlers.
                if (_trackingDeviceCapabilityProvider != null)
                {
                    _trackingDeviceCapabilityProvider.CurrentCapabilityChanged -= TrackingDeviceCapabilityChanged;
                }

                _keyboardLightManager.GoDarkEnabledChanged -= KeyboardLightManagerOnGoDarkEnabledChanged;

                StopUpdateLoop();

                _keyboardLightManager.SetBrightnessForAllZones(_keyboardLightManager.GlobalMaxBrightness);

                _strategyFactory?.Release();
                _userSettings.SettingsUpdated -= SettingsUpdated;
                _strategyFactory?.Stop();

                _keyboardLightManager.ReleaseLights();
                // Cleared so the next OnRun initialises the manager and the strategies again and
                // builds a new thread.
                _isInitialized = false;
            }
        }

        private void StopUpdateLoop()
        {
            if (!_running)
            {
                return;
            }

            _running = false;
            // Waits at most 250 ms for the loop's finally block to signal. The loop may still be
            // sleeping for up to _millisecondsToSleep, or blocked at the go-dark gate.
            _updateLoopExitedManualResetEvent.WaitOne(250);

            try
            {
                // Abort and a 100 ms Join run whether or not the loop has already exited. On a
                // thread that has finished they return at once, and any exception they throw is
                // swallowed.
                _updateLoopThread?.Abort();
                _updateLoopThread?.Join(100);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
