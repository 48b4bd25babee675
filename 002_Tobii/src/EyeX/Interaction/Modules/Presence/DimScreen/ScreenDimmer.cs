/*
 * Keeps one brightness target for all screens and animates every screen towards it on a background
 * task; excluded screens are driven back to 1.0 instead. Public calls change the target or the
 * exclusions under _lock, then cancel and wait for any running animation. A new animation then
 * starts and reads the current screens, exclusions and target when it runs. On a screen-list
 * rebuild, restore points are copied from matching old screens, the target is applied again, and
 * any old screens left over are disposed. Reset stops the animation and puts every screen back to
 * full brightness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Reactive;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Dims screens using the IDimmableScreen implementations from DimmableScreenFactory.
    /// Animates between target states as dimmable screens can be slow to set the value on.
    /// </summary>
    // It listens to DisplaySettingsChanged when resolution or screens in general change.
    // At that time it updates its internal list of monitors (via DimmableScreenFactory).
    public class ScreenDimmer : IScreenDimmer
    {
        private readonly IScreenManager _screenManager;
        private readonly IDimmableScreenFactory _dimmableScreenFactory;
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Guards the target, exclusions, fade durations, screen array and animation fields; C#
        /// lock is reentrant, so Reset can call Synchronize while holding it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Exactly 1.0 means not dimmed; CreateRestorePoint, Synchronize and Reset test for that.
        /// </summary>
        private double _normalizedTargetBrightness;

        private TimeSpan _fadeInDuration = TimeSpan.FromSeconds(0.3);
        private TimeSpan _fadeOutDuration = TimeSpan.FromSeconds(0.6);
        /// <summary>
        /// Device names kept at 1.0; the array is replaced as a whole, never changed in place.
        /// </summary>
        private string[] _excludedScreens;

        /// <summary>
        /// Replaced as a whole by SetActiveDimmableMonitors; a running animation keeps the array it
        /// read when it started.
        /// </summary>
        private IDimmableScreen[] _dimmableScreens;

        /// <summary>
        /// Created together with its token source by NewAnimation, and cleared together with it by
        /// ResetAnimation.
        /// </summary>
        private Task _animation;
        private CancellationTokenSource _animationCancellationToken;

        public event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;
        public event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;

        public ScreenDimmer(
            IScreenManager screenManager,
            ITimeProvider timeProvider,
            IDimmableScreenFactory dimmableScreenFactory,
            double normalizedTargetBrightness = 1.0)
        {
            _screenManager = screenManager;
            _dimmableScreenFactory = dimmableScreenFactory;
            _timeProvider = timeProvider;
            _normalizedTargetBrightness = normalizedTargetBrightness;
            _excludedScreens = new string[0];

            _screenManager.DisplaySettingsChanged += OnDisplaySettingsChanged;

            // Passing false skips restore-point syncing and the animation, so construction doesn't
            // touch screen brightness.
            SetActiveDimmableMonitors(CreateDimmableMonitors(), false);
        }

        public void Dispose()
        {
            _screenManager.DisplaySettingsChanged -= OnDisplaySettingsChanged;
            // Reset runs before the screens are dropped so that dimmed screens return to 1.0; the
            // empty array then makes every old screen be disposed.
            Reset();
            SetActiveDimmableMonitors(new IDimmableScreen[0], false);
        }

        public bool SetNormalizedTargetBrightness(double normalizedBrightness)
        {
            lock (_lock)
            {
                // newValue, not the raw input, is compared and stored, so an input that clamps to
                // the current target counts as no change and returns false.
                var newValue = MathHelper.Clamp01(normalizedBrightness);
                if (Math.Abs(newValue - _normalizedTargetBrightness) < double.Epsilon)
                {
                    this.LogDebug($@"NormalizedTargetBrightness value ignored (no change)");
                    return false;
                }

                // This has to run before the target changes, because restore points are captured
                // only while the old target is still 1.0: 1.0 → 0.5 captures, and a later 0.5 →
                // 0.3 keeps the undimmed values.
                CreateRestorePoint();
                _normalizedTargetBrightness = newValue;
                this.LogDebug($@"NormalizedTargetBrightness for dim changed to {newValue}");

                // true makes the animation raise BrightnessChangeFinished when it ends.
                NewAnimation(true);

                return true;
            }
        }

        private void CreateRestorePoint()
        {
            this.LogDebug($@"creating restore point, norm target brightness = {_normalizedTargetBrightness}");
            // Screens are sampled only when undimmed, so a dimmed level never overwrites a restore
            // point.
            if (_normalizedTargetBrightness >= 1)
            {
                foreach (var dimmer in _dimmableScreens)
                {
                    dimmer.CreateRestorePoint();
                }
            }
        }

        public void SetExcludedScreens(IEnumerable<string> screenDeviceNames)
        {
            // Copied before taking the lock, so the caller's sequence is enumerated once and later
            // changes to it don't leak in.
            var copy = screenDeviceNames.ToArray();

            lock (_lock)
            {
                // SequenceEqual is order sensitive, so the same names in another order count as a
                // change and restart the animation.
                if (_excludedScreens.SequenceEqual(copy))
                    return; // no change

                _excludedScreens = copy;

                // false re-dims with the new exclusions without raising BrightnessChangeFinished.
                NewAnimation(false);
            }
        }

        public bool Synchronize()
        {
            lock (_lock)
            {
                // Restore points are refreshed only at full target brightness; otherwise it
                // returns false.
                if (Math.Abs(_normalizedTargetBrightness - 1.0) >= double.Epsilon)
                    return false; // no sync, not normal brightness anyway

                foreach (var screen in _dimmableScreens)
                    screen.CreateRestorePoint();
            }

            return true;
        }

        public bool Reset()
        {
            var screenCount = 0;
            var displayDeviceCount = 0;
            var isDimmed = false;

            lock (_lock)
            {
                // Any value not within double.Epsilon of 1 counts as dimmed.
                isDimmed = Math.Abs(_normalizedTargetBrightness - 1) >= double.Epsilon;
                this.LogDebug(
                    $@"Norm.target brightness={_normalizedTargetBrightness}, was{(isDimmed ? @"" : @" not")} changed.");

                // Cancels and waits for any animation first, even when nothing is dimmed, so no
                // task keeps setting brightness after Reset.
                bool animationReset = ResetAnimation();

                if (!isDimmed)
                    return false; // already at normal brightness, no change.
                
                if (!animationReset)
                {
                    Synchronize();
                }

                // Each screen is set straight to 1.0, with no fade.
                foreach (var dimmableScreen in _dimmableScreens)
                {
                    dimmableScreen.RestoreBrightness();
                }

                _normalizedTargetBrightness = 1.0;

                screenCount = _dimmableScreens.Length;
                displayDeviceCount = _dimmableScreens.Sum(screen => screen.DeviceInstancePaths.Count());
            }

            // Raised outside the lock with cancelled false, target 1.0 and the screen counts
            // captured inside it.
            FireBrightnessChangeFinished(BrightnessChangeCause.Reset, false, 1.0, screenCount,
                displayDeviceCount);
            
            return true;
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
                // Negative values throw before the lock is taken.
                if (value < TimeSpan.Zero)
                    throw new ArgumentOutOfRangeException(@"FadeInDuration must be greater or equal to zero");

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
                // Same check as FadeInDuration; this value is used whenever brightness goes down.
                if (value < TimeSpan.Zero)
                    throw new ArgumentOutOfRangeException(@"FadeOutDuration must be greater or equal to zero");

                lock (_lock)
                {
                    _fadeOutDuration = value;
                }
            }
        }

        public bool IsPending
        {
            get
            {
                lock (_lock)
                {
                    // Pending means an animation task exists and has been neither canceled nor
                    // finished.
                    return _animation != null && !_animation.IsCanceled && !_animation.IsCompleted;
                }
            }
        }

        private bool ResetAnimation()
        {
            this.LogDebug("reset animation");
            // Fields are read once into locals; every caller already holds _lock.
            var animation = _animation;
            var animationCancellationToken = _animationCancellationToken;

            if (animation == null)
            {
                this.LogDebug("nothing to reset");
                return false; // nothing to reset
            }

            bool wasCanceled;
            try
            {
                this.LogDebug("Requesting cancellation");
                // Cancel first, then block until the task ends so two animations never set
                // brightness at once; the wait rethrows the task's cancellation or failure.
                animationCancellationToken.Cancel();
                animation.GetAwaiter().GetResult();
                // A task that ran to completion gives false, so Reset can tell a cut-off animation
                // from a finished one.
                wasCanceled = animation.IsCanceled;
                this.LogDebug("request completed");
            }
            catch (TaskCanceledException)
            {
                // Nothing here, task is canceled in any case.
                wasCanceled = true;
                this.LogDebug("DimScreen was canceled and threw TaskCanceledException");
            }
            catch (Exception ex)
            {
                // A faulted animation counts as not canceled; the error is logged, not rethrown.
                wasCanceled = false;
                this.LogError($@"DimScreen animation ended with an exception", ex);
            }

            // Token source and task are disposed and cleared in every outcome, so the next
            // NewAnimation starts clean.
            animationCancellationToken.Dispose();
            _animationCancellationToken = null;
            animation.Dispose();
            _animation = null;

            this.LogDebug($@"DimScreen animation successfully reset (canceled: {wasCanceled})");
            return wasCanceled;
        }

        private void NewAnimation(bool isNormalizedBrightnessChange)
        {
            this.LogDebug("new animation, will reset");
            ResetAnimation();
            this.LogDebug("new animation, reset completed");

            _animationCancellationToken = new CancellationTokenSource();
            // Started with the token, so if cancellation comes before the task begins, the body
            // never runs and the task ends canceled.
            _animation = Task.Factory
                .StartNew(() =>
                    {
                        // CaptureAnimationContext and the field reads run inside the task and see
                        // the values at start time; callers set the target and exclusions before
                        // calling NewAnimation.
                        Animate(CaptureAnimationContext(), _dimmableScreens, _excludedScreens, isNormalizedBrightnessChange);
                    },
                    _animationCancellationToken.Token);
            this.LogDebug("new animation done");
        }

        /// <summary>
        /// The start timestamp is taken when the task runs, and the target is narrowed to float
        /// here.
        /// </summary>
        private AnimationContext CaptureAnimationContext() =>
            new AnimationContext(_animationCancellationToken.Token, _timeProvider, _timeProvider.Timestamp,
                (float) _normalizedTargetBrightness);

        private void Animate(AnimationContext context, IDimmableScreen[] dimmables, string[] excludedScreens, bool isNormalizedBrightnessChange)
        {
            this.LogDebug($@"Dim animation brightness change begin, dimmables={dimmables.Length}");
            var isCancelled = false;
            var screenCount = 0;
            var displayDeviceCount = 0;

            if (dimmables.Length > 0)
            {
                this.LogDebug("start animation");
                // Screens are animated in parallel, each with its own fade; the index passed is
                // that of the first screen with the same DeviceName.
                var result = Parallel.ForEach(dimmables,
                    d => DoAnimateDimmableMonitor(d, context, excludedScreens, Array.FindIndex(dimmables, i=>i.DeviceName==d.DeviceName)));
                this.LogDebug("animation done");

                // Counts as cancelled if the loop didn't complete or if cancellation has been
                // requested by now.
                isCancelled = !result.IsCompleted || context.CancellationToken.IsCancellationRequested;
                this.LogDebug(
                    $@"Animation result: {result.IsCompleted}, IsCancellationRequested = {context.CancellationToken.IsCancellationRequested}");

                if (isCancelled)
                {
                    this.LogDebug(
                        $@"animation is cancelled, set brightness directly to normalized target brightness: {context.NormalizedTargetBrightness}");
                    // On cancellation, every screen is set straight to the captured target without
                    // a fade.
                    Parallel.ForEach(dimmables,
                        d => d.SetBrightness(context.NormalizedTargetBrightness, context.CancellationToken));
                }

                screenCount = dimmables.Length;
                // E.g. two screens with one and two instance paths give screenCount 2 and
                // displayDeviceCount 3.
                displayDeviceCount += dimmables.Sum(screen => screen.DeviceInstancePaths.Count());
            }

            // Only target changes report completion, so exclusion and display-setting animations
            // stay silent; with no screens the event still fires, with zero counts.
            if (isNormalizedBrightnessChange)
                FireBrightnessChangeFinished(BrightnessChangeCause.Animation, isCancelled, 
                    context.NormalizedTargetBrightness, screenCount, displayDeviceCount);
        }

        private void FireBrightnessChangeFinished(BrightnessChangeCause cause, bool cancelled,
            double normalizedTargetBrightness, int screenCount, int displayDeviceCount)
        {
            this.LogDebug($@"Dim {cause} brightness change completed. cancelled: " +
                          $@"{cancelled}, value: {normalizedTargetBrightness}, " +
                          $@"screenCount: {screenCount}, displayDeviceCount: {displayDeviceCount}");
            // Raised on the calling thread: the animation task for animations, the Reset caller
            // for resets.
            BrightnessChangeFinished?.Invoke(this,
                new BrightnessChangeEventArgs(cancelled, normalizedTargetBrightness, screenCount, displayDeviceCount, cause));
        }

        private void DoAnimateDimmableMonitor(IDimmableScreen dimmableScreen, AnimationContext context, string[] excludedScreens, int screenIndex)
        {
            var brightnessBefore = dimmableScreen.GetCurrentBrightness();
            var fromBrightness = brightnessBefore;
            // Excluded screens go to 1.0, whatever the target.
            var toBrightness = excludedScreens.Contains(dimmableScreen.DeviceName) ? 1.0 : context.NormalizedTargetBrightness;
            var name = dimmableScreen.IdForLogging;
            this.LogDebug($@"Dimming {name} " +
                          $@"brightness from: {fromBrightness.ToString(System.Globalization.CultureInfo.InvariantCulture)} " +
                          $@"to: {toBrightness.ToString(System.Globalization.CultureInfo.InvariantCulture)}, " +
                          $@"current: {brightnessBefore.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

            // Fade time scales with distance. With the defaults, fading out 1.0 → 0.4 takes 0.6 s
            // × 0.6 = 0.36 s, and fading in 0.4 → 1.0 takes 0.3 s × 0.6 = 0.18 s.
            var diffFactor = Math.Abs(fromBrightness - toBrightness);
            // Rising or equal brightness uses the fade-in duration; equal values give zero
            // duration either way.
            var fadeDuration = toBrightness >= fromBrightness ? _fadeInDuration : _fadeOutDuration;

            var durationInTicks = fadeDuration.Ticks * diffFactor;

            var brightness = new AnimatedBrightness(
                context.CancellationToken, 
                context.AnimationStart, 
                context.TimeProvider,
                TimeSpan.FromTicks((long)durationInTicks),
                fromBrightness,
                toBrightness);
            var cancelled = false;
            var failed = false;
            // Each pass pushes the current animated value to the screen until AnimatedBrightness
            // says to stop.
            while (brightness.ShouldEvaluate)
            {
                try
                {
                    dimmableScreen.SetBrightness(brightness.ComputeValue(), context.CancellationToken);
                }
                catch (TaskCanceledException)
                {
                    // Cancellation or an error ends only this screen's loop; the other screens in
                    // the parallel loop keep going, and failures are logged rather than rethrown.
                    cancelled = true;
                    this.LogDebug($@"Cancelled dim for {name}");
                    break;
                }
                catch (System.Management.ManagementException)
                {
                    failed = true;
                    this.LogError($@"PowerPresence - DimScreen function is not supported for current monitor");
                    break;
                }
                catch (Exception ex)
                {
                    failed = true;
                    this.LogError($@"Dim failed due to unexpected exception for {name}", ex);
                    break;
                }
            }

            // Raised for every screen, including failed ones; the failed flag appears only in the
            // log.
            BrightnessScreenChangeFinished?.Invoke(this,
                new ScreenBrightnessChangeEventArgs(cancelled, context.NormalizedTargetBrightness, dimmableScreen, screenIndex));
            this.LogDebug($@"Dim animation completed for {name}, cancelled: {cancelled}, failed: {failed}");
        }

        private void SetActiveDimmableMonitors(IDimmableScreen[] activeDimmableMonitors, bool synchronizeBrightness)
        {
            lock (_lock)
            {
                // Compared before the field is replaced, because NewScreenSet reads
                // _dimmableScreens.
                var changed = NewScreenSet(activeDimmableMonitors);

                var previousDimmableScreens = _dimmableScreens;
                _dimmableScreens = activeDimmableMonitors;


                this.LogDebug($@"Active dimmable monitors updated to count: {activeDimmableMonitors.Length}, sync = {synchronizeBrightness}");

                // Restore points are synced only for a real change and only when asked; the
                // constructor passes false.
                if (synchronizeBrightness && changed)
                    SynchronizeBrightness(previousDimmableScreens, _dimmableScreens);

                this.LogDebug($@"active dimmable monitors done");

                // Old screens that Equals can't find in the new array are disposed last, after
                // SynchronizeBrightness has read their restore points.
                if (previousDimmableScreens != null)
                    foreach (var previousDimmableScreen in previousDimmableScreens.Except(
                        _dimmableScreens))
                        previousDimmableScreen.Dispose();
            }
        }

        private bool NewScreenSet(IDimmableScreen[] activeDimmableMonitors)
        {
            // A first call or a different count is a change; otherwise each old screen's
            // IdForLogging must appear in the new set, so [A,B] → [B,A] is no change but [A,B] →
            // [A,C] is.
            if (_dimmableScreens == null || activeDimmableMonitors.Length != _dimmableScreens.Length)
                return true;

            foreach (var dimmables in _dimmableScreens)
            {
                if (activeDimmableMonitors.All(v => v.IdForLogging != dimmables.IdForLogging))
                    return true;
            }

            return false;
        }

        private void SynchronizeBrightness(IDimmableScreen[] previousDimmables, IDimmableScreen[] newDimmables)
        {
            this.LogDebug($@"sync brightness, prev dimmables {(previousDimmables == null ? "null" : "ok")} count = {previousDimmables?.Length ?? 0}");
            // With old screens present, restore points are carried over screen by screen; for a
            // first list, CreateRestorePoint samples current brightness only if the target is 1.0.
            if (previousDimmables != null)
            {
                UpdateRestorePoint(previousDimmables, newDimmables);
            }
            else
            {
                CreateRestorePoint();
            }

            this.LogDebug($@"sync brightness part two");
            // Applies the current target and exclusions to the new screens again without raising
            // BrightnessChangeFinished.
            NewAnimation(false);
            this.LogDebug("sync brightness done");
        }

        /// <summary>
        /// The screens are built outside the lock, then swapped in with syncing on.
        /// </summary>
        private void OnDisplaySettingsChanged(object sender, EventArgs e) =>
            SetActiveDimmableMonitors(CreateDimmableMonitors(), true);

        private IDimmableScreen[] CreateDimmableMonitors()
        {
            var dimmableMonitors = new List<IDimmableScreen>();

            var screens = _screenManager.Current.Screens.ToArray();
            for (var index = 0; index < screens.Length; index++)
            {
                // Indexing the array lets each element be passed by ref, which a foreach variable
                // can't be.
                dimmableMonitors.Add(_dimmableScreenFactory.Create(ref screens[index]));
            }

            return dimmableMonitors.ToArray();
        }

        private void UpdateRestorePoint(IDimmableScreen[] previousDimmables, IDimmableScreen[] newDimmables)
        {
            this.LogDebug($@"Updating restore points prev=[{string.Join(",", previousDimmables.Select(d => d.IdForLogging))}] " +
                          $@"- new=[{string.Join(",", newDimmables.Select(d => d.IdForLogging))}]");
            foreach (var dimmableScreen in newDimmables)
            {
                var match = FindCorrespondingDimmable(dimmableScreen, previousDimmables);
                if (match != null)
                {
                    // The flag is true while dimmed; in DimmableScreenBase that overload then
                    // keeps the existing restore point, and otherwise it samples current
                    // brightness.
                    dimmableScreen.UpdateRestorePoint(match, _normalizedTargetBrightness<1);
                }
                else
                {
                    // A screen with no predecessor samples its current brightness, whatever the
                    // target.
                    dimmableScreen.CreateRestorePoint();
                }
            }
        }

        private IDimmableScreen FindCorrespondingDimmable(IDimmableScreen dimmable, IDimmableScreen[] previousDimmables)
        {
            // A match needs the same DeviceName and at least one shared instance path; the first
            // such old screen is used, or null if there is none.
            return previousDimmables
                .Where(p => p.DeviceName == dimmable.DeviceName)
                .FirstOrDefault(p => p.DeviceInstancePaths.Any(dimmable.DeviceInstancePaths.Contains));
        }
    }
}
