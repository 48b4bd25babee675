/*
 * Tracks which screen the user's head is turned towards. AddHeadPosition and AddHeadRotation store
 * the latest samples with their arrival time. Update turns the latest pair into a HeadDirection
 * through the injected direction algorithm and maps it to a screen with the mapper built in
 * SetScreens. It replaces Data only when the attention screen changes, and clears Data back to an
 * invalid snapshot once input has been missing, stale or invalid for the settings timeout. Reset
 * clears samples, data and screens, so SetScreens must be called again before any screen can be
 * chosen.
 */
using System;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    internal class DisplayAttentionModel : IDisplayAttentionModel
    {
        public const int NoScreen = -1;

        private readonly IDirectionAlgorithm _directionAlgorithm;
        private readonly DisplayAttentionSettings _settings;
        private DisplayAttentionMapper _mapper;
        private MonotonicTimestamp _lastHeadPositionTimestamp;
        private MonotonicTimestamp _lastHeadRotationTimestamp;
        private MonotonicTimestamp _lastSuccessfulEvaluationTimestamp;
        private AggregatedHeadPosition _lastHeadPosition;
        private AggregatedHeadRotation _lastHeadRotation;
        private ScreenInformation[] _screens;
        private int _trackedScreenIndex = NoScreen;
        private int _attentionScreenIndex = NoScreen;

        public ITimeProvider TimeProvider { get; }

        /// <summary>
        /// The settings object is created here with defaults and shared with the direction
        /// algorithm through the factory. Reset runs last so timestamps, Data and screens start
        /// empty, and _mapper stays null until SetScreens.
        /// </summary>
        public DisplayAttentionModel(ITimeProvider timeProvider,
            IDirectionAlgorithmFactory directionAlgorithmFactory)
        {
            TimeProvider = timeProvider ??
                           throw new NullReferenceException("timeProvider");
            _settings = new DisplayAttentionSettings();
            _directionAlgorithm = directionAlgorithmFactory.Create(_settings);
            _screens = new ScreenInformation[0];
            Reset();
        }

        /// <summary>
        /// trackedScreenIndex may be NoScreen, which swaps in an empty screen list; an index at or
        /// past the end throws. The mapper is rebuilt on every call, but the current Data and
        /// attention index are left unchanged.
        /// </summary>
        public void SetScreens(ScreenInformation[] screens, int trackedScreenIndex)
        {
            if (trackedScreenIndex >= screens.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(trackedScreenIndex));
            }
            _screens = trackedScreenIndex == NoScreen ? new ScreenInformation[0] : screens;
            _trackedScreenIndex = trackedScreenIndex;
            _mapper = new DisplayAttentionMapper(_screens, trackedScreenIndex);
        }

        public DisplayAttentionData Data { get; private set; }

        public void AddHeadPosition(AggregatedHeadPosition position)
        {
            _lastHeadPositionTimestamp = TimeProvider.Timestamp;
            _lastHeadPosition = position;
        }

        public void AddHeadRotation(AggregatedHeadRotation rotation)
        {
            _lastHeadRotationTimestamp = TimeProvider.Timestamp;
            _lastHeadRotation = rotation;
        }

        public void Reset()
        {
            MonotonicTimestamp now = TimeProvider.Timestamp;
            ResetTimestamps(now);
            ResetData(now);
            ResetScreens();
        }

        /// <summary>
        /// Returns true only when Data was replaced, either by a new attention screen or by an
        /// invalid snapshot after losing the tracked screen or timing out. The checks run in order:
        /// tracked screen, valid input, recent samples, then direction and screen mapping.
        /// </summary>
        public bool Update()
        {
            MonotonicTimestamp now = TimeProvider.Timestamp;

            if (_trackedScreenIndex == NoScreen)
            {
                if (Data.AttentionScreen.HasValue)
                {
                    return ChangeToInvalidData();
                }

                return CheckTimeout(now);
            }

            // Invalid or stale input does not clear Data at once; Data is cleared only when
            // CheckTimeout finds no successful evaluation for the configured timeout.
            if (!_directionAlgorithm.IsValidInput(_lastHeadPosition, _lastHeadRotation))
            {
                return CheckTimeout(now);
            }

            if (!IsLastHeadPositionRecent || !IsLastHeadRotationRecent)
            {
                return CheckTimeout(now);
            }

            // The previous direction is read from Data, which changes only with the attention
            // screen. A direction that mapped to Tie, NoScreen or the same screen is therefore
            // compared again on the next call.
            HeadDirection previousHeadDirection = Data.HeadDirection;
            var result = _directionAlgorithm.ComputeDirection(previousHeadDirection, _lastHeadPosition.HeadPosition,
                _lastHeadRotation.HeadRotation, GetTrackedScreenPhysicalDimensions(ref _screens[_trackedScreenIndex]));

            // This return and each early return below count as a successful evaluation and refresh
            // the timestamp, which holds off the timeout even though Data is unchanged.
            if (previousHeadDirection == result.PrimaryHeadDirection)
            {
                _lastSuccessfulEvaluationTimestamp = now;
                return false;
            }

            int screenIndex = _mapper.Map(result.PrimaryHeadDirection);

            if (screenIndex == DisplayAttentionMapper.Tie ||
                screenIndex == DisplayAttentionMapper.NoScreen)
            {
                _lastSuccessfulEvaluationTimestamp = now;
                return false;
            }

            // The same screen is no change while Data still names a screen. After a timeout has
            // cleared Data, returning to that screen produces a new snapshot.
            if (_attentionScreenIndex == screenIndex && Data.AttentionScreen.HasValue)
            {
                _lastSuccessfulEvaluationTimestamp = now;
                return false;
            }

            _attentionScreenIndex = screenIndex;
            _lastSuccessfulEvaluationTimestamp = now;
            Data = new DisplayAttentionData(result.PrimaryHeadDirection, _screens[_attentionScreenIndex],
                _screens[_trackedScreenIndex], now);
            this.LogDebug($"Attention changed to {Data}");
            return true;
        }

        /// <summary>
        /// With the default 3000 ms, Data is cleared once 3000 ms have passed since the last
        /// successful evaluation, and only if it names an attention screen, so repeated calls
        /// return true at most once.
        /// </summary>
        private bool CheckTimeout(MonotonicTimestamp now)
        {
            if (now - _lastSuccessfulEvaluationTimestamp >= _settings.Timeout)
            {
                if (Data.AttentionScreen.HasValue)
                {
                    this.LogDebug("Timed out due to no successful evaluation");
                    return ChangeData(new DisplayAttentionData(TimeProvider.Timestamp));
                }
            }

            return false;
        }

        private bool ChangeToInvalidData()
        {
            return Data.AttentionScreen.HasValue && ChangeData(new DisplayAttentionData(TimeProvider.Timestamp));
        }

        private bool ChangeData(DisplayAttentionData data)
        {
            Data = data;
            this.LogDebug($"Attention changed to {Data}");
            return true;
        }

        /// <summary>
        /// Back-dating by IsRecentThreshold leaves the samples exactly on the recent boundary, so
        /// any elapsed time makes them stale. It also starts the timeout clock early: with the
        /// defaults the timeout condition is met 2200 ms after Reset.
        /// </summary>
        private void ResetTimestamps(MonotonicTimestamp now)
        {
            MonotonicTimestamp result = now - _settings.IsRecentThreshold;
            _lastHeadPositionTimestamp = result;
            _lastHeadRotationTimestamp = result;
            _lastSuccessfulEvaluationTimestamp = result;
        }

        private void ResetData(MonotonicTimestamp now)
        {
            Data = new DisplayAttentionData(now);
            _lastHeadPosition = AggregatedHeadPosition.Invalid;
            _lastHeadRotation = AggregatedHeadRotation.Invalid;
            _attentionScreenIndex = NoScreen;
        }

        private void ResetScreens()
        {
            _screens = new ScreenInformation[0];
            _trackedScreenIndex = NoScreen;
        }

        /// <summary>
        /// The comparison is inclusive: a sample exactly IsRecentThreshold old (800 ms by default)
        /// still counts as recent.
        /// </summary>
        private bool IsRecentTimestamp(MonotonicTimestamp timestamp)
        {
            return TimeProvider.Timestamp - timestamp <= _settings.IsRecentThreshold;
        }

        private bool IsLastHeadRotationRecent => IsRecentTimestamp(_lastHeadRotationTimestamp);

        private bool IsLastHeadPositionRecent => IsRecentTimestamp(_lastHeadPositionTimestamp);

        /// <summary>
        /// When the screen reports no physical size, an estimate for a 16:9 display that is not
        /// integrated in the device is used instead.
        /// </summary>
        private Size GetTrackedScreenPhysicalDimensions(ref ScreenInformation trackedScreen)
        {
            var retVal = trackedScreen.PhysicalDimensions;
            if (retVal.IsEmpty)
            {
                this.LogWarning("Display physical dimension not available, using hard-coded default");
                retVal = EstimatePhysicalSizeFromDisplayCapabilities(false, 16.0 / 9.0);

            }

            return retVal;
        }

        /// <summary>
        /// Estimates width and height in millimetres from an assumed diagonal of 15 inches
        /// (integrated display) or 27 inches (otherwise), solving w² + (w/r)² = d² for aspect ratio
        /// r. Example: 27 inches is 685.8 mm, and for 16:9 w² = 470321.6 / (1 + 81/256) ≈ 357277.
        /// That gives w ≈ 597.7 mm and h = w / r ≈ 336.2 mm. A ratio at or below zero returns
        /// Size.Empty.
        /// </summary>
        public static Size EstimatePhysicalSizeFromDisplayCapabilities(bool displayIsIntegratedInDevice, double nativeVideoModeAspectRatio)
        {
            var averageDiagonalMillimeter = (displayIsIntegratedInDevice ? 15 : 27) * 25.4;

            var nativeVideoModeAspectRatio2 = nativeVideoModeAspectRatio * nativeVideoModeAspectRatio;
            var averageDiagonalSquare = averageDiagonalMillimeter * averageDiagonalMillimeter;

            if (nativeVideoModeAspectRatio <= 0)
            {
                return Size.Empty;
            }
            var estimatedDisplayWidthMillimeter2 = averageDiagonalSquare / (1 + (1 / nativeVideoModeAspectRatio2));

            var estimatedDisplayWidthMillimeter = Math.Sqrt(estimatedDisplayWidthMillimeter2);
            var estimatedDisplayHeightMillimeter = estimatedDisplayWidthMillimeter / nativeVideoModeAspectRatio;

            return new Size(estimatedDisplayWidthMillimeter, estimatedDisplayHeightMillimeter);
        }
    }
}
