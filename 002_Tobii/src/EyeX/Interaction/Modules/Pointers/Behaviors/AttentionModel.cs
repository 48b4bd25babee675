using System;
using System.Windows;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// An attention model based on head-pose data.
    /// Keeps track of a screen region.
    /// Each time more head rotation is available you can advance the model.
    /// The model will then determine whether there's more attention on the current region, or if it should shift to another one.
    /// </summary>
    /// <remarks>
    /// The attention model requires a head attention signals feed.
    /// If the signals are interrupted because of missing head rotation data then the attention model will internally ignore the corresponding head attention signals until it again has data to process.
    /// </remarks>
    public class AttentionModel : IAttentionModel

    {
        /// <summary>
        /// Current screen region; null until Begin succeeds, and replaced by Process when the
        /// display changes or the head turns far enough.
        /// </summary>
        public IScreenRegion Region { get; private set; }

        private readonly IScreenRegionProvider _screenRegionProvider;
        /// <summary>
        /// Reference angle that head-turn deltas are measured against; reset by Process whenever
        /// the reference is invalidated.
        /// </summary>
        private Vector2 _lastAngle;
        private bool _referenceAngleInvalidated;
        private string _attentionDisplayDeviceName;
        private readonly ExponentialFilterVector2 _filter;
        /// <summary>
        /// Guards _currentAngle and the filter update, since rotation samples may arrive on a
        /// different thread from Process.
        /// </summary>
        private readonly object _filterLock = new object();
        private Vector2 _currentAngle;
        private bool _attentionInvalidated;
        private System.Windows.Point _point;

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="screenRegionProvider">The utility component that keeps track of screen regions.</param>
        /// <param name="timeProvider">The utility component that provides time.</param>
        public AttentionModel(IScreenRegionProvider screenRegionProvider, ITimeProvider timeProvider)

        {
            _screenRegionProvider = screenRegionProvider ?? throw new System.NullReferenceException("screenRegionProvider");
            _filter = new ExponentialFilterVector2(timeProvider);
            // Starts invalidated so the first Process call with a known display resolves a region
            // before any angle comparison.
            _attentionInvalidated = true;
        }

        /// <summary>
        /// Begin a new interaction by providing starting point.
        /// </summary>
        /// <param name="point">Starting point (in screen coordinates).</param>
        public IScreenRegion Begin(Vector2 point)

        {
            Tobii.Experience.Logging.Abstractions.LogExtensions.LogInfo(this, $"Mouse click point: {point}");

            // Kept so a region can be resolved again for this point whenever the attended display
            // changes.
            _point = (System.Windows.Point)point;

            // A new starting point makes the old reference angle meaningless, so the next Process
            // captures a fresh one.
            _referenceAngleInvalidated = true;
            Region = this._screenRegionProvider.GetRegionFromPoint(point);
            return Region;
        }

        /// <summary>
        /// Set the id of the display that the user is currently looking at.
        /// </summary>
        /// <param name="attentionDisplayDeviceName">Display id.</param>
        public void AddAttention(string attentionDisplayDeviceName)

        {
            _attentionDisplayDeviceName = attentionDisplayDeviceName;
            // Forces Process to look up the region on this display again, even if the name is
            // unchanged.
            _attentionInvalidated = true;
        }
        
        /// <summary>
        /// Add head rotation.
        /// </summary>
        /// <param name="headRotation">Head rotation.</param>
        public void AddRotation(HeadRotationData headRotation)

        {
            if (headRotation != null)
            {
                // Samples without valid XY rotation are dropped, so _currentAngle keeps the last
                // smoothed value.
                if (headRotation.HeadRotationValidity.IsValidXy)
                {
                    
                    lock (_filterLock)
                    {
                        // Angles are smoothed in degrees; the filter's first sample after a reset
                        // passes through unfiltered.
                        _currentAngle = this._filter.Next(headRotation.Rotation.XY.ToDegrees());
                    }
                }
            }
        }
        /// <summary>
        /// Process the internally buffered data to try to advance the attention model.
        /// This will mean one of three things:
        /// -No action was taken, since the screen region remains the same.
        /// -The attention shifts from one screen region to another. The attention regions will be scaled to fit these screen regions.
        /// -The attention moves outside all screen regions. This will set the region to null and the attention model is no longer valid.
        /// </summary>
        /// <returns>Resulting status of the processing operation.</returns>
        public AttentionModelStatus Process()

        {
            var status = AttentionModelStatus.AttentionModelStatusInvalidSignal;
            // Until a display name has been supplied, nothing can be resolved and the signal is
            // reported as invalid.
            if (this._attentionDisplayDeviceName == null)
            {
                return status;
            }

            if (this._attentionInvalidated)
            {
                // Any display change restarts tracking from the starting point on the new display.
                this.Region = this._screenRegionProvider.Get(this._attentionDisplayDeviceName, (Vector2)this._point);

                if (this.Region == null)
                {
                    Tobii.Experience.Logging.Abstractions.LogExtensions.LogWarning(this, "Unable to get a region for the display device");
                    // _attentionInvalidated stays set, so the next Process call retries the
                    // lookup.
                    return AttentionModelStatus.AttentionModelStatusError;
                }

                this._attentionInvalidated = false;
                // A new region needs a new reference angle, captured further down in this same
                // call.
                this._referenceAngleInvalidated = true;

                Tobii.Experience.Logging.Abstractions.LogExtensions.LogDebug(this, "Display attention changed: " + this._attentionDisplayDeviceName);
            }

            Vector2 currentAngle;
            lock (this._filterLock)
            {
                currentAngle = this._currentAngle;
            }

            // This branch only captures the reference and reports Ok; no region selection happens
            // in the same call.
            if (this._referenceAngleInvalidated)
            {
                this._lastAngle = currentAngle;
                    Tobii.Experience.Logging.Abstractions.LogExtensions.LogDebug(this, $"Reset lastAngle: {this._lastAngle}");
                this._referenceAngleInvalidated = false;
                // Reset means the next sample is taken as is, so the filter does not blend in
                // angles from before the reset.
                lock (this._filterLock)
                {
                    this._filter.Reset();
                }
                status = AttentionModelStatus.AttentionModelStatusOk;
            }
            else
            {
                // Head turn since the reference, e.g. current (12, -3) minus reference (2, 1)
                // gives (10, -4) degrees.
                var requiredAngle = currentAngle - this._lastAngle;
                
                try
                {
                    var newRegion = this._screenRegionProvider.SelectRegion(this.Region, requiredAngle, _attentionDisplayDeviceName);
                    // A null result keeps the current region and leaves the status as invalid
                    // signal.
                    if (newRegion != null)
                    {
                        this.Region = newRegion;
                        status = AttentionModelStatus.AttentionModelStatusOk;
                    }
                }
                catch (System.Exception e)
                
                {
                    Tobii.Experience.Logging.Abstractions.LogExtensions.LogError(this, $"Exception: {e}");
                    status = AttentionModelStatus.AttentionModelStatusError;
                }
            }

            return status;
        }
    }
}
