/*
 * Draws a native gaze trace over the eye tracker's monitor, fed by the filtered combined gaze
 * stream. If native initialization does not throw, a background loop seeds the tuning values and
 * the screen bounds. It then calls the native Update every ActiveTickDuration ms while enabled, or
 * every PassiveTickDuration ms otherwise. Enabling shows the trace and subscribes to gaze samples,
 * which are mapped into the screen bounds and pushed to native. Disabling hides the trace and
 * drops the subscription, and disposal stops the loop and the native side.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.Config;

namespace Tobii.Tech.NETCommon.TrackingDevice.GazeTrace
{
    public class GazeTraceVisualization : DisposableBase, IGazeTrace
    {
        private readonly IStreamManager _streamManager;
        private readonly IScreenManager _screenManager;
        private readonly IConfigurationManager _configManager;

        public GazeTraceVisualization(IStreamManager streamManager, IScreenManager screenManager, IConfigurationManager configManager)
        {
            _streamManager = streamManager;
            _screenManager = screenManager;
            _configManager = configManager;

            // This handler is hooked before native initialization, so display changes still
            // attempt a bounds refresh even when initialization failed. Any resulting exception is
            // logged.
            _screenManager.DisplaySettingsChanged += OnDisplaySettingsChanged;

            var nativeErrorState = false;
            try
            {
                this.LogInfo("Starting up GazeNative visualization");

                GazeNativeInterop.Initialize();

                // Set only when Initialize returned without throwing; its int result is not
                // checked. A false value leaves the updater loop unstarted.
                nativeErrorState = true;
            }
            catch (Exception ex)
            {
                this.LogError("Error initializing gaze native", ex);
            }

            if (nativeErrorState)
            {
                _isRunning = true;

                //updater thread
                Task.Run(async () =>
                {
                    // These defaults run on a thread-pool task and may be applied after the
                    // constructor has returned.
                    GazeNativeInterop.Size = 0.075f;
                    GazeNativeInterop.Strength = 0.95f;
                    GazeNativeInterop.Decay = 0.95f;
                    GazeNativeInterop.Filter = 0.75f;
                    GazeNativeInterop.Trail = 0.7f;

                    ForegroundColor = Color.Silver;

                    UpdateTrackedScreenBounds();

                    while (_isRunning)
                    {
                        // The deadline is fixed before Update, so the wait absorbs Update's run
                        // time. With the 12 ms active tick and a 5 ms Update, the loop delays
                        // about 7 ms. If Update overruns the tick, the next cycle starts at once.
                        var tick = DateTime.Now.AddMilliseconds(IsEnabled ? ActiveTickDuration : PassiveTickDuration);

                        try
                        {
                            GazeNativeInterop.Update();
                        }
                        catch (Exception ex)
                        {
                            this.LogError("Error updating gaze native", ex);
                        }

                        var diff = (tick - DateTime.Now).TotalMilliseconds;

                        if (diff > 0)
                        {
                            await Task.Delay(Convert.ToInt32(diff));
                        }
                    }
                });
            }
        }

        private bool _isRunning;

        #region Enabled

        private bool _isEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                UpdateGazeVisibility();

                // Bounds are re-read only when this change left the trace visible, so samples
                // after enabling map into the current monitor.
                if (_isVisible)
                {
                    UpdateTrackedScreenBounds();
                }
            }
        }

        #endregion

        protected override void DisposeManagedResources()
        {
            // Clearing IsEnabled first hides the trace and disposes the gaze subscription through
            // UpdateGazeVisibility. The explicit disposal below only matters when an overridden
            // visibility check kept the trace visible.
            IsEnabled = false;

            _isRunning = false;

            _screenManager.DisplaySettingsChanged -= OnDisplaySettingsChanged;

            _gazeSubscription?.Dispose();
            _gazeSubscription = null;

            base.DisposeManagedResources();
        }

        protected override void DisposeNativeResources()
        {
            GazeNativeInterop.Stop();

            base.DisposeNativeResources();
        }

        #region Color

        public Color ForegroundColor
        {
            get => GazeNativeInterop.GazeColor.ToColor();
            set => GazeNativeInterop.GazeColor = value.ToFloats();
        }

        public Color BackgroundColor
        {
            get => GazeNativeInterop.BackgroundColor.ToColor();
            set => GazeNativeInterop.BackgroundColor = value.ToFloats();
        }

        #endregion

        #region Decay

        public float Decay
        {
            get => GazeNativeInterop.Decay;
            set => GazeNativeInterop.Decay = value;
        }

        #endregion

        #region Strength

        public float Strength
        {
            get => GazeNativeInterop.Strength;
            set => GazeNativeInterop.Strength = value;
        }

        #endregion

        #region Trail

        public float Trail
        {
            get => GazeNativeInterop.Trail;
            set => GazeNativeInterop.Trail = value;
        }

        #endregion

        #region Size

        public float Size
        {
            get => GazeNativeInterop.Size;
            set => GazeNativeInterop.Size = value;
        }

        #endregion

        #region Tick Duration

        /// <summary>
        /// Values are in milliseconds and are read at the start of every loop cycle, so a change
        /// applies from the next cycle.
        /// </summary>
        private int _activeTickDuration = 12;

        public int ActiveTickDuration
        {
            get => _activeTickDuration;
            set => _activeTickDuration = value;
        }

        private int _passiveTickDuration = 500;

        public int PassiveTickDuration
        {
            get => _passiveTickDuration;
            set => _passiveTickDuration = value;
        }

        #endregion

        #region Filter

        public float Filter
        {
            get => GazeNativeInterop.Filter;
            set => GazeNativeInterop.Filter = value;
        }

        #endregion

        /// <summary>
        /// Derived classes can override this to add conditions; the base reports IsEnabled alone.
        /// </summary>
        protected virtual bool CheckIfGazeBubbleShouldBeVisible()
        {
            return _isEnabled;
        }

        private bool _isVisible;

        private IFilteredCombinedAdvancedGazeSubscription _gazeSubscription;

        /// <summary>
        /// Checks the condition to determine if the gaze trace should be visible and updates the gaze trace visibility accordingly.
        /// </summary>
        protected void UpdateGazeVisibility()
        {
            var visible = CheckIfGazeBubbleShouldBeVisible();
            // Acts only on a change, so repeated calls do not subscribe twice or dispose an
            // already cleared subscription.
            if (visible == _isVisible)
            {
                return;
            }

            _isVisible = visible;

            if (_isVisible)
            {
                GazeNativeInterop.Show();
                // Subscribe must return an IFilteredCombinedAdvancedGazeSubscription here. Any
                // other result becomes null through the as-cast, and the handler hookup then
                // throws.
                _gazeSubscription = _streamManager.Subscribe(StreamType.FilteredCombinedAdvancedGaze, null, null) as IFilteredCombinedAdvancedGazeSubscription;
                _gazeSubscription.Data += ProcessGazeData;
            }
            else
            {
                GazeNativeInterop.Hide();
                _gazeSubscription?.Dispose();
                _gazeSubscription = null;
            }
        }

        private void ProcessGazeData(object sender, FilteredCombinedAdvancedGazeData e)
        {
            if (e.Validity == Experience.Streaming.Domain.Streams.Device.Validity.Valid)
            {
                var x = 0;
                var y = 0;
                var width = 0;
                var height = 0;

                // Bounds are read back from native on every sample, so any refresh by
                // UpdateTrackedScreenBounds applies to the next point.
                GazeNativeInterop.GetScreenBounds(ref x, ref y, ref width, ref height);

                // Maps the normalized point into the tracked monitor and truncates the result. For
                // example, with x=1920, width=2560 and X=0.5, this gives 1920+1280 = 3200.
                var realx = (int)(x + width * e.GazePointOnDisplayNormalized.X);
                var realy = (int)(y + height * e.GazePointOnDisplayNormalized.Y);

                GazeNativeInterop.AddGazePoint(realx, realy);
            }
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs args)
        {
            UpdateTrackedScreenBounds();
        }

        /// <summary>
        /// Runs from the updater task, display-change events and IsEnabled. It logs every exception
        /// instead of rethrowing, so none of those callers fail.
        /// </summary>
        private void UpdateTrackedScreenBounds()
        {
            try
            {
                var euri = _configManager.GetDefaultEyeTrackerUri();
                var mii = _configManager.GetMonitorInstanceId(euri);
                var monitorInstanceId = mii.InstanceId.ToUpperInvariant();

                // Matches the configured monitor instance id against each screen's display
                // devices, upper-casing both sides. Without a match, the native bounds keep their
                // previous value.
                var screen = _screenManager.Current.Screens.FirstOrDefault(s => s.DisplayDevices.Any(dd => dd.DeviceInstanceId.ToUpperInvariant() == monitorInstanceId));

                if (screen != default)
                {
                    GazeNativeInterop.SetScreenBounds(Convert.ToInt32(screen.DeviceBounds.Left), Convert.ToInt32(screen.DeviceBounds.Top), Convert.ToInt32(screen.DeviceBounds.Width), Convert.ToInt32(screen.DeviceBounds.Height));
                }
            }
            catch (Exception ex)
            {
                this.LogError("Failed to update the tracked screen bounds", ex);
            }
        }
    }
}
