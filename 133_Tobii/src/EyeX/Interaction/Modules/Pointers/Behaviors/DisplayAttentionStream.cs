/*
 * Publishes display attention changes by driving a DisplayAttentionModel from head pose streams
 * and screen configuration events. The first subscriber starts the stream: the model is reset,
 * loaded with the current screens, and hooked to head position and rotation. Removing the last
 * subscriber unhooks the handlers and resets the model. Each head sample is stored and evaluated
 * as one step with _modelLock, and an event is raised only when the model reports a change.
 * GetDisplayAttentionDataFromPoint works apart from the model, deriving attention from a screen
 * point.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public class DisplayAttentionChangeEvent : EventArgs
    {
        public DisplayAttentionChangeEvent(DisplayAttentionData data)
        {
            Data = data;
        }

        public DisplayAttentionData Data { get; }
    }

    public class DisplayAttentionStream : IDisplayAttentionStream, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose, so later calls return without calling Stop again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The custom accessors route through AddSubscriber and RemoveSubscriber, so the number of
        /// handlers decides whether the stream is running.
        /// </summary>
        public event EventHandler<DisplayAttentionChangeEvent> DisplayAttentionChanged
        {
            add
            {
                AddSubscriber(value);
            }
            remove
            {
                RemoveSubscriber(value);
            }
        }

        private event EventHandler<DisplayAttentionChangeEvent> DisplayAttentionChangedInternal;

        private readonly object _streamLock = new object();
        /// <summary>
        /// _streamLock guards subscription and disposal. _modelLock guards the model against
        /// concurrent head callbacks and screen updates.
        /// </summary>
        private readonly object _modelLock = new object();

        private readonly DisplayAttentionModel _model;
        private readonly IHeadPoseAggregator _headPoseAggregator;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly ITimeProvider _timeProvider;

        public DisplayAttentionStream(
            IHeadPoseAggregator headPoseAggregator,
            IEyeTrackingScreenProvider eyeTrackingScreenProvider,
            ITimeProvider timeProvider,
            IDirectionAlgorithmFactory directionAlgorithmFactory)
        {
            // A null dependency throws NullReferenceException. directionAlgorithmFactory is not
            // checked here; the model constructor calls it directly.
            _headPoseAggregator = headPoseAggregator ?? throw new NullReferenceException("headPoseAggregator");
            _timeProvider = timeProvider ?? throw new NullReferenceException("timeProvider");
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider ?? throw new NullReferenceException("eyeTrackingScreenProvider");

            _model = new DisplayAttentionModel(timeProvider, directionAlgorithmFactory);
        }

        public void Dispose()
        {
            lock (_streamLock)
            {
                if (_disposed)
                {
                    return;
                }
                Stop();
                _disposed = true;
            }
        }

        /// <summary>
        /// Reads the screen configuration at call time and needs no subscribers or head data.
        /// </summary>
        public DisplayAttentionData GetDisplayAttentionDataFromPoint(Vector2 screenPoint)
        {
            ScreenInformation screenInformation = new ScreenInformation();
            var attentionDirection = HeadDirection.Invalid;
            var currentScreenConfiguration = _eyeTrackingScreenProvider.Current;
            var trackedScreen = _eyeTrackingScreenProvider.TrackedScreen();
            var trackedScreenRect = trackedScreen.DeviceBounds;
            // Make sure we are not looking at an unknown track box.
            if (trackedScreenRect.Equals(new Rectangle()) == false)
            {
                var viewedScreenIndex = currentScreenConfiguration.TryGetScreenIndexFromPoint(screenPoint);
                // A negative index means the point lies on no known screen, so the direction stays
                // Invalid.
                if (viewedScreenIndex >= 0)
                {
                    screenInformation = currentScreenConfiguration.Screens[viewedScreenIndex];
                    // Resolve the direction of the tracked screen relative to the viewed screen.
                    // Only support primary and secondary left and right screens for now.
                    var trackedScreenCenter = trackedScreen.DeviceBounds.Center;
                    var viewedScreenCenter = screenInformation.DeviceBounds.Center;
                    // Only center X values are compared. Example: tracked screen centered at X 960
                    // and viewed screen at X 2880 gives Right. A screen stacked directly above
                    // with the same center X gives Center.
                    if (viewedScreenCenter.X > trackedScreenCenter.X)
                    {
                        attentionDirection = HeadDirection.Right;
                    }
                    else if (viewedScreenCenter.X < trackedScreenCenter.X)
                    {
                        attentionDirection = HeadDirection.Left;
                    }
                    else
                    {
                        attentionDirection = HeadDirection.Center;
                    }
                }
            }

            // Anything unresolved returns the same timestamp-only data the model uses when
            // attention is lost.
            if (attentionDirection != HeadDirection.Invalid)
            {
                return new DisplayAttentionData(attentionDirection, screenInformation, trackedScreen, _timeProvider.Timestamp);
            }

            return new DisplayAttentionData(_timeProvider.Timestamp);
        }

        private void AddSubscriber(EventHandler<DisplayAttentionChangeEvent> handler)
        {
            lock (_streamLock)
            {
                DisplayAttentionChangedInternal += handler;
                var invocationList = DisplayAttentionChangedInternal?.GetInvocationList();
                // Start runs only on the move to exactly one handler. Adding A then B starts once,
                // and adding the same handler twice also starts once.
                if (invocationList != null && invocationList.Length == 1)
                {
                    Start();
                }
            }
        }

        private void RemoveSubscriber(EventHandler<DisplayAttentionChangeEvent> handler)
        {
            lock (_streamLock)
            {
                DisplayAttentionChangedInternal -= handler;
                var invocationList = DisplayAttentionChangedInternal?.GetInvocationList();
                // Stop also runs when removing a handler leaves no handlers, including when that
                // handler was never added.
                if (invocationList == null || invocationList.Length == 0)
                {
                    Stop();
                }
            }
        }

        /// <summary>
        /// Reset must come before UpdateScreens, because Reset clears the model's screens. Head
        /// handlers are attached last, so the first sample already sees the screen list.
        /// </summary>
        private void Start()
        {
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += OnDisplaySettingsChanged;
            _model.Reset();
            UpdateScreens(_eyeTrackingScreenProvider.Current);
            _headPoseAggregator.HeadRotation += OnLowFreqHeadRotation;
            _headPoseAggregator.HeadPosition += OnLowFreqHeadPosition;
        }

        private void Stop()
        {
            // Head handlers are detached before the reset, so no new samples are delivered while
            // the model is being cleared.
            _headPoseAggregator.HeadPosition -= OnLowFreqHeadPosition;
            _headPoseAggregator.HeadRotation -= OnLowFreqHeadRotation;
            lock (_modelLock)
            {
                _model.Reset();
            }
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= OnDisplaySettingsChanged;
        }

        private void OnLowFreqHeadPosition(object sender, AggregatedHeadPosition headPositionData)
        {
            // Passes _modelLock with a step that stores the sample and then evaluates, so any
            // change event is raised from inside that step.
            Concurrent.SingleThreadInvoke(_modelLock, () =>
            {
                _model.AddHeadPosition(headPositionData);
                Evaluate();
            });
        }

        private void OnLowFreqHeadRotation(object sender, AggregatedHeadRotation headRotationData)
        {
            Concurrent.SingleThreadInvoke(_modelLock, () =>
            {
                _model.AddHeadRotation(headRotationData);
                Evaluate();
            });
        }

        private void Evaluate()
        {
            if (_model.Update())
            {
                // The event carries the Data read right after Update and is raised on the thread
                // handling the head sample.
                DisplayAttentionChangedInternal?.Invoke(this, new DisplayAttentionChangeEvent(_model.Data));
            }
        }

        private void UpdateScreens(IScreenAndDisplayConfiguration current)
        {
            var screens = current.Screens;
            var trackedScreenIndex = _eyeTrackingScreenProvider.TrackedScreenIndex;
            // An error is logged only when screens exist but the tracked one is missing. The debug
            // message is logged whenever the index is negative.
            if (trackedScreenIndex < 0)
            {
                if (screens.Count > 0)
                {
                    this.LogError("Tracked screen could not be found among enumerated screens");
                }
                this.LogDebug("No screens available on the system");
            }

            lock (_modelLock)
            {
                if (trackedScreenIndex < 0)
                {
                    // An empty array with NoScreen passes SetScreens' range check, because -1 is
                    // below zero.
                    _model.SetScreens(new ScreenInformation[0], DisplayAttentionModel.NoScreen);
                }
                else
                {
                    // SetScreens receives the screens as an array and throws if the tracked index
                    // is not below their count.
                    _model.SetScreens(screens.ToArray<ScreenInformation>(), trackedScreenIndex);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Validated in functions that attach to this.")]
        private void OnDisplaySettingsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs e)
        {
            // Screens are taken from the event argument rather than re-read from the provider.
            UpdateScreens(e.Current);
        }
    }
}
