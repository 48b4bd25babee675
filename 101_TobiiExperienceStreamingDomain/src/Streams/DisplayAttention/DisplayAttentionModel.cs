using JetBrains.Annotations;
using System.Linq;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    /// <summary>
    /// Turns head position and rotation into a head direction and, through the mapper, into the
    /// screen the user attends to.
    /// </summary>
    internal class DisplayAttentionModel : IDisplayAttentionModel
    {
        public const int NoScreen = -1;
        private readonly IDirectionAlgorithm _directionAlgorithm;
        private readonly DisplayAttentionSettings _settings;

        private DisplayAttentionMapper _mapper;
        
        private MonotonicTimestamp _lastHeadPositionTimestamp;
        private MonotonicTimestamp _lastHeadRotationTimestamp;
        private MonotonicTimestamp _lastSuccessfulEvaluationTimestamp;

        private HeadPositionData _lastHeadPosition;
        private HeadRotationData _lastHeadRotation;
        
        private ScreenInformation[] _screens;
        private int _trackedScreenIndex = NoScreen;
        private int _attentionScreenIndex = NoScreen;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">DisplayAttentionSettings instance</param>
        /// <param name="timeProvider">Alternative time provider</param>
        /// <param name="directionAlgorithmFactory">Algorithm instance to use</param>
        public DisplayAttentionModel(DisplayAttentionSettings settings,
            [NotNull] ITimeProvider timeProvider,
            [NotNull] IDirectionAlgorithmFactory directionAlgorithmFactory)
        {
            TimeProvider = timeProvider ?? throw new System.NullReferenceException(nameof(timeProvider));
            _settings = settings;
            _directionAlgorithm = directionAlgorithmFactory.Create(_settings);
            _screens = new ScreenInformation[0];
            Reset();
        }

        /// <summary>
        /// Notifies the model that the list of available screens has changed.
        /// </summary>
        /// <param name="screens">The new set of screens</param>
        public void SetScreens(ScreenInformation[] screens, DisplayId trackedScreenId)
        {
            // The tracked screen is the first screen with a display device whose instance id
            // matches, ignoring case; a null or invalid id gives NoScreen.
            int idx = trackedScreenId == null || !trackedScreenId.IsValid ? NoScreen : screens.IndexOfFirst(s => s.DisplayDevices.Any(d => d.DeviceInstanceId.Equals(
                trackedScreenId.MonitorInstanceId, System.StringComparison.OrdinalIgnoreCase)));

            // Without a tracked screen the list is emptied, yet the mapper still gets the full
            // list and returns NoScreen for every direction. The index is set last: head samples
            // are evaluated on another thread, and a tracked index must not be seen before the
            // screens and mapper it refers to.
            _mapper = new DisplayAttentionMapper(screens, idx);
            _screens = idx == NoScreen ? new ScreenInformation[0] : screens;
            _trackedScreenIndex = idx;
        }

        public ITimeProvider TimeProvider { get; }

        /// <summary>
        /// Gets the <see cref="DisplayAttentionData"/> instance with the latest detected state.
        /// </summary>
        public DisplayAttentionData Data { get; private set; }

        /// <summary>
        /// Pass a new position to the model.
        /// Should be called every time a new position arrives in combination with <see cref="Update"/>.
        /// </summary>
        public void AddHeadPosition(HeadPositionData position)
        {
            _lastHeadPositionTimestamp = TimeProvider.Timestamp;
            _lastHeadPosition = position;
        }

        /// <summary>
        /// <see cref="AddHeadPosition"/>
        /// </summary>
        public void AddHeadRotation(HeadRotationData rotation)
        {
            _lastHeadRotationTimestamp = TimeProvider.Timestamp;
            _lastHeadRotation = rotation;
        }

        /// <summary>
        /// Resets all models members and goes back to default state.
        /// </summary>
        public void Reset()
        {
            MonotonicTimestamp currentTime = TimeProvider.Timestamp;

            // Timestamps are set first; ResetData then replaces Data with the off-screen default.
            ResetTimestamps(currentTime);
            ResetData(currentTime);
            ResetScreens();
        }

        /// <summary>
        /// Should be called every frame after any positional data has been added to the model.
        /// </summary>
        /// <returns>
        /// TRUE if the evaluation resulted in a data change (<see cref="Data"/> property can be accessed)
        /// or FALSE if no data change occured.
        /// </returns>
        public bool Update()
        {
            MonotonicTimestamp currentTime = TimeProvider.Timestamp;

            // Initial check, if we don't have a tracked screen we're off-screen.
            if (_trackedScreenIndex == NoScreen)
            {
                // If already off-screen, just wait for something to happen.
                if (Data.AttentionScreen.HasValue)
                {
                    // Leaving the tracked screen drops any attention screen at once, without
                    // waiting for the timeout.
                    return ChangeToInvalidData();
                }
                return CheckTimeout(currentTime);
            }

            // Invalid or stale input does not change state immediately; only the timeout can clear
            // the attention screen.
            if (!_directionAlgorithm.IsValidInput(_lastHeadPosition, _lastHeadRotation))
            {
                return CheckTimeout(currentTime);
            }

            if (!IsLastPositionRecent(currentTime) ||
                !IsLastRotationRecent(currentTime))
            {
                return CheckTimeout(currentTime);
            }

            HeadDirection curState = Data.HeadDirection;
            // The current direction is passed in so the algorithm can apply hysteresis around the
            // present state.
            HeadDirectionResult result = _directionAlgorithm.ComputeDirection(
                curState, _lastHeadPosition.Position, _lastHeadRotation.Rotation,
                GetTrackedScreenPhysicalDimensions(ref _screens[_trackedScreenIndex]));
            
            // Detect if attention screen hasn't changed
            if (curState == result.PrimaryHeadDirection.ToHorizontalDirection())
            {
                // Every successful evaluation, changed or not, pushes back the timeout.
                _lastSuccessfulEvaluationTimestamp = currentTime;
                return false;
            }

            // State changed -> find the according screen
            int screenIndex = _mapper.Map(result.PrimaryHeadDirection.ToHorizontalDirection());

            // Detect if the mapped screen is already the attention screen
            if (_attentionScreenIndex == screenIndex)
            {
                _lastSuccessfulEvaluationTimestamp = currentTime;
                return false;
            }

            // New attentionscreen found
            _attentionScreenIndex = screenIndex;
	    ScreenInformation ? screen = null;
	    if ( _attentionScreenIndex != NoScreen )
	    {
	            screen = _screens[_attentionScreenIndex];
	    }
	    
            _lastSuccessfulEvaluationTimestamp = currentTime;
            Data = new DisplayAttentionData(result.PrimaryHeadDirection.ToHorizontalDirection(), screen,
                _screens[_trackedScreenIndex], currentTime);
            return true;
        }

        private bool CheckTimeout(MonotonicTimestamp now)
        {
            // Clears attention only after Timeout, 3000 ms by default, with no successful
            // evaluation and only if a screen is currently attended.
            if (now - _lastSuccessfulEvaluationTimestamp >= _settings.Timeout)
            {
                if (Data.AttentionScreen.HasValue)
                {
                    this.LogDebug($"Timed out due to no successful evaluation");
                    _attentionScreenIndex = NoScreen;
                    return ChangeData(new DisplayAttentionData(TimeProvider.Timestamp));
                }
            }
            return false;
        }

        private bool ChangeToInvalidData()
        {
            _attentionScreenIndex = NoScreen;
            // Resets the index even when Data is already off-screen, but reports a change only
            // when it was not.
            return Data.AttentionScreen.HasValue && ChangeData(new DisplayAttentionData(TimeProvider.Timestamp));
        }

        private bool ChangeData(DisplayAttentionData data)
        {
            Data = data;
            this.LogDebug($"Attention changed to {Data}");
            return true;
        }

        private void ResetTimestamps(MonotonicTimestamp now)
        {
            // Back-dating by IsRecentThreshold makes the initial samples count as just at the
            // limit, not fresher.
            MonotonicTimestamp ts = now - _settings.IsRecentThreshold;
            _lastHeadPositionTimestamp = ts;
            _lastHeadRotationTimestamp = ts;
            _lastSuccessfulEvaluationTimestamp = ts;
        }

        private void ResetData(MonotonicTimestamp now)
        {
            Data = new DisplayAttentionData(now);
            _lastHeadPosition = null;
            _lastHeadRotation = null;
            _attentionScreenIndex = NoScreen;
        }

        private void ResetScreens()
        {
            _screens = new ScreenInformation[0];
            _trackedScreenIndex = NoScreen;
        }

        private bool IsRecentTimestamp(MonotonicTimestamp currentTime, MonotonicTimestamp timestamp)
        {
            // Inclusive, so a sample exactly 800 ms old with defaults is still recent.
            return (currentTime - timestamp) <= _settings.IsRecentThreshold;
        }
        private bool IsLastPositionRecent(MonotonicTimestamp currentTime)
        {
            return IsRecentTimestamp(currentTime, _lastHeadPositionTimestamp);
        }

        private bool IsLastRotationRecent(MonotonicTimestamp currentTime)
        {
            return IsRecentTimestamp(currentTime, _lastHeadRotationTimestamp);
        }

        private Size GetTrackedScreenPhysicalDimensions(ref ScreenInformation trackedScreen)
        {
            var screenPhysSize = trackedScreen.PhysicalDimensions;
            if (screenPhysSize.IsEmpty)
            {
                this.LogWarning("Display physical dimension not available, using hard-coded default");
                // Falls back to a 27-inch 16:9 estimate when the screen reports no physical size.
                screenPhysSize = EstimatePhysicalSizeFromDisplayCapabilities(displayIsIntegratedInDevice: false, 16.0 / 9.0);
            }
            return screenPhysSize;
        }
        public static Size EstimatePhysicalSizeFromDisplayCapabilities(bool displayIsIntegratedInDevice, double nativeVideoModeAspectRatio)
        {
            // 27 inches gives 685.8 mm; for 16:9 the width is about 597.7 mm and height about
            // 336.2 mm.
            double physicalDiagonalMillis = (displayIsIntegratedInDevice ? 15 : 27) * 25.4;
            // A zero or negative ratio would divide by zero or give no meaningful size, so an
            // empty size is returned.
            if (nativeVideoModeAspectRatio <= 0)
            {
                return Size.Empty;
            }
            double widthSquared = (physicalDiagonalMillis * physicalDiagonalMillis) / (1 + (1 / (nativeVideoModeAspectRatio * nativeVideoModeAspectRatio)));
            double width = System.Math.Sqrt(widthSquared);
            double height = width / nativeVideoModeAspectRatio;
            return new Size(width, height);

            // For a given 16:9 screen (aspect ratio = 1.777) with physical width W and height H
            // 1) We know the widescreen aspect ratio = W / H = 1.777. i.e. (1) so W = 1.777*H
            // 2) We know the diagonal size in mm e.g. (2) so D = 27*25.4 = 686mm for a 27" monitor
            // 3) We want to calculate the actual exact width (W) : Solve for W given D and a 16:9 widescreen
            //    As we have a right angled triangle we can use pythagoras:   W^2 + H^2 = D^2
            //    Substituting H with the 16:9 aspect ratio (1)			  = W^2 + (W / (16/9))^2 = D^2
            //    Solving for W gives this:  W = sqrt((D^2) / (1 + 1 / aspectratio^2)
        }
    }
}
