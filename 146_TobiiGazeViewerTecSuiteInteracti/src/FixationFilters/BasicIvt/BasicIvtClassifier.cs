/*
 * Splits a stream of gaze velocity samples into consecutive runs of the same movement type, chosen
 * by velocity threshold and validity, and turns each run into one EyeMovement. Transform walks the
 * samples once and asks ClassifyGazeVelocity for each sample's type. When the type changes, it
 * hands the finished run to CreateEyeMovement. Run boundaries are placed halfway between the last
 * sample of one run and the first sample of the next, using Average. Transform is an iterator, so
 * nothing is classified until the result is enumerated, and each enumeration starts afresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Tobii.GazeViewer.Common.Time;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public sealed class BasicIvtClassifier : Transformer<GazeVelocity, EyeMovement>
    {
        /// <summary>
        /// Internal label for a run; NotInitialized marks that no sample has been seen yet and is
        /// never passed to CreateEyeMovement.
        /// </summary>
        private enum EyeMovementType
        {
            Fixation,
            Saccade,
            Invalid,
            Unknown,
            NotInitialized
        }

        /// <summary>
        /// Default threshold of 30, in the same units as GazeVelocity.Velocity; it is read on every
        /// classification.
        /// </summary>
        private int _fixationVelocityThreshold = 30;

        [Description("Maximum velocity for a fixation, in degrees per second.")]
        [Category("Transformer parameters")]
        public int FixationVelocityThreshold
        {
            get => _fixationVelocityThreshold;
            set
            {
                // Zero is accepted; only negative values are refused, with
                // InvalidOperationException.
                if (value < 0)
                {
                    throw new System.InvalidOperationException("Value must not be lower than zero.");
                }
                _fixationVelocityThreshold = value;
            }
        }

        public override IEnumerable<EyeMovement> Transform(IEnumerable<GazeVelocity> list)
        {
            var accumulatedEyeMovementType = EyeMovementType.NotInitialized;
            var accumulatedGazeData = new List<GazeVelocity>();
            var eyesNotFoundCount = 0;
            GazeVelocity lastEyeGazeVelocityInSequence = null;
            GazeVelocity firstGazeVelocityInSequence = null;
            GazeVelocity lastEyeGazeVelocity = null;

            foreach (var gazeVelocity in list)
            {
                // Incremented before the type check, so when a run ends the count also covers the
                // sample that ends it. This cancels out the reset to zero made on the run's first
                // sample: invalid samples A and B followed by valid C give 1, then 1, then 2 when
                // C closes the run, which is the length of the invalid run.
                eyesNotFoundCount++;

                var newEyeMovementType = ClassifyGazeVelocity(gazeVelocity);

                if (newEyeMovementType != accumulatedEyeMovementType)
                {
                    if (accumulatedEyeMovementType != EyeMovementType.NotInitialized)
                    {
                        // The current sample is passed as the first sample of the next run, so the
                        // end of the finished run can be placed midway to it.
                        var eyeMovement = CreateEyeMovement(accumulatedEyeMovementType, lastEyeGazeVelocityInSequence,
                            firstGazeVelocityInSequence, lastEyeGazeVelocity, gazeVelocity, accumulatedGazeData,
                            eyesNotFoundCount);
                        yield return eyeMovement;
                        // Set only after a run is emitted, so it holds the last sample of the run
                        // just closed and becomes the start boundary of the new run.
                        lastEyeGazeVelocityInSequence = lastEyeGazeVelocity;
                    }
                    firstGazeVelocityInSequence = gazeVelocity;
                    accumulatedGazeData = new List<GazeVelocity>();
                    eyesNotFoundCount = 0;
                    accumulatedEyeMovementType = newEyeMovementType;
                }

                // Invalid samples are counted but not stored, since EyesNotFound keeps no samples.
                if (accumulatedEyeMovementType != EyeMovementType.Invalid)
                {
                    accumulatedGazeData.Add(gazeVelocity);
                }

                lastEyeGazeVelocity = gazeVelocity;
            }

            // Flushes the last run; an empty input never leaves NotInitialized, so it yields
            // nothing. With no following sample, the last run ends at its own last timestamp.
            if (accumulatedEyeMovementType != EyeMovementType.NotInitialized)
            {
                yield return CreateEyeMovement(accumulatedEyeMovementType, lastEyeGazeVelocityInSequence,
                    firstGazeVelocityInSequence, lastEyeGazeVelocity, null, accumulatedGazeData, eyesNotFoundCount);
            }
        }

        private static EyeMovement CreateEyeMovement(EyeMovementType eyeMovementType, GazeVelocity lastInPreviousSequence,
            GazeVelocity firstInSequence, GazeVelocity lastInSequence, GazeVelocity firstInNextSequence,
            IList<GazeVelocity> accumulatedGazeData, int count)
        {
            // Example: if the previous run ends at 100 and this run starts at 120, the movement
            // starts at 110; the first run of the stream starts at its own first timestamp.
            var startTimeStamp = lastInPreviousSequence == null
                ? firstInSequence.Timestamp
                : Average(lastInPreviousSequence.Timestamp, firstInSequence.Timestamp);
            var endTimeStamp = firstInNextSequence == null
                ? lastInSequence.Timestamp
                : Average(lastInSequence.Timestamp, firstInNextSequence.Timestamp);
            var timestampSequence = new TimeInterval(startTimeStamp, endTimeStamp);

            switch (eyeMovementType)
            {
                case EyeMovementType.Fixation:
                    return new BasicIvtFixation(
                        timestampSequence,
                        firstInSequence,
                        accumulatedGazeData);
                case EyeMovementType.Saccade:
                    return new Saccade(
                        timestampSequence,
                        firstInSequence.DisplayAreaCoordinate,
                        lastInSequence.DisplayAreaCoordinate,
                        accumulatedGazeData);
                case EyeMovementType.Invalid:
                    return new EyesNotFound(
                        timestampSequence,
                        count);
                case EyeMovementType.Unknown:
                    return new UnknownEyeMovement(
                        timestampSequence,
                        firstInSequence.DisplayAreaCoordinate,
                        lastInSequence.DisplayAreaCoordinate,
                        accumulatedGazeData);
                default:
                    // Reached only for NotInitialized, which Transform never passes.
                    throw new System.ArgumentException("Invalid eyeMovementType" + eyeMovementType);
            }
        }

        private static long Average(long time1, long time2)
        {
            // Adds half the difference instead of halving the sum, so two large timestamps cannot
            // overflow when added; integer division truncates, so Average(100, 115) is 107.
            return time1 + ((time2 - time1) / 2);
        }

        private EyeMovementType ClassifyGazeVelocity(GazeVelocity gazeVelocity)
        {
            if (gazeVelocity.HasVelocity)
            {
                // Strict comparison: with the default of 30, a velocity of exactly 30 is a
                // saccade.
                return gazeVelocity.Velocity < FixationVelocityThreshold ? EyeMovementType.Fixation : EyeMovementType.Saccade;
            }

            // Samples without a velocity are Unknown if still valid, otherwise Invalid, and
            // Invalid samples group into an EyesNotFound run.
            return gazeVelocity.IsValid ? EyeMovementType.Unknown : EyeMovementType.Invalid;
        }
    }
}
