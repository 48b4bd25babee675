/*
 * Stands in for an eye-tracking host by turning the mouse cursor into gaze samples. One second
 * after construction, sampling starts on a 30 ms timer. Each tick reads the cursor (or a pinned
 * copy of it), converts the pixel point to millimetres through an ISpaceChanger resolved from the
 * container, and raises EyeData with identical data for both eyes. A state signal toggles pinning,
 * and a display-settings change drops the cached space changer so that the next sample resolves it
 * again. The rest of the host interface returns fixed answers: always tracking, always running,
 * gaze confirmed and head pose denied. Mode, stream, frame-rate and tracked-eye calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Config;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Core
{
    public sealed class MouseEyeTrackerEmulator : IEyeTrackingHost, IPinnableGazePointProvider
    {
        private Random _random = new Random();

        private readonly IMonitorInfoProvider _monitorInfoProvider;

        private const bool ContinuousStream = true;
        /// <summary>
        /// Guards _spaceChanger, which the display-settings handler clears on one thread while the
        /// sampling pipeline reads it on another.
        /// </summary>
        private readonly object _spaceChangerLock = new object();
        private ISpaceChanger _spaceChanger;
        /// <summary>
        /// Null while pinning is off, and also after pinning is switched on until the next sample
        /// captures the cursor position.
        /// </summary>
        private Vector2? _pinnedGazePointPosition;
        private bool _isGazePointPinned;
        private ITimestamper _timeStamper;
        private IStateManager _stateManager;
        /// <summary>
        /// Receives the timer subscription once the delayed pool work item assigns it. If Dispose
        /// runs before that assignment, the subscription assigned later is disposed at once, so
        /// sampling also stops when the emulator is disposed within the first second.
        /// </summary>
        private readonly SingleAssignmentDisposable _subscription = new SingleAssignmentDisposable();


        public MouseEyeTrackerEmulator(IMonitorInfoProvider monitorInfoProvider, ITimestamper timeStamper, IStateManager stateManager)
        {
            _timeStamper = timeStamper;
            _stateManager = stateManager;
            _monitorInfoProvider = monitorInfoProvider;

            // Clearing the cached space changer, instead of rebuilding it here, leaves the new
            // instance to be resolved by EnsureSpaceChanger at the next sample.
            monitorInfoProvider.DisplaySettingsChanged += (a, b) =>
            {
                lock (_spaceChangerLock)
                {
                    _spaceChanger = null;
                }
            };

            stateManager.CreateSimpleStateChangedNotifier<object>("signal.internal.mouseEmulator.toggleStickyGazePoint", (o) =>
            {
                ToggleGazePointPin();
            });

            // Sampling starts on a pool thread after a one-second pause, so the constructor
            // returns without waiting. Samples are then raised on the timer's threads, not on the
            // constructing thread.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(1000);
                // Each tick is wrapped into a one-element sequence and flattened again, so exactly
                // one sample flows per tick. The tick count itself is discarded and replaced by
                // the cursor position.
                _subscription.Disposable = Observable.Interval(TimeSpan.FromMilliseconds(30))
                    .Select(p => Enumerable.Repeat(p, 1))
                    .SelectMany(p => p)
                    .Select(x =>
                    {
                        return GetCursorPosition();
                    })
                    .Select(p => FakeEyeDataFromMouseEventArgs(new Vector2(p.X, p.Y), _timeStamper.GetTimestampMs()))
                    .Subscribe(eyeData =>

                               EyeData.Raise(this, new EyeDataEventArgs(eyeData))
                    );
            });

            // Gaze is confirmed and enabled, head pose is denied and disabled. The event is raised
            // only once, here during construction.
            Capabilities = new List<Capability>
            {
                new Capability { Id = StreamTypeBits.Gaze,
                                 Availability = Tobii.Interaction.Framework.Availability.Confirmed, 
                                 Enabled = true},
                new Capability { Id = StreamTypeBits.HeadPose, 
                                 Availability = Tobii.Interaction.Framework.Availability.Denied, 
                                 Enabled = false}
            };
            CapabilitiesChanged.Raise(this, Capabilities);
        }

        private void OnToggleGazePointPin(object obj)
        {
            ToggleGazePointPin();
        }


        /// <summary>
        /// Flips pinning and forgets any stored point. Turning pinning on therefore captures a
        /// fresh cursor position at the next sample, and turning it off returns to live positions.
        /// </summary>
        public void ToggleGazePointPin()
        {
            _isGazePointPinned = !_isGazePointPinned;
            _pinnedGazePointPosition = null;
        }

        /// <summary>
        /// Example: pinning is switched on while the cursor is at (800, 600). The next tick stores
        /// that point, and every later sample reports (800, 600) however the mouse moves, until
        /// pinning is toggled off.
        /// </summary>
        private Vector2 GetCursorPosition()
        {
            var cursorPosition = MouseCursorUtils.GetPhysicalCursorPosition();
            var realPosition = new Vector2(cursorPosition.X, cursorPosition.Y);

            if (!_isGazePointPinned)
            {
                return realPosition;
            }
            else
            {
                if (_pinnedGazePointPosition == null)
                {
                    _pinnedGazePointPosition = realPosition;
                }
                return (Vector2) _pinnedGazePointPosition;
            }
        }

        /// <summary>
        /// Converts a pixel position to millimetres and builds a sample in which both eyes share
        /// one EyeInfo. That EyeInfo has a gaze point with z = 0 and zero for all its other
        /// vectors. The space changer is copied out under the lock, so the conversion uses a
        /// reference that the display handler cannot set to null partway through.
        /// </summary>
        private EyeInfoData FakeEyeDataFromMouseEventArgs(Vector2 position, double timestamp)
        {
            ISpaceChanger spaceChanger;
            lock (_spaceChangerLock)
            {
                EnsureSpaceChanger();
                spaceChanger = _spaceChanger;
            }

            var gazeMmPosition = spaceChanger.ToMmSpace(new Vector2(position.X, position.Y));

            var gazePoint = new Vector3(gazeMmPosition, 0.0);

            var eyeInfo = new EyeInfo(new Vector2(), gazePoint, new Vector3(), new Vector3());

            return new EyeInfoData(eyeInfo, eyeInfo, EyeConfiguration.Both, EyeConfiguration.Both,
                EyeConfiguration.Both, timestamp);
        }

        /// <summary>
        /// The lock is re-entrant, so calling this while FakeEyeDataFromMouseEventArgs already
        /// holds it does not deadlock. The 250 ms pause happens while the lock is held. As a
        /// result, the first sample after each display change is delayed by at least that long, and
        /// any other code waiting for the lock waits too.
        /// </summary>
        private void EnsureSpaceChanger()
        {
            lock (_spaceChangerLock)
            {
                if (_spaceChanger == null)
                {
                    Thread.Sleep(250);
                    _spaceChanger = Composition.ResolveInstance<ISpaceChanger>();
                }
            }
        }

        public event EventHandler<EyeDataEventArgs> EyeData;
        public event EventHandler<EyeTrackingHostStateChangedEventArgs> StateChanged;
        public event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;
        public event EventHandler<HeadDataEventArgs> HeadPoseData;
        public event EventHandler<RawPresenceDataEventArgs> RawPresenceData;
        public event EventHandler<ConfigApplicationExitEventArgs> ApplicationExit;
        public event EventHandler<EyeTrackerInfo> EyeTrackerInfoChanged;
        public event EventHandler<Common.Events.GenericEventArgs<ConfigurationStatus>> ConfigurationStatusChanged;
        public bool Configuring
        {
            get; 
            set;
        }

        public event Action TrackingSpaceChanged;
        public event EventHandler<TrackerErrorEventArgs> TrackerError;
        /// <summary>
        /// Reports Tracking whatever Start or Stop has done; only the StateChanged events reflect
        /// those calls.
        /// </summary>
        public EyeTrackingHostState State { get { return EyeTrackingHostState.Tracking; } }
        public ConfigurationStatus ConfigurationStatus => ConfigurationStatus.Idle;
        
        public EyeTrackerInfo EyeTrackerInfo
        {
            get
            {
                return default(EyeTrackerInfo);
            }
        }

        public IEnumerable<Capability> Capabilities { get; private set; }
        public Uri Uri { get { return null; } }
        public void Start()
        {
            RaiseStateChanged(EyeTrackingHostState.Tracking);
        }

        public void Start(ITrackerComponent component, IEyeTrackingEngineFactory eyeTrackingEngineFactory)
        {
            Start();
        }

        public void Stop()
        {
            RaiseStateChanged(EyeTrackingHostState.Idle);
        }

        public void Restart(ITrackerComponent component)
        {
        }

        /// <summary>
        /// Always true, so wake-on-gaze requests from the engine get through its running check to
        /// ActivateMode and DeactivateMode, which do nothing here.
        /// </summary>
        public bool IsRunning()
        {
            return true;
        }

        public void EnableEyeTracking()
        {
            RaiseStateChanged(EyeTrackingHostState.Tracking);
        }

        public void DisableStream(StreamTypeBits streamType)
        {
        }

        public void ActivateMode(DeviceMode deviceModemode)
        {
        }

        public void DeactivateMode(DeviceMode deviceMode)
        {
        }

        public void SetFrameRate(int frameRate)
        {
        }

        public void SetTrackedEyes(TrackedEyes trackedEyes)
        {
        }

        public void DisableEyeTracking()
        {

        }

        public void EnableStream(StreamTypeBits streamType)
        {

        }

        public void Dispose()
        {
            _subscription.Dispose();
        }

        /// <summary>
        /// Copies the handler into a local so that an unsubscribe on another thread, between the
        /// null check and the call, cannot lead to invoking null.
        /// </summary>
        private void RaiseStateChanged(EyeTrackingHostState state)
        {
            var handler = StateChanged;
            if(handler != null)
            {
                handler(this, new EyeTrackingHostStateChangedEventArgs(state));
            }
        }

        /// <summary>
        /// Searches for the monitor whose bounds contain the fixed point (1, 1). In a terminal
        /// server session it uses the Windows Forms screen list; otherwise it uses the monitor info
        /// provider's pixel bounds. The first match wins. An exception is logged and, like finding
        /// no match, gives Rectangle.Empty and false.
        /// </summary>
        public bool TryGetScreenBounds(out Rectangle screenBounds)
        {
            Vector2 position = new Vector2(1,1);
            try
            {
                if (System.Windows.Forms.SystemInformation.TerminalServerSession)
                {
                    foreach (var screen in System.Windows.Forms.Screen.AllScreens)
                    {
                        screenBounds = new Rectangle(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
                        if (screenBounds.Contains(position))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    foreach (var dd in _monitorInfoProvider.GetAvailableDisplayDevices())
                    {
                        foreach (var monitor in _monitorInfoProvider.GetAvailableMonitors(dd))
                        {
                            screenBounds = _monitorInfoProvider.GetScreenBoundsPixels(monitor);                         
                            if (screenBounds.Contains(position))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.LogError("Unable to get scren bounds", e);
            }
            screenBounds = Rectangle.Empty;
            this.LogError("Could not find monitor for current mouse position", null);    
            return false;
        }

        /// <summary>
        /// Uses the same search as TryGetScreenBounds but returns the matching monitor's size hint.
        /// Terminal server sessions get a fixed 500 x 300 with no lookup. An exception or no match
        /// gives Size.Empty and false; only the exception is logged.
        /// </summary>
        public bool TryGetDisplaySize(out Size displaySize)
        {
            Vector2 position = new Vector2(1, 1);
            try
            {
                if (System.Windows.Forms.SystemInformation.TerminalServerSession)
                {
                    displaySize = new Size(500,300);
                    return true;
                }
                else
                {
                    foreach (var dd in _monitorInfoProvider.GetAvailableDisplayDevices())
                    {
                        foreach (var monitor in _monitorInfoProvider.GetAvailableMonitors(dd))
                        {
                            if (_monitorInfoProvider.GetScreenBoundsPixels(monitor).Contains(position))
                            {
                                displaySize = _monitorInfoProvider.GetMonitorSizeHint(monitor);
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.LogError("Unable to get display size", e);
            }
            displaySize = Size.Empty;
            return false;
        }
    }
}
