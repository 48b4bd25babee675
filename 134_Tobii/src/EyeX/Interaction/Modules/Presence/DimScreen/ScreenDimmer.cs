  /*
   * Fades the brightness of all current screens toward one shared normalized target on a
   * background task, and can snap them back to recorded restore levels. A target change first
   * records restore points if the screens are still undimmed. It then cancels and waits for any
   * running animation before starting a new one. Each screen is animated on its own parallel
   * worker and raises a per-screen event, and the whole run raises a summary event.
   * Display-setting changes rebuild the screen objects from the screen manager, carry restore
   * points across by device name and re-run the animation. One lock guards the target, the
   * exclusions, the screen array and the animation fields.
   */
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using Tobii.Tech.NETCommon.Displays;
  using Tobii.Tech.NETCommon.Logging;
  using Tobii.Tech.NETCommon.Mathematics;
  using Tobii.Tech.NETCommon.Timing;
  
  namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
  {
      public class ScreenDimmer : IScreenDimmer, IDisposable
      {
          private readonly object _lock = new object();
          private readonly IScreenManager _screenManager;
          private readonly IDimmableScreenFactory _dimmableScreenFactory;
          private readonly ITimeProvider _timeProvider;
          private TimeSpan _fadeInDuration = TimeSpan.FromSeconds(0.3);
          private TimeSpan _fadeOutDuration = TimeSpan.FromSeconds(0.6);
          /// <summary>
          /// Target in the range 0 to 1, where 1.0 means undimmed; every "is a dim in effect" test
          /// compares this field with 1.0, and Reset puts it back to 1.0.
          /// </summary>
          private double _normalizedTargetBrightness;
          /// <summary>
          /// Device names that are animated to full brightness instead of the target; starts empty.
          /// </summary>
          private string[] _excludedScreens;
          /// <summary>
          /// Null only during construction, before the first SetActiveDimmableMonitors call; it is
          /// replaced as a whole and never changed in place.
          /// </summary>
          private IDimmableScreen[] _dimmableScreens;
          /// <summary>
          /// Both are null when no animation exists, and ResetAnimation is the only place that
          /// clears them.
          /// </summary>
          private Task _animation;
          private CancellationTokenSource _animationCancellationToken;
  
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
              // Subscribed before the first screens are built, so later display changes rebuild
              // them; Dispose unsubscribes.
              _screenManager.DisplaySettingsChanged += OnDisplaySettingsChanged;
  
              // With no previous array and synchronization off, this only stores the screens: no
              // restore points are recorded and no animation starts.
              SetActiveDimmableMonitors(CreateDimmableMonitors(), false);
          }
  
          public void Dispose()
          {
              _screenManager.DisplaySettingsChanged -= OnDisplaySettingsChanged;
              Reset();
              // An empty array with synchronization off sends SetActiveDimmableMonitors down its
              // dispose branch, releasing every current screen object.
              SetActiveDimmableMonitors(new IDimmableScreen[0], false);
          }
  
          public bool SetNormalizedTargetBrightness(double normalizedBrightness)
          {
              lock (_lock)
              {
                  // Clamping happens before the no-change test, so 1.4 becomes 1.0 and -0.2
                  // becomes 0.0, and either can then be ignored as a repeat.
                  var clamped = MathHelper.Clamp01(normalizedBrightness);
                  if (Math.Abs(clamped - _normalizedTargetBrightness) < double.Epsilon)
                  {
                      this.LogDebug("NormalizedTargetBrightness value ignored (no change)");
                      return false;
                  }
                  // Must run before the target is overwritten, because CreateRestorePoint records
                  // only while the old target is 1.0. Example: going from 1.0 to 0.3 records the
                  // undimmed level, while a later step from 0.3 to 0.5 keeps it.
                  CreateRestorePoint();
                  _normalizedTargetBrightness = clamped;
                  this.LogDebug("NormalizedTargetBrightness for dim changed to " + clamped);
  
                  // Returns as soon as the task is started; completion is reported later through
                  // BrightnessChangeFinished from the animation task.
                  NewAnimation(true);
                  return true;
              }
          }
  
          private void CreateRestorePoint()
          {
              this.LogDebug($"creating restore point, norm target brightness = {_normalizedTargetBrightness}");
              // Once dimmed, the hardware level is the dimmed one, so it must not replace the
              // saved undimmed level.
              if (_normalizedTargetBrightness >= 1.0)
              {
                  foreach (var d in _dimmableScreens)
                  {
                      d.CreateRestorePoint();
                  }
              }
          }
  
          public void SetExcludedScreens(IEnumerable<string> screenDeviceNames)
          {
              // Materialized outside the lock so enumerating the caller's sequence does not hold
              // it. SequenceEqual is order-sensitive, so the same names in another order count as
              // a change and restart the animation.
              var screensArray = screenDeviceNames.ToArray();
              lock (_lock)
              {
                  if (_excludedScreens.SequenceEqual(screensArray))
                      return;
  
                  _excludedScreens = screensArray;
                  // An exclusion change re-animates the screens but does not raise
                  // BrightnessChangeFinished.
                  NewAnimation(false);
              }
          }
          
          /// <summary>
          /// Re-records restore points from the current hardware levels, but only while undimmed;
          /// it returns false and changes nothing while a dim is in effect.
          /// </summary>
          public bool Synchronize()
          {
              lock (_lock)
              {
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
  
          public bool Reset()
          {
              int screenCount = 0;
              int displayDeviceCount = 0;
              bool shouldFireEvent = false;
              lock (_lock)
              {
                  // Any target other than 1.0 means a dim is in effect and must be undone.
                  shouldFireEvent = Math.Abs(_normalizedTargetBrightness - 1.0) >= double.Epsilon;
                  this.LogDebug($"Norm.target brightness={_normalizedTargetBrightness}, was{(shouldFireEvent?"":" not")} changed.");
                  // Runs even when nothing is dimmed, so Reset also stops an animation started by
                  // an exclusion or display change.
                  bool animationCancelled = ResetAnimation();
                  if (!shouldFireEvent)
                  {
                      return false;
                  }
                  if (!animationCancelled) // if it was cancelled, it was a NormalizedTargetBrightness change, which inherently synchronized
                  {
                      Synchronize();
                  }
                  foreach (var screen in _dimmableScreens)
                  {
                      // Each screen goes straight back to its recorded level, with no fade.
                      screen.RestoreBrightness();
                  }
                  _normalizedTargetBrightness = 1.0;
                  screenCount = _dimmableScreens.Length;
                  displayDeviceCount = _dimmableScreens.Sum(screen => screen.DeviceInstancePaths.Count());
              }
              // Raised after the lock is released, so handlers run without holding it; the counts
              // were copied inside the lock.
              FireBrightnessChangeFinished(
                  BrightnessChangeCause.Reset, 
                  cancelled: false, 
                  normalizedTargetBrightness: 1.0, 
                  screenCount: screenCount, 
                  displayDeviceCount: displayDeviceCount);
  
              return true;
          }

          /// <summary>
          /// Raised once per target-change animation, from the animation task, or once per
          /// effective Reset, on the caller's thread.
          /// </summary>
          public event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;
          /// <summary>
          /// Raised once per screen per animation, from a parallel worker thread.
          /// </summary>
          public event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;

          /// <summary>
          /// Full-range fade durations; each animation scales them by the size of the change. Zero
          /// is allowed, and a negative value throws before the lock is taken.
          /// </summary>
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
          /// False when no animation exists or its task has been canceled or completed.
          /// </summary>
          public bool IsPending
          {
              get
              {
                  lock (_lock)
                  {
                      return _animation != null && !_animation.IsCanceled && !_animation.IsCompleted;
                  }
              }
          }
  
          /// <summary>
          /// Cancels the running animation and blocks the caller until its task returns, then
          /// disposes and clears both fields so the next NewAnimation starts clean. It returns true
          /// only when the task itself ended canceled, either through IsCanceled or through
          /// TaskCanceledException from GetResult. A task that ran to its end counts as not
          /// cancelled, and a faulted one is logged and also yields false. With no animation it
          /// returns false.
          /// </summary>
          private bool ResetAnimation()
          {
              this.LogDebug("reset animation");
              if (_animation == null)
              {
                  this.LogDebug("nothing to reset");
                  return false;
              }
  
              bool isCanceled;
              try
              {
                  this.LogDebug("Requesting cancellation");
                  _animationCancellationToken.Cancel();
                  // GetResult rethrows the task's own exception instead of wrapping it in
                  // AggregateException, which is why TaskCanceledException can be caught directly.
                  _animation.GetAwaiter().GetResult();
                  isCanceled = _animation.IsCanceled;
                  this.LogDebug("request completed");
              }
              catch (TaskCanceledException)
              {
                  isCanceled = true;
                  this.LogDebug("DimScreen was canceled and threw TaskCanceledException");
              }
              catch (Exception e)
              {
                  isCanceled = false;
                  this.LogError("DimScreen animation ended with an exception", e);
              }
              _animationCancellationToken.Dispose();
              _animationCancellationToken = null;
              _animation.Dispose();
              _animation = null;
              this.LogDebug("DimScreen animation successfully reset (canceled: " + isCanceled + ")");
              return isCanceled;
          }

          /// <summary>
          /// Every caller holds the lock, and the previous task is awaited before the fields are
          /// replaced, so at most one animation task exists at a time.
          /// </summary>
          private void NewAnimation(bool isNormalizedBrightnessChange)
          {
              this.LogDebug("new animation, will reset");
              ResetAnimation();
              this.LogDebug("new animation, reset completed");
              _animationCancellationToken = new CancellationTokenSource();
              // The token is also given to StartNew, so a task cancelled before it starts never
              // runs Animate. The context, screen array and exclusions are read when the task body
              // starts, not when it is queued.
              _animation = Task.Factory.StartNew(
                  () => Animate(CaptureAnimationContext(), _dimmableScreens, _excludedScreens, isNormalizedBrightnessChange),
                  _animationCancellationToken.Token);
              this.LogDebug("new animation done");
          }

          private AnimationContext CaptureAnimationContext()
          {
              // The start timestamp is taken once here, so every screen's fade measures elapsed
              // time from the same instant; the target is narrowed to float.
              return new AnimationContext(_animationCancellationToken.Token, _timeProvider, _timeProvider.Timestamp, (float)(_normalizedTargetBrightness));
          }

          /// <summary>
          /// Each screen fades on its own parallel worker. If the run was cancelled, every screen
          /// is then set straight to the target so none stays at an intermediate level. With no
          /// screens, both counts stay zero.
          /// </summary>
          private void Animate(AnimationContext context, IDimmableScreen[] dimmables, string[] excludedScreens, bool isNormalizedBrightnessChange)
          {
              this.LogDebug($"Dim animation brightness change begin, dimmables={dimmables.Length}");
              var brightnessChangeCancelled = false;
              int screenCount = 0;
              int displayDeviceCount = 0;
              if (dimmables.Length > 0)
              {
                  this.LogDebug("start animation");
                  var animationResult = Parallel.ForEach(dimmables, (d) => DoAnimateDimmableMonitor(
                      d, context, excludedScreens, Array.FindIndex(dimmables, i => i.DeviceName == d.DeviceName)));
                  this.LogDebug("animation done");
                  // A cancellation request counts even when every worker loop finished normally.
                  brightnessChangeCancelled = !animationResult.IsCompleted || context.CancellationToken.IsCancellationRequested;
                  this.LogDebug($"Animation result: {animationResult.IsCompleted}, IsCancellationRequested = {context.CancellationToken.IsCancellationRequested}");
                  if (brightnessChangeCancelled)
                  {
                      this.LogDebug($"animation is cancelled, set brightness directly to normalized target brightness: {context.NormalizedTargetBrightness}");
                      Parallel.ForEach(dimmables, d => d.SetBrightness(context.NormalizedTargetBrightness, context.CancellationToken));
                  }

                  screenCount = dimmables.Length;
                  displayDeviceCount += dimmables.Sum(screen => screen.DeviceInstancePaths.Count());
              }

              // Exclusion and display-change animations end silently; only target changes report
              // completion here.
              if (isNormalizedBrightnessChange)
              {
                  FireBrightnessChangeFinished(
                      BrightnessChangeCause.Animation, 
                      cancelled: brightnessChangeCancelled, 
                      normalizedTargetBrightness: context.NormalizedTargetBrightness, 
                      screenCount: screenCount, 
                      displayDeviceCount: displayDeviceCount);
              }
          }
  
          private void FireBrightnessChangeFinished(
              BrightnessChangeCause cause, bool cancelled, double normalizedTargetBrightness, 
              int screenCount, int displayDeviceCount)
          {
              this.LogDebug($"Dim {cause} brightness change completed. cancelled: " + $"{cancelled}, value: {normalizedTargetBrightness}, screenCount: {screenCount}, displayDeviceCount: {displayDeviceCount}");
              BrightnessChangeFinished?.Invoke(this, new BrightnessChangeEventArgs(cancelled, normalizedTargetBrightness, screenCount, displayDeviceCount, cause));
          }
  
          private void DoAnimateDimmableMonitor(IDimmableScreen dimmableScreen, AnimationContext context, string[] excludedScreens, int screenIndex)
          {
              // The start value is read from the screen at each run, so a new animation continues
              // from wherever the previous one stopped.
              double currentBrightness = dimmableScreen.GetCurrentBrightness();
              var fromBrightness = currentBrightness;
              // Excluded screens are driven to full brightness rather than left untouched.
              var toBrightness = excludedScreens.Contains(dimmableScreen.DeviceName) 
                  ? 1.0 
                  : context.NormalizedTargetBrightness;
              var screenId = dimmableScreen.IdForLogging;
              this.LogDebug("Dimming " + screenId + " brightness from: " +
                                 fromBrightness.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                 " to: " + toBrightness.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                 ", current: " + currentBrightness.ToString(System.Globalization.CultureInfo.InvariantCulture));
              // The duration is proportional to the distance travelled. Example: a fade-out of 0.6
              // s (6,000,000 ticks) from 1.0 to 0.3 gives a ratio of 0.7 and 4,200,000 ticks,
              // which is 0.42 s. An equal start and end gives zero, and counts as a fade-in.
              var changeRatio = Math.Abs(fromBrightness - toBrightness);
              var duration = toBrightness >= fromBrightness ? _fadeInDuration : _fadeOutDuration;
              var durationExtended = duration.Ticks * (changeRatio); // Extended duration for proportional change.
              var animatedBrightness = new AnimatedBrightness(context.CancellationToken, context.AnimationStart, context.TimeProvider, 
                  TimeSpan.FromTicks((int)durationExtended), fromBrightness, toBrightness);
              bool cancelled = false, hasFailed = false;
              // Each pass writes one interpolated value; the first exception ends the loop for
              // this screen only, while the other workers carry on.
              while (animatedBrightness.ShouldEvaluate)
              {
                  try
                  {
                      dimmableScreen.SetBrightness(animatedBrightness.ComputeValue(), context.CancellationToken);
                  }
                  catch (TaskCanceledException)
                  {
                      cancelled = true;
                      this.LogDebug("Cancelled dim for " + screenId);
                      break;
                  }
                  catch (System.Management.ManagementException) // WMI is not supported at all, bail out.
                  {
                      hasFailed = true;
                      this.LogError("PowerPresence - DimScreen function is not supported for current monitor");
                      break;
                  }
                  catch (Exception e)
                  {
                      hasFailed = true;
                      this.LogError("Dim failed due to unexpected exception for " + screenId, e);
                      break;
                  }
              }
              // Raised for failed screens too, and a failure alone is not reported as cancelled.
              BrightnessScreenChangeFinished?.Invoke(
                  this, 
                  new ScreenBrightnessChangeEventArgs(cancelled, context.NormalizedTargetBrightness, dimmableScreen, screenIndex));
              this.LogDebug($"Dim animation completed for {screenId}, cancelled: {cancelled}, failed: {hasFailed}");
          }
  
          /// <summary>
          /// Replaces the screen array under the lock. Any non-null previous array ends up
          /// disposed, either here or inside UpdateRestorePoint after its restore points are
          /// transferred.
          /// </summary>
          private void SetActiveDimmableMonitors(IDimmableScreen[] activeDimmableMonitors, bool synchronizeBrightness)
          {
              lock (_lock)
              {
                  var newScreenSet = NewScreenSet(activeDimmableMonitors);
  
                  var previousDimmables = _dimmableScreens;
                  // Assigned before SynchronizeBrightness, so the animation it starts drives the
                  // new screen objects.
                  _dimmableScreens = activeDimmableMonitors;
                  this.LogDebug($"Active dimmable monitors updated to count: {activeDimmableMonitors.Length}, sync = {synchronizeBrightness}");

                  // Restore points are carried over only when the set of screens actually differs;
                  // otherwise the old objects are only disposed.
                  if (synchronizeBrightness && newScreenSet)
                  {
                      SynchronizeBrightness(previousDimmables, _dimmableScreens);
                  }
                  else if (previousDimmables != null)
                  {
                      ResetAnimation();
                      foreach (var screenToDispose in previousDimmables)
                      {
                          screenToDispose.Dispose();
                      }
                  }
                  this.LogDebug("active dimmable monitors done");
              }
          }
  
          /// <summary>
          /// Sets are compared by IdForLogging. Example: old [A, B] and new [A, C] give true at B,
          /// while the same ids in another order give false.
          /// </summary>
          private bool NewScreenSet(IDimmableScreen[] activeDimmableMonitors)
          {
              if ((_dimmableScreens == null) || (activeDimmableMonitors.Length != _dimmableScreens.Length))
              {
                  return true;
              }
              foreach (var screen in _dimmableScreens)
              {
                  if (activeDimmableMonitors.All(v => v.IdForLogging != screen.IdForLogging))
                  {
                      return true;
                  }
              }
              return false;
          }
  
          /// <summary>
          /// Transfers or records restore points for the new screens, then starts a silent
          /// animation that applies the current target and exclusions to them.
          /// </summary>
          private void SynchronizeBrightness(IDimmableScreen[] previousDimmables, IDimmableScreen[] newDimmables)
          {
              this.LogDebug($"sync brightness, prev dimmables {(previousDimmables==null?"null":"ok")} count = {previousDimmables?.Length??0}");
              if (null != previousDimmables)
              {
                  UpdateRestorePoint(previousDimmables, newDimmables);
              }
              else
              {
                  // With no previous screens, restore points are recorded only while undimmed.
                  CreateRestorePoint();
              }
              this.LogDebug("sync brightness part two");
              NewAnimation(false);
              this.LogDebug("sync brightness done");
          }
  
          private void OnDisplaySettingsChanged(object sender, EventArgs e)
          {
              // A display change may carry restore points over and re-apply the dim to the rebuilt
              // screen objects.
              SetActiveDimmableMonitors(CreateDimmableMonitors(), true);
          }
  
          private IDimmableScreen[] CreateDimmableMonitors()
          {
              var list = new List<IDimmableScreen>();
              var screens = _screenManager.Current.Screens.ToArray();
              for(int i = 0; i < screens.Length; ++i)
              {
                  // Each ScreenInformation is passed by reference to its array element; one screen
                  // object is created per screen, in the manager's order.
                  list.Add(_dimmableScreenFactory.Create(ref screens[i]));
              }
              return list.ToArray();
          }

          /// <summary>
          /// Screens are matched by DeviceName. A matched new screen takes the old object's restore
          /// state along with whether a dim is in effect, and an unmatched one records its current
          /// level. The old objects are disposed only after every new screen is served and any
          /// running animation has stopped.
          /// </summary>
          private void UpdateRestorePoint(IDimmableScreen[] previousDimmables, IDimmableScreen[] newDimmables)
          {
              this.LogDebug("Updating restore points prev=[" + 
                  string.Join(",", previousDimmables.Select(d => d.IdForLogging)) + "] - new=[" + 
                  string.Join(",", newDimmables.Select(d => d.IdForLogging)) + "]");
              foreach (var screenToUpdate in newDimmables)
              {
                  var sourceScreen = FindCorrespondingDimmable(screenToUpdate, previousDimmables);
                  if (sourceScreen != null)
                  {
                      screenToUpdate.UpdateRestorePoint(sourceScreen, (_normalizedTargetBrightness < 1.0));
                  }
                  else
                  {
                      screenToUpdate.CreateRestorePoint();
                  }
              }

              ResetAnimation();
              foreach (var screenToDispose in previousDimmables)
              {
                  screenToDispose.Dispose();
              }
          }

          private IDimmableScreen FindCorrespondingDimmable(IDimmableScreen dimmable, IDimmableScreen[] previousDimmables)
          {
              // Returns the first previous screen with the same device name, or null when there is
              // none.
              return previousDimmables.Where(p => p.DeviceName == dimmable.DeviceName).FirstOrDefault();
          }
      }

      /// <summary>
      /// Per-screen completion data; ScreenIndex is the screen's position in the animated array.
      /// </summary>
      public sealed class ScreenBrightnessChangeEventArgs : EventArgs
      {
          public ScreenBrightnessChangeEventArgs(bool cancelled, double normalizedTargetBrightness, IDimmableScreen screen, int screenIndex)
          {
              Cancelled = cancelled;
              NormalizedTargetBrightness = normalizedTargetBrightness;
              ScreenTarget = screen;
              ScreenIndex = screenIndex;
          }

          public bool Cancelled { get; }
          public double NormalizedTargetBrightness { get; }
          public IDimmableScreen ScreenTarget { get; }
          public int ScreenIndex { get; }
      }

      /// <summary>
      /// Summary of one target-change animation or reset; Cause tells which, and both counts are
      /// zero when there were no screens.
      /// </summary>
      public sealed class BrightnessChangeEventArgs : EventArgs
      {
          public BrightnessChangeEventArgs(
              bool cancelled, 
              double normalizedTargetBrightness, 
              int screenCount, 
              int displayDeviceCount,
              BrightnessChangeCause cause)
          {
              Cancelled = cancelled;
              ScreenCount = screenCount;
              DisplayDeviceCount = displayDeviceCount;
              NormalizedTargetBrightness = normalizedTargetBrightness;
              Cause = cause;
          }

          public bool Cancelled { get; }
          public double NormalizedTargetBrightness { get; }
          public int ScreenCount { get; }
          public int DisplayDeviceCount { get; }
          public BrightnessChangeCause Cause { get; }
      }
  }
