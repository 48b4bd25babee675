/*
 * Turns timestamped eye data into a low-rate stream of normalized track-box eye positions that
 * fills gaps for a lost eye. Input is sampled every 50 ms, and each sample becomes left and right
 * vectors, with NaN marking an untracked eye. A sliding window of recent samples goes to
 * ExtrapolateIfNeeded, which rebuilds missing eyes by linear extrapolation and keeps the last
 * known left-minus-right offset in a field between calls. The result is sampled again every 142 ms
 * before it reaches the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Server.Common;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// The data propagator node for the edi low resolution track box eye position. 
    /// This node takes in eye data, packages it in edi low resolution track box eye data, and send it out.
    /// </summary>
    internal class LowResolutionTrackBoxEyePositionDataNode : RxPropagatorNode<TimestampedEyeInfoData, LowResolutionTrackBoxEyePosition>
    {
        /// <summary>
        /// A vector counts as missing when either coordinate is NaN, the marker GetEyeVectors
        /// writes for an untracked eye.
        /// </summary>
        private static readonly Func<Vector2, bool> EyeVectorNotValid = eyeVector => double.IsNaN(eyeVector.X) || double.IsNaN(eyeVector.Y);

        private const int SampleFrequencyInMs = 50;
        private const int OutputFrequencyInMs = 142;

        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();
        /// <summary>
        /// Last known left-minus-right offset, carried across windows; it starts at zero and stays
        /// unchanged when no new estimate can be made.
        /// </summary>
        private Vector2 _extrapolatedDifference = Vector2.Zero; 

        public LowResolutionTrackBoxEyePositionDataNode(bool moreThanOneLink) : base(moreThanOneLink)
        {
            // Buffer(10, 1) emits a window of the ten newest samples for each new sample once ten
            // have arrived, so extrapolation can look up to nine samples back.
            InputObservable
                .Sample(TimeSpan.FromMilliseconds(SampleFrequencyInMs))
                .Select(GetEyeVectors)
                .Buffer(10, 1)
                .Select(ExtrapolateIfNeeded)
                .Sample(TimeSpan.FromMilliseconds(OutputFrequencyInMs))
                .Subscribe(OutputObserver)
                .AddToDisposable(_disposableResources);
        }

        private static LowResolutionTrackBoxEyePosition GetEyeVectors(TimestampedEyeInfoData data)
        {
            var leftEye = data.Data.Left;
            var rightEye = data.Data.Right;
            var detectedEye = data.Data.TrackedEyes;

            var leftEyeVector = detectedEye == EyeConfiguration.Left || detectedEye == EyeConfiguration.Both ?
                new Vector2(leftEye.EyePositionInTrackBoxNormalized.X, leftEye.EyePositionInTrackBoxNormalized.Y) :
                new Vector2(double.NaN, double.NaN);

            return new LowResolutionTrackBoxEyePosition
            {
                Left = leftEyeVector,
                Right = detectedEye == EyeConfiguration.Right || detectedEye == EyeConfiguration.Both ? 
                new Vector2(rightEye.EyePositionInTrackBoxNormalized.X, rightEye.EyePositionInTrackBoxNormalized.Y) : 
                new Vector2(double.NaN, double.NaN),
                DetectedEyes = detectedEye
            };
        }

        /// <summary>
        ///     Check if extrapolation is needed and extrapolate left, right eye vector during sampling.
        /// </summary>
        /// <param name="ediBuffer">
        ///     a buffer queue of eye vector data
        /// </param>
        private LowResolutionTrackBoxEyePosition ExtrapolateIfNeeded(IList<LowResolutionTrackBoxEyePosition> ediBuffer)
        {
            // Extrapolating from the two most recent valid samples before the last one in the buffer.

            var difference = ediBuffer.Last().Left - ediBuffer.Last().Right;
            if (EyeVectorNotValid(difference))
            {
                // Walks the window from newest to oldest, skipping the newest, so index 0 is one
                // step before it; indexes are assigned before filtering and so keep the real
                // distance between valid samples.
                var differenceList = ediBuffer.Reverse().Skip(1)
                    .Select((data, index) => new { value = (data.Left - data.Right), index })
                    .Where(data => !double.IsNaN(data.value.X))
                    .ToList();
                if (differenceList.Count > 1)
                {
                    // Linear extrapolation from the two nearest valid offsets: with 0.10 at index
                    // 0 and 0.14 at index 2, the per-step change is (0.14 - 0.10) / 2 = 0.02, and
                    // the newest slot, index 0 + 1 = 1 step ahead, gets 0.10 - 0.02 = 0.08 per
                    // coordinate.
                    _extrapolatedDifference = (differenceList[0].value - (differenceList[1].value - differenceList[0].value) * (differenceList[0].index + 1) / (differenceList[1].index - differenceList[0].index));
                }
            }
            else
            {
                _extrapolatedDifference = difference;
            }

            var left = ediBuffer.Last().Left;
            var oneLeftEye = true; bool leftExtrapolated = false;
            if (EyeVectorNotValid(left))
            {
                var leftList = ediBuffer.Reverse().Skip(1)
                    .Select((data, index) => new { value = data.Left, index })
                    .Where(data => !double.IsNaN(data.value.X))
                    .ToList();
                if (leftList.Count() > 1)
                {
                    left = (leftList[0].value - (leftList[1].value - leftList[0].value) * (leftList[0].index + 1) / (leftList[1].index - leftList[0].index));
                    leftExtrapolated = true;
                }
                else
                {
                    // With fewer than two valid older samples, the left eye stays NaN and is
                    // reported as not detected.
                    oneLeftEye = false;
                }
            }

            var right = ediBuffer.Last().Right;
            var oneRightEye = true; bool rightExtrapolated = false;
            if (EyeVectorNotValid(right))
            {
                var rightList = ediBuffer.Reverse().Skip(1)
                    .Select((data, index) => new { value = data.Right, index })
                    .Where(data => !double.IsNaN(data.value.X))
                    .ToList();
                if (rightList.Count() > 1)
                {
                    right = (rightList[0].value - (rightList[1].value - rightList[0].value) * (rightList[0].index + 1) / (rightList[1].index - rightList[0].index));
                    rightExtrapolated = true;
                }
                else
                {
                    oneRightEye = false;
                }
            }

            // When both eyes are rebuilt, their midpoint is kept and their separation is replaced
            // by the stored offset: left (0.6, 0.5) and right (0.3, 0.5) with offset (0.2, 0)
            // become (0.55, 0.5) and (0.35, 0.5). When only one eye is rebuilt and the other was
            // measured, the rebuilt one is set from the measured one and the offset instead.
            if (leftExtrapolated & rightExtrapolated)
            {
                // extrapolate both left and right
                var headPosition = (left + right) / 2;
                var headPositionDifference = _extrapolatedDifference / 2;

                left = headPosition + headPositionDifference;
                right = headPosition - headPositionDifference;
            }
            else if (rightExtrapolated && oneLeftEye)
            {
                // extrapolate right
                right = left - _extrapolatedDifference;
            }
            else if (leftExtrapolated && oneRightEye)
            {
                // extrapolate left
                left = right + _extrapolatedDifference;
            }

            // Rebuilt eyes count as detected, so a window where only the left eye is measured but
            // the right has two valid older samples still reports Both.
            var detectedEye = oneLeftEye ?
                oneRightEye ? EyeConfiguration.Both : EyeConfiguration.Left :
                oneRightEye ? EyeConfiguration.Right : EyeConfiguration.None;

            return new LowResolutionTrackBoxEyePosition { Left = left, Right = right, DetectedEyes = detectedEye };
        }

        /// <summary>
        /// Ends the sampling pipeline subscription before base disposal.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}
