using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Management;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Dim the screen.
    /// </summary>
    public class ScreenDimmer : IScreenDimmer, IDisposable
    {
        private readonly IScreenManager _screenManager;
        private readonly IDimmableScreenFactory _dimmableScreenFactory;
        private readonly ITimeProvider _timeProvider;
        private double _normalizedTargetBrightness;
        private string[] _excludedScreens;
        /// <summary>
        /// Guards target brightness, exclusions, the screen set, durations and the current
        /// animation task.
        /// </summary>
        private readonly object _lock = new object();
        private IDimmableScreen[] _dimmableScreens;
        private TimeSpan _fadeInDuration = TimeSpan.FromSeconds(0.3);
        private TimeSpan _fadeOutDuration = TimeSpan.FromSeconds(0.6);
        private Task _animation;
        private CancellationTokenSource _animationCancellationToken;
        /// <summary>
        /// This event is triggered whenever a change in brightness has finished.
        /// The change may have been triggered with SetNormalizedTargetBrightness or with Reset operations.
        /// The triggering may happen on a thread that is different from the one that called the SetNormalizedTargetBrightness or Reset operation.
        /// If the BrightnessChangeFinished or its consequences causes another brightness change operation, the event will be triggered recursively inside this running event handler.
        /// </summary>
        public event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;
        /// <summary>
        /// This event is triggered whenever a screen change has finished.
        /// </summary>
        public event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;

        public ScreenDimmer(IScreenManager screenManager, ITimeProvider timeProvider, IDimmableScreenFactory dimmableScreenFactory, double normalizedTargetBrightness = 1.0)
        {
            _screenManager = screenManager;
            _dimmableScreenFactory = dimmableScreenFactory;
            _timeProvider = timeProvider;
            _normalizedTargetBrightness = normalizedTargetBrightness;
            _excludedScreens = new string[]{};

            _screenManager.DisplaySettingsChanged += OnDisplaySettingsChanged;
            // At construction no animation is started; restore points are taken when the first dim
            // begins.
            SetActiveDimmableMonitors(CreateDimmableMonitors(), false);
        }
        public void Dispose()
        {
            // Unregister from events from screenManager
            _screenManager.DisplaySettingsChanged -= OnDisplaySettingsChanged;

            // Restore brightness and cancel ongoing Dim animation
            Reset();

            // Release the dimmable screens
            lock (_lock)
            {
                foreach (var screen in _dimmableScreens)
                {
                    screen.Dispose();
                }
            }
            SetActiveDimmableMonitors(new IDimmableScreen[]{}, false);
        }

        public bool SetNormalizedTargetBrightness(double normalizedBrightness)
        {
            lock (_lock)
            {
                var normalizedBrightnessClamped = MathHelper.Clamp01(normalizedBrightness);
                // Equal values after clamping are ignored and return false, so no animation
                // restarts and no event fires.
                if (Math.Abs(normalizedBrightnessClamped - _normalizedTargetBrightness) < double.Epsilon)
                {
                    this.LogDebug("NormalizedTargetBrightness value ignored (no change)");
                    return false;
                }

                // This must run before the target changes, because CreateRestorePoint checks the
                // old target to decide whether dimming is already active.
                CreateRestorePoint();
                _normalizedTargetBrightness = normalizedBrightnessClamped;
                this.LogDebug($"NormalizedTargetBrightness for dim changed to {normalizedBrightnessClamped}");
                NewAnimation();
            }

            return true;
        }

        private void CreateRestorePoint()
        {
            // We don't need to capture a new restore point for the current screens if the dim has already been applied (target brightness < 1.0)
            if (_normalizedTargetBrightness >= 1.0)
            {
                foreach (var screen in _dimmableScreens)
                {
                    screen.CreateRestorePoint();
                }
            }
        }

        public void SetExcludedScreens(IEnumerable<string> screenDeviceNames)
        {
            var newExcludedScreens = screenDeviceNames.ToArray();
            lock (_lock)
            {
                // A change in order alone counts as a change and restarts the animation.
                if (_excludedScreens.SequenceEqual(newExcludedScreens))
                {
                    return;
                }

                _excludedScreens = newExcludedScreens;
                NewAnimation();
            }
        }

        /// <summary>
        /// Set current brightness as the restore brightness level for all dimmable screens.
        /// Only works while dim is inactive (target brightness == 1.0).
        /// </summary>
        /// <returns>False if the dim was active, true if the restore point was successfully set.</returns>
        public bool Synchronize()
        {
            lock (_lock)
            {
                // Returns false while dimming is active, so dimmed levels are never captured as
                // restore points.
                if (Math.Abs(_normalizedTargetBrightness - 1.0) >= double.Epsilon)
                {
                    return false;
                }

                foreach (var screen in _dimmableScreens)
                {
                    screen.CreateRestorePoint();
                }
            }

            return true;
        }

        /// <summary>
        /// Reset the dim animation for all the screens, that is: cancel ongoing dimming and restore
        /// the brightness to the level it was when the dim was triggered. Trigger
        /// BrightnessChangeFinished after successfully restoring the brightness.
        /// </summary>
        /// <returns>false if the reset did not change anything because the dimming was already
        /// completed and the brightness was restored, true if this operation either canceled the
        /// dim animation and/or restored the brightness level.</returns>
        public bool Reset()
        {
            int screenCount = 0, displayDeviceCount = 0;
            bool isDimmed = false;
            lock (_lock)
            {
                // The screens are dimmed if the target brightness level is not default
                isDimmed = Math.Abs(_normalizedTargetBrightness - 1.0) >= double.Epsilon;

                // Cancel ongoing animation or if there isn't one, synchronize the restore level to the
                // current screens brightness level
                if (!ResetAnimation())
                {
                    Synchronize();
                }

                // Restore brightness
                foreach (var screen in _dimmableScreens)
                {
                    screen.RestoreBrightness();
                }

                // The target must go back to 1.0 so the next dim takes new restore points.
                _normalizedTargetBrightness = 1.0;
                // Store info either for logging or for event notification
                screenCount = _dimmableScreens.Length;
                displayDeviceCount = _dimmableScreens.Sum(screen => screen.DeviceInstancePaths.Count());
            }

            // Notify only if brightness was previously dimmed
            if (isDimmed)
            {
                // The event is raised outside the lock, so handlers can call back into this dimmer
                // without deadlocking here.
                FireBrightnessChangeFinished("reset", false, 1.0, screenCount, displayDeviceCount);
            }

            return isDimmed;
        }

        public TimeSpan FadeInDuration
        {
            get
            {
                lock (_lock)
                {
                    return _fadeInDuration;
                }
            }
            set
            {
                // A zero duration is allowed and gives an instant change.
                if (value < TimeSpan.Zero)
                    throw new ArgumentOutOfRangeException("FadeInDuration must be greater or equal to zero");

                lock (_lock)
                {
                    _fadeInDuration = value;
                }
            }
        }

        public TimeSpan FadeOutDuration
        {
            get
            {
                lock (_lock)
                {
                    return _fadeOutDuration;
                }
            }
            set
            {
                if (value < TimeSpan.Zero)
                    throw new ArgumentOutOfRangeException("FadeOutDuration must be greater or equal to zero");

                lock (_lock)
                {
                    _fadeOutDuration = value;
                }
            }
        }

        /// <summary>
        /// Reset the dim animation for all the screens, that is: cancel ongoing dimming.
        /// Does not reset the brightness to the level that among other things use this method to
        /// make the BrightnessChangeFinished notification.
        /// </summary>
        private bool ResetAnimation()
        {
            if (_animation == null)
            {
                return false;
            }

            bool canceled;
            try
            {
                this.LogDebug("Requesting cancellation");
                // This will lead to a TaskCanceledException, but we would like to wait at most till
                // the end of the current iteration so set the real "cancel flag".
                _animationCancellationToken.Cancel();
                // A task cancelled before it starts throws here; that case is handled below.
                _animation.GetAwaiter().GetResult();
                canceled = _animation.IsCanceled;
            }
            catch (TaskCanceledException)
            {
                canceled = true;
                this.LogDebug("DimScreen was canceled and threw TaskCanceledException");
            }
            catch (Exception ex)
            {
                canceled = false;
                this.LogError("DimScreen animation ended with an exception", ex);
            }

            _animationCancellationToken.Dispose();
            _animationCancellationToken = null;
            _animation.Dispose();
            _animation = null;
            this.LogDebug($"DimScreen animation successfully reset (canceled: {canceled})");
            return canceled;
        }

        /// <summary>
        /// Make sure the current animation is stopped and start a new dim animation for all screens
        /// to the brightness level specified in _normalizedTargetBrightness.
        /// </summary>
        private void NewAnimation()
        {
            ResetAnimation();
            _animationCancellationToken = new CancellationTokenSource();
            _animation = Task.Factory.StartNew(
                () =>
                {
                    // The screen array and exclusions are read when the task runs, and the context
                    // takes its start time at that moment.
                    Animate(CaptureAnimationContext(), _dimmableScreens, _excludedScreens);
                }, _animationCancellationToken.Token);
        }

        private AnimationContext CaptureAnimationContext()
        {
            return new AnimationContext(
                _animationCancellationToken.Token,
                _timeProvider, 
                _timeProvider.Timestamp,
                (float)_normalizedTargetBrightness);
        }

        private void Animate(AnimationContext context, IDimmableScreen[] dimmables, string[] excludedScreens)
        {
            this.LogDebug("Dim animation brightness change begin");
            var isCancelled = false;
            var screenCount = 0;
            var displayDeviceCount = 0;

            // With no screens the finish event still fires with zero counts.
            if (dimmables.Length > 0)
            {
                // Do the fades on different screens in parallel
                var cancellationResult = Parallel.ForEach(
                    dimmables,
                    d => DoAnimateDimmableMonitor(d, context, excludedScreens, FindIndex(dimmables, d))
                );

                // Check if any screen animation has been canceled
                isCancelled = !cancellationResult.IsCompleted || context.CancellationToken.IsCancellationRequested;
                screenCount = dimmables.Length;
                displayDeviceCount += dimmables.Sum(screen => screen.DeviceInstancePaths.Count());
            }

            Task.Run(() => FireBrightnessChangeFinished("animation", isCancelled, context.NormalizedTargetBrightness, screenCount, displayDeviceCount));
        }

        private void FireBrightnessChangeFinished(string eventLogName, bool cancelled, double normalizedTargetBrightness, int screenCount, int displayDeviceCount)
        {
            this.LogDebug($"Dim {eventLogName} brightness change completed. " +
                           $"cancelled: {cancelled}, screenCount: {screenCount}, displayDeviceCount: {displayDeviceCount}");
            // Handlers may run on a thread-pool thread, or inside Reset's caller on its thread.
            BrightnessChangeFinished?.Invoke(this, new BrightnessChangeEventArgs(cancelled, normalizedTargetBrightness, screenCount, displayDeviceCount));
        }

        private void DoAnimateDimmableMonitor(IDimmableScreen dimmableScreen, AnimationContext context, string[] excludedScreens, int screenIndex)
        {
            var animationStart = context.AnimationStart;
            var cancellationToken = context.CancellationToken;
            var timeProvider = context.TimeProvider;

            var currentBrightness = dimmableScreen.GetCurrentBrightness();
            var initialBrightness = currentBrightness;
            // Excluded screens are driven back to full brightness instead of being left alone.
            var endBrightness = excludedScreens.Contains(dimmableScreen.DeviceName)
                ? 1.0 // If the screen is excluded, use 1.0 which means no dim.
                : context.NormalizedTargetBrightness;
            var screenId = dimmableScreen.IdForLogging;
            this.LogDebug($"Dimming {screenId} brightness from: "
                           + initialBrightness.ToString(System.Globalization.CultureInfo.InvariantCulture)
                           + " to: "
                           + endBrightness.ToString(System.Globalization.CultureInfo.InvariantCulture)
                           + ", current: "
                           + currentBrightness.ToString(System.Globalization.CultureInfo.InvariantCulture));

            // Calculate the percent of total brightness being dimmed
            var brightnessChange = Math.Abs(initialBrightness - endBrightness);

            // Rising or equal brightness uses the fade-in duration; falling brightness uses the
            // fade-out duration.
            var fadeDuration = endBrightness >= initialBrightness ? _fadeInDuration : _fadeOutDuration;

            // Duration scales with the distance to cover. Example: a 0.6 s fade-out from 1.0 to
            // 0.5 takes 0.3 s.
            var fadeTicks = fadeDuration.Ticks * brightnessChange;
            var animation = new AnimatedBrightness(cancellationToken, animationStart, timeProvider,
                TimeSpan.FromTicks((long)fadeTicks), initialBrightness, endBrightness);

            var isCancelled = false;
            var isFailed = false;
            while (animation.ShouldEvaluate)
            {
                try
                {
                    // Each screen's loop runs as fast as SetBrightness returns; there is no fixed
                    // frame delay.
                    dimmableScreen.SetBrightness(animation.ComputeValue(), context.CancellationToken);
                }
                catch (TaskCanceledException)
                {
                    isCancelled = true;
                    // Log but do not rethrow -- client don't need to handle this exception
                    this.LogDebug($"Cancelled dim for {screenId}");
                    break;
                }
                catch (ManagementException)
                {
                    // A WMI failure stops only this screen; the other screens keep fading.
                    isFailed = true;
                    this.LogError("PowerPresence - DimScreen function is not supported for current monitor");
                    break;
                }
                catch (Exception ex)
                {
                    isFailed = true;
                    this.LogError($"Dim failed due to unexpected exception for {screenId}", ex);
                    break;
                }
            }

            // Raised on the animation worker thread for each screen, whether it finished, was
            // cancelled or failed.
            BrightnessScreenChangeFinished?.Invoke(this, new ScreenBrightnessChangeEventArgs(isCancelled, context.NormalizedTargetBrightness, dimmableScreen, screenIndex));

            this.LogDebug($"Dim animation completed for {screenId}, cancelled: {isCancelled}, failed: {isFailed}");
        }

        /// <summary>
        /// Set the dim animation target screens and optionally restart the dim animation for all
        /// screens, trigger BrightnessChangeFinished for the previous dimmable screens and update
        /// the restore point and start a dim animation to the configured brightness level for the
        /// new dimmable screens. The update is done only if synchronizeBrightness is true, otherwise
        /// no animations are started and the restore level for the new dimmable monitors will be
        /// created based on the current brightness level when the first animation is triggered.
        /// </summary>
        /// <param name="activeDimmableMonitors">array of new dimmable screens</param>
        /// <param name="synchronizeBrightness">Synchronize brightness or simply update the screens
        /// for future animations</param>
        private void SetActiveDimmableMonitors(IDimmableScreen[] activeDimmableMonitors, bool synchronizeBrightness)
        {
            lock (_lock)
            {
                var previousActiveDimmableMonitors = _dimmableScreens;
                // Replaced screens are disposed only when synchronizing; otherwise the previous
                // set is dropped without disposal.
                _dimmableScreens = activeDimmableMonitors;
                this.LogDebug($"Active dimmable monitors updated to count: {activeDimmableMonitors.Length}");

                // Update brightness level and create a new brightness animation based on the new dimmable screens
                if (synchronizeBrightness)
                {
                    SynchronizeBrightness(previousActiveDimmableMonitors, _dimmableScreens);
                }
            }
        }

        /// <summary>
        /// Dispose the previous set of dimmable screens, if there's no previous set, create a new
        /// dim restore point. Afterwards, create a new dim animation.
        /// </summary>
        /// <param name="previousDimmables">Previous set of dimmable screens, may be null</param>
        /// <param name="newDimmables">New set of dimmable screens</param>
        private void SynchronizeBrightness(IDimmableScreen[] previousDimmables, IDimmableScreen[] newDimmables)
        {
            // A null previous set means there were never any screens, so restore points are taken
            // for the new set instead.
            ResetAnimation();
            if (previousDimmables != null)
            {
                foreach (var previousScreen in previousDimmables)
                {
                    previousScreen.Dispose();
                }
            }
            else
            {
                CreateRestorePoint();
            }

            // This restarts the fade so that new screens reach the current target, which is 1.0
            // when there is no dimming.
            NewAnimation();
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Display changes rebuild every screen object, even when the monitors stay the same.
            SetActiveDimmableMonitors(CreateDimmableMonitors(), true);
        }

        private IDimmableScreen[] CreateDimmableMonitors()
        {
            var monitors = new List<IDimmableScreen>();

            var screens = _screenManager.Screens.ToArray();
            for (var i = 0; i < screens.Length; i++)
            {
                // Passed by ref so the factory reads the array element in place.
                monitors.Add(_dimmableScreenFactory.Create(ref screens[i]));
            }

            return monitors.ToArray();
        }

        private static int FindIndex(IDimmableScreen[] screens, IDimmableScreen screen)
        {
            var index = -1;
            for (var i = 0; i < screens.Length; i++)
            {
                // Matches by device name, so screens that share a name all report the first index;
                // -1 means not found.
                if (screens[i].DeviceName == screen.DeviceName)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }
    }
}
