/*
 * Tracks which screen region a user's head is turned toward, starting from a clicked point. Begin
 * anchors the model at a point and its region, AddAttention names the display device to work on,
 * and AddRotation feeds head rotation from another thread, smoothed by an exponential filter.
 * Process either takes the current smoothed angle as a new baseline or asks the region provider to
 * select a region from the angle turned since that baseline. DisplayAttentionData is an immutable
 * snapshot pairing a head direction with the attended and tracked screens.
 */
using System;
using Tobii.JalmeTro.Interaction.Foundation.Streams;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors
{
    public class AttentionModel : IAttentionModel
    {
        /// <summary>
        /// Supplies regions in three ways: for a point, for a device name and point, and for a turn
        /// away from a given region.
        /// </summary>
        private readonly IScreenRegionProvider _screenRegionProvider;
        /// <summary>
        /// Baseline head angle in degrees. Process measures each turn as the current angle minus
        /// this value. The baseline is replaced only when the reference is invalidated, so the
        /// offset keeps accumulating from the baseline rather than from the previous call.
        /// </summary>
        private Vector2 _lastAngle;
        /// <summary>
        /// Set by Begin and after a device change. The next Process then turns the current angle
        /// into the new baseline instead of selecting a region.
        /// </summary>
        private bool _referenceAngleInvalidated;
        private string _attentionDisplayDeviceName;
        private readonly ExponentialFilterVector2 _filter;
        private Vector2 _currentAngle;
        /// <summary>
        /// Guards _filter and _currentAngle, which AddRotation writes and Process reads and resets.
        /// </summary>
        private readonly object _filterLock = new object();
        /// <summary>
        /// Starts true so that the first Process after a device is named looks up that device's
        /// region.
        /// </summary>
        private bool _attentionInvalidated;
        /// <summary>
        /// Point given to the last Begin. Process reuses it to look up the region on a newly named
        /// device. Before any Begin it holds the default point.
        /// </summary>
        private System.Windows.Point _point;

        public IScreenRegion Region { get; private set; }

        /// <exclude />
        public AttentionModel(IScreenRegionProvider screenRegionProvider, ITimeProvider timeProvider)
        {
            // A null provider fails at construction rather than at the first Begin or Process.
            _screenRegionProvider = screenRegionProvider ?? throw new NullReferenceException("screenRegionProvider");
            _filter = new ExponentialFilterVector2(timeProvider);
            _attentionInvalidated = true;
        }

        public IScreenRegion Begin(Vector2 point)
        {
            this.LogInfo($"Mouse click point: {point}");
            _point = (System.Windows.Point)point;
            _referenceAngleInvalidated = true;
            // Region under the click point. It is returned and kept until Process replaces it.
            Region = _screenRegionProvider.GetRegionFromPoint(point);
            return Region;
        }

        /// <exclude />
        public void AddAttention(string attentionDisplayDeviceName)
        {
            _attentionDisplayDeviceName = attentionDisplayDeviceName;
            // Forces the next Process to look up the region on this device and retake the
            // baseline. Passing null makes Process return InvalidSignal.
            _attentionInvalidated = true;
        }

        public void AddRotation(AggregatedHeadRotation headRotation)
        {
            if (headRotation == null)
            {
                return;
            }

            // Samples whose XY part is flagged invalid are dropped, so _currentAngle keeps the
            // last valid smoothed value.
            if (headRotation.HeadRotationValidity.IsValidXy == false)
            {
                return;
            }

            lock (_filterLock)
            {
                // The angle is converted to degrees before smoothing. The filter output, not the
                // raw sample, is what Process reads.
                _currentAngle = _filter.Next(headRotation.HeadRotation.XY.ToDegrees());
            }
        }

        public AttentionModelStatus Process()
        {
            // Stays InvalidSignal when SelectRegion returns null, as well as when no device has
            // been named.
            var result = AttentionModelStatus.AttentionModelStatusInvalidSignal;
            if (_attentionDisplayDeviceName == null)
            {
                return result;
            }

            if (_attentionInvalidated)
            {
                Region = _screenRegionProvider.Get(_attentionDisplayDeviceName, (Vector2)_point);
                // On a null region the attention flag stays set, so each later Process retries the
                // lookup.
                if (Region == null)
                {
                    this.LogWarning("Unable to get a region for the display device");
                    return AttentionModelStatus.AttentionModelStatusError;
                }
                _attentionInvalidated = false;
                // A new device means a new starting region, so the baseline angle must be retaken
                // as well.
                _referenceAngleInvalidated = true;
                this.LogDebug("Display attention changed: " + _attentionDisplayDeviceName);
            }

            Vector2 currentAngle;
            lock (_filterLock)
            {
                currentAngle = _currentAngle; //Do not work on _currentAngle since it is written on receiving thread
            }

            if (_referenceAngleInvalidated)
            {
                _lastAngle = currentAngle;
                this.LogDebug($"Reset lastAngle: {_lastAngle}");
                _referenceAngleInvalidated = false;
                lock (_filterLock)
                {
                    // Resetting right after taking the baseline restarts smoothing, so it carries
                    // no history from before the baseline.
                    _filter.Reset();
                }
                result = AttentionModelStatus.AttentionModelStatusOk;
            }
            else
            {
                // Example: a baseline of (2, -1) degrees and a current angle of (17, -1) give a
                // turn of (15, 0), which is passed along with the current Region.
                var angle = currentAngle - _lastAngle;
                try
                {
                    // Selection starts from the current Region, and each successful call replaces
                    // it, so regions chain from one Process to the next.
                    var res = _screenRegionProvider.SelectRegion(Region, angle, _attentionDisplayDeviceName);
                    if (res != null)
                    {
                        Region = res;
                        result = AttentionModelStatus.AttentionModelStatusOk;
                    }
                }
                catch (Exception e)
                {
                    this.LogError($"Exception: {e}");
                    result = AttentionModelStatus.AttentionModelStatusError;
                }
            }

            return result;
        }
    }

    public sealed class DisplayAttentionData
    {
        /// <summary>
        /// Empty snapshot at tick zero: invalid direction, no attention screen and a default
        /// tracked screen.
        /// </summary>
        public DisplayAttentionData() : this(MonotonicTimestamp.FromTicks(0))
        {
        }

        public DisplayAttentionData(MonotonicTimestamp timestamp) : this(Direction.HeadDirection.Invalid, null, default(Tech.NETCommon.Displays.ScreenInformation), timestamp)
        {
        }

        public DisplayAttentionData(Direction.HeadDirection headDirection, Tech.NETCommon.Displays.ScreenInformation? attentionScreen, Tech.NETCommon.Displays.ScreenInformation trackedScreen, MonotonicTimestamp timestamp)
        {
            HeadDirection = headDirection;
            AttentionScreen = attentionScreen;
            TrackedScreen = trackedScreen;
            Timestamp = timestamp;
            // True only when the attended screen exists and its device name is non-null and equal
            // to the tracked screen's name. A missing attention screen or a null name gives false.
            AttentionScreenIsTrackedScreen = attentionScreen?.DeviceName != null && attentionScreen.Value.DeviceName.Equals(trackedScreen.DeviceName);
        }

        public MonotonicTimestamp Timestamp { get; }
        public Direction.HeadDirection HeadDirection { get; }
        public Tech.NETCommon.Displays.ScreenInformation TrackedScreen { get; }
        public Tech.NETCommon.Displays.ScreenInformation? AttentionScreen { get; }
        public bool AttentionScreenIsTrackedScreen { get; }

        public override string ToString()
        {
            // A missing attention screen prints as "null" instead of failing on the nullable
            // value.
            var attentionScreenString = AttentionScreen?.DeviceName ?? "null";
            return $"{nameof(DisplayAttentionData)}{{Direction: {HeadDirection}, " +
                $"AttentionScreen: {attentionScreenString}, " +
                $"TrackedScreen: {TrackedScreen.DeviceName}, " +
                $"Timestamp: {Timestamp.RawTicks}}}";
        }
    }
}
