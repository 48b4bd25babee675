/*
 * Dims and restores the brightness of a set of screens supplied by a screens manager, either by
 * animating each screen from its current level to a target over time or, when an animation is
 * cancelled, by jumping straight to the end value. The public operations Start, Stop, Dim, Undim
 * and Reset each run under a one-slot semaphore, so only one of them changes brightness at a time.
 * Dim, Undim, Reset and Stop first cancel any animation in progress, so a waiting call does not
 * sit behind a long fade. Start must come before the others; until then they return false or do
 * nothing. A dim/undim state machine filters repeated requests, and events report when the whole
 * change and each single screen finish.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{

    public sealed class ScreenDimmer : IScreenDimmer, IDisposable
    {
        public event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;
        public event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;

        public event AsyncEventHandler ScreensChanged;

        /// <summary>
        /// Source of the screen list; its Changed event is subscribed only between Start and Stop.
        /// </summary>
        private readonly IDimmableScreensManager _dimmableScreensManager;
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Guards the screen list, the excluded names, the fade durations and the cancellation
        /// source; state has its own lock so state checks never wait on this one.
        /// </summary>
        private readonly object _lock = new object();
        private readonly object _stateLock = new object();
        /// <summary>
        /// Device names that animate towards full brightness (1.0) instead of the dim target;
        /// starts empty.
        /// </summary>
        private string[] _excludedScreens;
        /// <summary>
        /// Created lazily by the first animation of an operation and disposed in that operation's
        /// finally block, so it is non-null only while a Dim, Undim, Reset or Stop is running.
        /// </summary>
        private CancellationTokenSource _animationCancellationToken;
        private bool _started;
        private TimeSpan _fadeInDuration = TimeSpan.FromSeconds(0.3);
        private TimeSpan _fadeOutDuration = TimeSpan.FromSeconds(0.6);
        private ScreenDimmerState _state = ScreenDimmerState.Undimmed;
        /// <summary>
        /// Collects screens the manager reports as deactivated while started, so Stop can still
        /// restore their brightness; it is null before the first Start.
        /// </summary>
        private List<IDimmableScreen> _deactivatedScreens;

        private bool IsDimState
        {
            get
            {
                lock (_stateLock)
                {
                    // Dimming counts as dim, so a second Dim while a dim is running is refused
                    // rather than restarted.
                    return _state == ScreenDimmerState.Dimmed || _state == ScreenDimmerState.Dimming;
                }
            }
        }

        private bool IsUndimState
        {
            get
            {
                lock (_stateLock)
                {
                    return _state == ScreenDimmerState.Undimmed || _state == ScreenDimmerState.Undimming;
                }
            }
        }

        private ScreenDimmerState State
        {
            get
            {
                lock (_stateLock)
                {
                    return _state;
                }
            }
            set
            {
                lock (_stateLock)
                {
                    // Assigning the same state again is a no-op and is not logged.
                    if (_state == value)
                    {
                        return;
                    }
                    _state = value;
                }
                this.LogDebug($"Changed ScreenDimmerState to {value}");
            }
        }

        private IDimmableScreen[] ActiveScreens
        {
            get
            {
                lock (_lock)
                {
                    // Takes a snapshot array, so later activation changes do not affect an
                    // operation that is already iterating.
                    return _dimmableScreensManager.Screens.Where(ds => ds.Active).ToArray();
                }
            }
        }

        private enum ScreenDimmerState
        {
            Dimmed,
            Dimming,
            Undimmed,
            Undimming
        }

        /// <summary>
        /// Lets one public brightness operation run at a time; WaitAsync keeps callers asynchronous
        /// instead of blocking a thread.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public ScreenDimmer(ITimeProvider timeProvider, IDimmableScreensManager dimmableScreensManager)
        {
            _dimmableScreensManager = dimmableScreensManager;
            _timeProvider = timeProvider;
            _excludedScreens = new string[0];
        }

        public async Task<bool> Start(BrightnessRestorationData brightnessRestorePoints)
        {
            // Start does not cancel anything first, because nothing can be animating before the
            // dimmer is started.
            await _semaphore.WaitAsync();
            try
            {
                if (_started)
                {
                    return false;
                }
                this.LogDebug("Starting");
                _started = true;

                // The list must exist before subscribing, because the Changed handler appends to
                // it.
                _deactivatedScreens = new List<IDimmableScreen>();
                _dimmableScreensManager.Changed += DimmableScreensManagerOnChanged;
                ActivateDimmableMonitors();

                // With no saved points there is nothing to restore, so the screens stay as they
                // are.
                if (!brightnessRestorePoints.Any())
                {
                    return true;
                }

                var activeScreens = ActiveScreens;
                // Points are matched to active screens by DeviceName; saved entries for screens
                // that are not present now are ignored.
                foreach (var kvp in brightnessRestorePoints)
                {
                    var screen = activeScreens.FirstOrDefault(s => s.DeviceName == kvp.Key);
                    if (screen != null)
                    {
                        screen.RestorePoint = kvp.Value;
                    }
                }

                // Restores the just-assigned restore points, which puts screens left dimmed by an
                // earlier run back to their saved brightness; no deactivated screens exist yet,
                // hence the empty list.
                await Reset(new List<IDimmableScreen>());

                return true;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> Stop()
        {
            // Cancels a running Dim or Undim before queuing on the semaphore, so that operation
            // ends early and releases it.
            TrySetCancellation();
            await _semaphore.WaitAsync();
            try
            {
                if (!_started)
                {
                    return false;
                }
                this.LogDebug("Stopping");
                _dimmableScreensManager.Changed -= DimmableScreensManagerOnChanged;
                // Unlike a plain Reset, this also restores screens that were deactivated while
                // started, and the list is then cleared so a later Stop does not restore them
                // again.
                await Reset(_deactivatedScreens);
                _deactivatedScreens.Clear();
                _started = false;
                this.LogDebug("Stopped");
                return true;
            }
            finally
            {
                // Disposing here drops the token used by any animation in this call, so the next
                // operation gets a fresh source.
                DisposeCancellationToken();
                _semaphore.Release();
            }
        }

        public void Dispose()
        {
            this.LogDebug("Dispose");
            lock (_lock)
            {
                foreach (var dimmable in _dimmableScreensManager.Screens)
                {
                    // The screens come from the manager, and each one is disposed under the list
                    // lock.
                    dimmable.Dispose();
                }
            }
        }

        public void SetExcludedScreens(IEnumerable<string> screenDeviceNames)
        {
            var deviceNames = screenDeviceNames.ToArray();
            lock (_lock)
            {
                // The comparison depends on order, so the same names in a different order still
                // replace the array; the new list applies from the next animation.
                if (_excludedScreens.SequenceEqual(deviceNames))
                {
                    return;
                }
                _excludedScreens = deviceNames;
            }
        }

        private CancellationToken GetCancellationToken()
        {
            lock (_lock)
            {
                // Every animation inside one operation shares this source, so a single Cancel
                // stops all screens together.
                if (_animationCancellationToken == null)
                {
                    _animationCancellationToken = new CancellationTokenSource();
                }
                return _animationCancellationToken.Token;
            }
        }

        private void DisposeCancellationToken()
        {
            lock (_lock)
            {
                _animationCancellationToken?.Dispose();
                _animationCancellationToken = null;
            }
        }

        private void TrySetCancellation()
        {
            lock (_lock)
            {
                // Only an operation that is running has a source; when none exists there is
                // nothing to cancel and nothing is logged.
                if (_animationCancellationToken != null)
                {
                    this.LogDebug("Cancelling dim transition");
                    _animationCancellationToken?.Cancel();
                }
            }
        }

        public async Task<bool> Dim()
        {
            this.LogDebug("Dim requested");
            // Checked before taking the semaphore, so a duplicate request returns at once; it
            // returns false, not true, and nothing is cancelled.
            if (IsDimState)
            {
                return false;
            }

            // Cancels a running Undim so this Dim can take the semaphore without waiting for the
            // whole fade.
            TrySetCancellation();
            await _semaphore.WaitAsync();
            try
            {
                // Re-checked after waiting, since Stop may have run while this call was queued.
                if (!_started)
                {
                    return false;
                }
                await DimImpl();
            }
            finally
            {
                DisposeCancellationToken();
                _semaphore.Release();
            }

            return true;
        }

        private async Task DimImpl()
        {
            this.LogDebug("Dim executing");
            State = ScreenDimmerState.Dimming;

            // Restore points are taken before any brightness changes so that Undim and Reset can
            // go back to the pre-dim level.
            CreateRestorePoint();
            var screens = ActiveScreens;
            var animation = await NewAnimation(BrightnessChangeDimState.Dimmed, screens);
            // A false result means the animation was cancelled; the screens are then set straight
            // to brightness 0 so the dimmer still ends up in the Dimmed state.
            if (!animation)
            {
                var tasks = new List<Task>();
                foreach (var dimmable in screens)
                {
                    // A fresh, never-cancelled token is used, so this fallback cannot be stopped
                    // by the cancel that interrupted the animation.
                    tasks.Add(dimmable.SetBrightness(0, new CancellationTokenSource().Token));
                }
                await Task.WhenAll(tasks);
            }

            State = ScreenDimmerState.Dimmed;
        }

        public async Task<bool> Undim()
        {
            if (IsUndimState)
            {
                return false;
            }
            TrySetCancellation();

            await _semaphore.WaitAsync();
            try
            {
                if (!_started)
                {
                    return false;
                }
                State = ScreenDimmerState.Undimming;

                var screens = ActiveScreens;

                var animation = await NewAnimation(BrightnessChangeDimState.Undimmed, screens);
                // If the undim animation was cancelled, each screen restores its saved brightness
                // directly so the state still ends as Undimmed.
                if (!animation)
                {
                    var tasks = new List<Task>();
                    foreach (var dimmable in screens)
                    {
                        tasks.Add(dimmable.RestoreBrightness());
                    }
                    await Task.WhenAll(tasks);
                }
                else
                {
                    // After a completed undim animation, the stored restore values are dropped so
                    // a later Reset does not apply them again.
                    foreach (var dimmable in screens)
                    {
                        dimmable.ResetStoredBrightness();
                    }
                }

                State = ScreenDimmerState.Undimmed;
            }
            finally
            {
                DisposeCancellationToken();
                _semaphore.Release();
            }

            return true;
        }

        private void CreateRestorePoint()
        {
            lock (_lock)
            {
                // ActiveScreens takes _lock again inside this lock; Monitor locks are re-entrant
                // on the same thread, so this does not deadlock.
                foreach (var dimmableMonitor in ActiveScreens)
                {
                    dimmableMonitor.CreateRestorePoint();
                }
            }
        }

        public async Task Reset()
        {
            TrySetCancellation();
            this.LogDebug("Reset requested");
            await _semaphore.WaitAsync();
            try
            {
                if (!_started)
                {
                    return;
                }

                this.LogDebug("Reset initiated");
                // An empty list is passed, so only currently active screens are restored and
                // deactivated screens stay queued for Stop.
                await Reset(new List<IDimmableScreen>());
            }
            finally
            {
                DisposeCancellationToken();
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Restores brightness immediately with no animation, ends in Undimmed, and returns the
        /// state that held before the reset.
        /// </summary>
        private async Task<ScreenDimmerState> Reset(IReadOnlyList<IDimmableScreen> deactivatedScreens)
        {
            int screenCount = 0;
            var displayDevices = new List<string>();

            this.LogDebug("Reset: Going to restore brightness on all screens");
            var previousDimState = State;
            this.LogDebug($"Reset executing, state{State}");

            foreach (var dimmable in ActiveScreens)
            {
                // An active screen is counted only when RestoreBrightness reports true, so screens
                // with nothing to restore do not inflate the totals.
                if (await dimmable.RestoreBrightness())
                {
                    screenCount += 1;
                    displayDevices.AddRange(dimmable.DeviceInstancePaths);
                }
                var b = dimmable.GetCurrentBrightness();
                this.LogDebug($"Brightness check after reset, brightness: {b}");
            }

            // Deactivated screens are always counted and their stored values cleared, whatever
            // RestoreBrightness returns.
            foreach (var dimmable in deactivatedScreens)
            {
                await dimmable.RestoreBrightness();
                dimmable.ResetStoredBrightness();
                screenCount += 1;
                displayDevices.AddRange(dimmable.DeviceInstancePaths);
            }
            State = ScreenDimmerState.Undimmed;

            this.LogDebug($"Reset: Brightness successfully restored to {screenCount} screens.");
            // No event fires when nothing was restored; the device count removes duplicate
            // instance paths shared between screens.
            if (screenCount != 0)
            {
                FireBrightnessChangeFinished(BrightnessChangeCause.ResetDim, false, BrightnessChangeDimState.Undimmed, screenCount, displayDevices.Distinct().Count(), new BrightnessRestorationData());
            }

            return previousDimState;
        }

        /// <summary>
        /// Get or set the duration of the brightness change animation.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if trying to set <see cref="FadeInDuration"/> to a value that's less than zero.</exception>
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
                if (value < TimeSpan.Zero)
                {
                    throw new ArgumentOutOfRangeException("FadeInDuration must be greater or equal to zero");
                }

                lock (_lock)
                {
                    _fadeInDuration = value;
                }
            }
        }


        /// <summary>
        /// Get or set the duration of the brightness change animation.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if trying to set <see cref="FadeOutDuration"/> to a value that's less than zero.</exception>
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
                {
                    throw new ArgumentOutOfRangeException("FadeOutDuration must be greater or equal to zero");
                }

                lock (_lock)
                {
                    _fadeOutDuration = value;
                }
            }
        }

        /// <summary>
        /// True while an operation holds a cancellation source, that is, between its first
        /// animation and its finally block.
        /// </summary>
        internal bool IsPending
        {
            get
            {
                lock (_lock)
                {
                    return _animationCancellationToken != null;
                }
            }
        }

        private async Task<bool> NewAnimation(BrightnessChangeDimState dimState, IDimmableScreen[] dimmableScreens)
        {
            this.LogDebug($"New {dimState} animation");
            // The excluded names are read once here, so a change during the animation does not
            // affect it.
            return await Animate(CaptureAnimationContext(dimState, GetCancellationToken()), dimmableScreens, _excludedScreens);
        }

        private AnimationContext CaptureAnimationContext(BrightnessChangeDimState dimState, CancellationToken token)
        {
            // The start timestamp is taken once, so every screen in this animation measures
            // progress from the same moment.
            return new AnimationContext(token, _timeProvider, _timeProvider.Timestamp, dimState);
        }

        private async Task<bool> Animate(AnimationContext context, IDimmableScreen[] dimmables, string[] excludedScreens)
        {
            this.LogDebug($"Dim animation brightness change begin, dimmables={dimmables.Length}");

            var cancelled = false;
            var screenCount = 0;
            var displayDeviceCount = 0;
            if (dimmables.Length > 0)
            {
                var tasks = new List<Task>();
                foreach (var dimmable in dimmables)
                {
                    // Finds the first screen with the same DeviceName, so screens sharing a name
                    // all report the index of the first one.
                    var index = Array.FindIndex(dimmables, i => i.DeviceName == dimmable.DeviceName);
                    var task = DoAnimateDimmableMonitor(dimmable, context, excludedScreens, index);
                    tasks.Add(task);
                }

                this.LogDebug("start animation");
                // Each screen's task catches its own exceptions, so WhenAll waits for all screens
                // and does not throw for one failing screen.
                await Task.WhenAll(tasks);
                this.LogDebug("animation done");
                // Cancellation is read from the shared token after all screens finish, so one
                // cancel marks the whole animation as cancelled.
                cancelled = context.CancellationToken.IsCancellationRequested;
                this.LogDebug($"Animation result: IsCancellationRequested = {context.CancellationToken.IsCancellationRequested}");
                screenCount = dimmables.Length;
                displayDeviceCount = dimmables.Sum(screen => screen.DeviceInstancePaths.Count());
            }

            // Restore points are reported only for a dim; for an undim the data is empty, since
            // nothing is left to restore.
            var brightnessRestorationData = new BrightnessRestorationData(dimmables.Where(x => x.RestorePoint.HasValue && context.DimState == BrightnessChangeDimState.Dimmed).ToDictionary(x => x.DeviceName, x => x.RestorePoint.Value));

            // Fires even when there are no screens, in that case with zero counts and not
            // cancelled.
            FireBrightnessChangeFinished(BrightnessChangeCause.ScheduledDim, cancelled, context.DimState, screenCount, displayDeviceCount, brightnessRestorationData);

            return !cancelled;
        }

        private void FireBrightnessChangeFinished(BrightnessChangeCause cause, bool cancelled,
            BrightnessChangeDimState dimState, int screenCount, int displayDeviceCount, BrightnessRestorationData brightnessRestorePoints)
        {
            this.LogDebug($"Dim {cause} brightness change completed. cancelled: " +
                             $"{cancelled}, state: {dimState}, screenCount: {screenCount}, displayDeviceCount: {displayDeviceCount}");
            BrightnessChangeFinished?.Invoke(this, new BrightnessChangeEventArgs(cancelled, dimState, screenCount, displayDeviceCount, cause, brightnessRestorePoints)
            );
        }

        private async Task DoAnimateDimmableMonitor(IDimmableScreen dimmableScreen, AnimationContext context, string[] excludedScreens, int screenIndex)
        {
            var current = dimmableScreen.GetCurrentBrightness();
            var start = current;
            // Excluded screens are driven to full brightness instead of the dim target, so during
            // a dim they brighten or stay bright.
            var target = excludedScreens.Contains(dimmableScreen.DeviceName) ? 1.0d : context.NormalizedTargetBrightness;
            var id = dimmableScreen.IdForLogging;
            this.LogDebug($"Dimming {id} brightness from: {start.ToString(CultureInfo.InvariantCulture)} to: " +
                $"{target.ToString(CultureInfo.InvariantCulture)}, current: {current.ToString(CultureInfo.InvariantCulture)}");


            var delta = Math.Abs(start - target);
            // Going up (including no change) uses the fade-in duration and going down uses the
            // fade-out duration.
            var duration = target >= start ? _fadeInDuration : _fadeOutDuration;
            // Duration is scaled by the distance to travel; e.g. from 0.2 up to 1.0, delta 0.8
            // times fade-in 0.3 s (3,000,000 ticks) gives 2,400,000 ticks, or 0.24 s.
            var adjusted = duration.Ticks * delta;
            var animatedBrightness = new AnimatedBrightness(context.CancellationToken, context.AnimationStart,
                context.TimeProvider, TimeSpan.FromTicks((int)adjusted),
                start, target);
            var cancelled = false;
            var failed = false;
            try
            {
                // The screen runs the animation itself, using the shared token, the shared start
                // time and the time provider.
                await dimmableScreen.AnimateBrightness(animatedBrightness);
            }
            catch (TaskCanceledException)
            {
                cancelled = true;
                this.LogDebug($"Cancelled dim for {id}");
            }
            catch (ManagementException)
            {
                failed = true;
                this.LogError($"PowerPresence - DimScreen function is not supported for current monitor");
            }
            catch (Exception ex)
            {
                failed = true;
                this.LogError($"Dim failed due to unexpected exception for {id}", ex);
            }

            // Raised for every screen whether it completed, was cancelled or failed, with the
            // index found in Animate.
            BrightnessScreenChangeFinished?.Invoke(this, new ScreenBrightnessChangeEventArgs(context.DimState, screenIndex));
            this.LogDebug($"Dim animation completed for {id}, cancelled: {cancelled}, failed: {failed}");
        }

        private void ActivateDimmableMonitors()
        {
            lock (_lock)
            {
                foreach (var screen in _dimmableScreensManager.Screens)
                {
                    this.LogDebug($"Activating screen: {screen.IdForLogging}");
                    // Every screen the manager lists is marked active; nothing here leaves a
                    // screen inactive.
                    screen.Active = true;
                }
            }

            var screenCount = _dimmableScreensManager.Screens.Count;
            var displayDeviceCount = _dimmableScreensManager.Screens.Sum(screen => screen.DeviceInstancePaths.Count());
            this.LogDebug($"SetActiveDimmableMonitors with {screenCount} screens and {displayDeviceCount} devices.");
        }

        private async void DimmableScreensManagerOnChanged(object sender, DimmableScreensEventArgs args)
        {
            // Runs on the manager's event thread outside the semaphore; screens collected here are
            // restored and cleared by Stop.
            _deactivatedScreens.AddRange(args.DeactivatedScreens);
            // As an async void handler, any exception from the ScreensChanged subscribers is not
            // returned to the manager that raised the event.
            await ScreensChanged.InvokeAsync(this, EventArgs.Empty);
        }
    }
}
