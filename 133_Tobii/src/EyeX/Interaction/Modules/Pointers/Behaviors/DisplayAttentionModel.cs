/*
 * Tracks which screen a user's head is directed at by turning the latest head position and
 * rotation into a head direction, then mapping that direction to a screen index. AddHeadPosition
 * and AddHeadRotation only store a sample with its arrival time. Update does all the evaluation
 * and returns true only when it replaces Data. SetScreens must run after Reset, since Reset clears
 * the screen list and the tracked index. With no tracked screen, a held attention screen is
 * dropped at once. Invalid or stale samples keep Data until Timeout has passed since the last
 * successful evaluation; Data then drops to a timestamp-only value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    internal class DisplayAttentionModel : IDisplayAttentionModel
    {
        /// <summary>
        /// Marks both _trackedScreenIndex and _attentionScreenIndex as having no screen, and
        /// SetScreens accepts it as a tracked index.
        /// </summary>
        public const int NoScreen = -1;

        private readonly Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction.IDirectionAlgorithm _directionAlgorithm;
        private readonly DisplayAttentionSettings _settings;

        /// <summary>
        /// Update reaches the mapper only when _trackedScreenIndex is not NoScreen. Only SetScreens
        /// can set such an index, and it builds the mapper in the same call, so the mapper is never
        /// used before it exists.
        /// </summary>
        private DisplayAttentionMapper _mapper;

        private MonotonicTimestamp _lastHeadPositionTimestamp;
        private MonotonicTimestamp _lastHeadRotationTimestamp;
        /// <summary>
        /// Refreshed on every evaluation that gets a direction result, even when nothing changes.
        /// CheckTimeout measures Timeout from this value.
        /// </summary>
        private MonotonicTimestamp _lastSuccessfulEvaluationTimestamp;

        private Tobii.EyeX.Interaction.Foundation.Streams.AggregatedHeadPosition _lastHeadPosition;
        private Tobii.EyeX.Interaction.Foundation.Streams.AggregatedHeadRotation _lastHeadRotation;

        private ScreenInformation[] _screens;

        private int _trackedScreenIndex = NoScreen;
        private int _attentionScreenIndex = NoScreen;

        public DisplayAttentionModel(
            ITimeProvider timeProvider,
            Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction.IDirectionAlgorithmFactory directionAlgorithmFactory)
        {
            // TimeProvider must be assigned before Reset below, because Reset reads the clock. A
            // null provider throws here.
            TimeProvider = timeProvider ?? throw new NullReferenceException("timeProvider");

            _settings = new DisplayAttentionSettings();
            // The same settings instance goes to the direction algorithm, so the algorithm and
            // this model read one set of values.
            _directionAlgorithm = directionAlgorithmFactory.Create(_settings);
            _screens = new ScreenInformation[0];

            // Reset leaves no tracked screen, so Update cannot change attention until SetScreens
            // is called.
            Reset();
        }

        public void SetScreens(ScreenInformation[] screens, int trackedScreenIndex)
        {
            // Only the upper bound is checked. NoScreen passes because -1 is below any length,
            // including zero.
            if (trackedScreenIndex >= screens.Length)
            {
                throw new ArgumentOutOfRangeException("trackedScreenIndex");
            }

            // With NoScreen the model keeps an empty list, so it has no screen entries to index.
            _screens = trackedScreenIndex == NoScreen ? new ScreenInformation[0] : screens;
            _trackedScreenIndex = trackedScreenIndex;
            _mapper = new DisplayAttentionMapper(screens, trackedScreenIndex);
        }

        public ITimeProvider TimeProvider { get; }
        public DisplayAttentionData Data { get; private set; }

        public void AddHeadPosition(Tobii.EyeX.Interaction.Foundation.Streams.AggregatedHeadPosition position)
        {
            _lastHeadPositionTimestamp = TimeProvider.Timestamp;
            _lastHeadPosition = position;
        }

        public void AddHeadRotation(Tobii.EyeX.Interaction.Foundation.Streams.AggregatedHeadRotation rotation)
        {
            _lastHeadRotationTimestamp = TimeProvider.Timestamp;
            _lastHeadRotation = rotation;
        }

        public void Reset()
        {
            var now = TimeProvider.Timestamp;

            ResetTimestamps(now);
            ResetData(now);
            ResetScreens();
        }

        /// <summary>
        /// The return value is true only when Data was replaced; callers use it to decide whether
        /// to announce a change.
        /// </summary>
        public bool Update()
        {
            var now = TimeProvider.Timestamp;
            if (_trackedScreenIndex == NoScreen)
            {
                // Without a tracked screen, a held attention screen is dropped immediately.
                // Otherwise CheckTimeout runs, but it only changes Data when an attention screen
                // is held.
                return Data.AttentionScreen != null ? ChangeToInvalidData() : CheckTimeout(now);
            }
            if (!_directionAlgorithm.IsValidInput(_lastHeadPosition, _lastHeadRotation))
            {
                return CheckTimeout(now);
            }
            // Both samples must be no older than IsRecentThreshold, 800 ms by default. For
            // example, a rotation stored 900 ms ago sends Update down the timeout path even if the
            // position is fresh.
            if (!IsLastHeadPositionRecent || !IsLastHeadRotationRecent)
            {
                return CheckTimeout(now);
            }
            var oldPrimaryHeadDirection = Data.HeadDirection;
            // The previous direction from Data goes into ComputeDirection along with the tracked
            // screen's physical size. If the screen reports no size, an estimate is used instead.
            var result = _directionAlgorithm.ComputeDirection(oldPrimaryHeadDirection, _lastHeadPosition.HeadPosition, _lastHeadRotation.HeadRotation, GetTrackedScreenPhysicalDimensions(ref _screens[_trackedScreenIndex]));
            // An unchanged direction still counts as a successful evaluation, so holding the head
            // still does not trigger the timeout.
            if (oldPrimaryHeadDirection == result.PrimaryHeadDirection)
            {
                _lastSuccessfulEvaluationTimestamp = now;
                return false;
            }
            var index = _mapper.Map(result.PrimaryHeadDirection);
            // Mapper results -1 and -2 are treated as a successful evaluation with no change, so
            // Data keeps its previous screen.
            if (index == -2 || index == -1)
            {
                _lastSuccessfulEvaluationTimestamp = now;
                return false;
            }
            // The null check lets the first mapping after a timeout or drop publish, even when the
            // index matches the one stored before.
            if (_attentionScreenIndex == index && Data.AttentionScreen != null)
            {
                _lastSuccessfulEvaluationTimestamp = now;
                return false;
            }
            _attentionScreenIndex = index;
            _lastSuccessfulEvaluationTimestamp = now;

            // The new Data holds the direction, the attention screen and the tracked screen. It is
            // stamped with the same now that was just stored as the last successful evaluation.
            Data = new DisplayAttentionData(result.PrimaryHeadDirection, _screens[_attentionScreenIndex], _screens[_trackedScreenIndex], now);
            this.LogDebug(string.Format("Attention changed to {0}", Data));
            return true;
        }

        private bool CheckTimeout(MonotonicTimestamp now)
        {
            // Example with the default 3000 ms Timeout: last success at 10.0 s and only stale
            // samples until 13.0 s gives a 3000 ms gap, which is at least Timeout, so held
            // attention is cleared.
            if ((now - _lastSuccessfulEvaluationTimestamp) >= _settings.Timeout)
            {
                if (Data.AttentionScreen != null)
                {
                    this.LogDebug("Timed out due to no successful evaluation");
                    // The replacement data is stamped with a fresh clock read rather than the
                    // caller's now.
                    return ChangeData(new DisplayAttentionData(TimeProvider.Timestamp));
                }
            }
            return false;
        }

        /// <summary>
        /// Short-circuits to false and leaves Data untouched when no attention screen is held.
        /// </summary>
        private bool ChangeToInvalidData()
        {
            return Data.AttentionScreen != null && ChangeData(new DisplayAttentionData(TimeProvider.Timestamp));
        }

        private bool ChangeData(DisplayAttentionData data)
        {
            Data = data;
            this.LogDebug(string.Format("Attention changed to {0}", Data));
            return true;
        }

        private void ResetTimestamps(MonotonicTimestamp now)
        {
            // Backdating by IsRecentThreshold puts every timestamp at the recency limit, so no
            // head data counts as recent until new samples arrive. With the defaults, the 3000 ms
            // timeout is already 800 ms along, so it can fire 2200 ms after a reset.
            var timestamp = now - _settings.IsRecentThreshold;
            _lastHeadPositionTimestamp = timestamp;
            _lastHeadRotationTimestamp = timestamp;
            _lastSuccessfulEvaluationTimestamp = timestamp;
        }

        private void ResetData(MonotonicTimestamp now)
        {
            Data = new DisplayAttentionData(now);
            _lastHeadPosition = Foundation.Streams.AggregatedHeadPosition.Invalid;
            _lastHeadRotation = Foundation.Streams.AggregatedHeadRotation.Invalid;
            // Clearing the index means the next mapped screen always publishes.
            _attentionScreenIndex = NoScreen;
        }

        /// <summary>
        /// _mapper is kept here; the next SetScreens replaces it.
        /// </summary>
        private void ResetScreens()
        {
            _screens = new ScreenInformation[0];
            _trackedScreenIndex = NoScreen;
        }

        private bool IsRecentTimestamp(MonotonicTimestamp timestamp)
        {
            // The bound is inclusive, so a gap exactly equal to the threshold is still recent. The
            // clock is read again here instead of using Update's now.
            return (TimeProvider.Timestamp - timestamp) <= _settings.IsRecentThreshold;
        }

        private bool IsLastHeadRotationRecent => IsRecentTimestamp(_lastHeadRotationTimestamp);

        private bool IsLastHeadPositionRecent => IsRecentTimestamp(_lastHeadPositionTimestamp);

        private Size GetTrackedScreenPhysicalDimensions(ref ScreenInformation trackedScreen)
        {
            var size = trackedScreen.PhysicalDimensions;
            if (size.IsEmpty)
            {
                this.LogWarning("Display physical dimension not available, using hard-coded default");
                // The fallback assumes a 27-inch display with a 16:9 aspect ratio.
                size = EstimatePhysicalSizeFromDisplayCapabilities(false, 16.0 / 9.0);
            }
            return size;
        }

        /// <summary>
        /// Tries to compute the physical dimensions from the capabilities of the display.
        /// </summary>
        /// <param name="displayIsIntegratedInDevice">If the display is integrated into a hardware device, set displayIsIntegratedInDevice true.</param>
        /// <param name="nativeVideoModeAspectRatio">The native resolution's aspect ratio as width divided by height, 1.6 for example.</param>
        public static Size EstimatePhysicalSizeFromDisplayCapabilities(bool displayIsIntegratedInDevice, double nativeVideoModeAspectRatio)
        {
            // The diagonal is picked in inches and converted at 25.4 mm per inch.
            var integratedDisplayDiagonalInches = 15d;
            var assumedMinimumDisplayDiagonalInches = 27d;
            // Convert display dimensions from inches to millimeters
            var displayDiagonalMillimeters = (displayIsIntegratedInDevice ? integratedDisplayDiagonalInches : assumedMinimumDisplayDiagonalInches) * 25.4;

            // See if the aspect ratio is valid.
            if (nativeVideoModeAspectRatio <= 0)
            {
                // This class only passes 16/9, so its own calls never reach this branch.
                return Size.Empty;
            }

            // The resolution looks OK, let's try to compute the width and height of the display from its diagonal size.
            //  Pythagorean theorem: diagonal = sqrt(width^2 + height^2) 
            //  ar = width / height ==> height = width / ar
            //  The display diagonal is then: diagonal = sqrt(width^2 + (width / ar)^2)
            //  After some simple math, we get width^2 = diagonal^2 / (1 + 1 / ar^2), which is what we compute here below:
            var diagonalSquared = displayDiagonalMillimeters * displayDiagonalMillimeters;
            var aspectRatioSquared = nativeVideoModeAspectRatio * nativeVideoModeAspectRatio;
            var calculatedWidthSquared = diagonalSquared / (1 + (1 / aspectRatioSquared));

            // Example: 27 in gives 685.8 mm. With 16/9, ar² ≈ 3.160, so width² ≈ 470322 / 1.3164 ≈
            // 357280. That gives a width of about 597.7 mm and a height of about 336.2 mm.
            var calculatedWidth = Math.Sqrt(calculatedWidthSquared);
            var calculatedHeight = calculatedWidth / nativeVideoModeAspectRatio;

            return new Size(calculatedWidth, calculatedHeight);
        }
    }
}
