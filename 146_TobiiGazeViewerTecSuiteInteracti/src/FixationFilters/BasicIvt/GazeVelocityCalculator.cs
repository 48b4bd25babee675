using System;
using System.Collections.Generic;
using ZalreRia.SharedComponents.Logging;
using Tobii.GazeViewer.Common.DisplayAreaHandling;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    /// <summary>
    /// Turns gaze samples into velocities. Every input sample yields one output, but output from
    /// CreateVelocity can be null, and samples whose window timestamps are equal produce no output
    /// at all.
    /// </summary>
    public sealed class GazeVelocityCalculator : Transformer<GazeData, GazeVelocity>
    {
        /// <summary>
        /// The value 20000 is a window length in microseconds.
        /// </summary>
        private const long WindowLengthInMicroseconds = 20000; // this is the fixed window size as expressed in microseconds
        private readonly IDisplayPlaneProvider _displayPlaneProvider;

        public GazeVelocityCalculator(IDisplayPlaneProvider displayPlaneProvider)
        {
            _displayPlaneProvider = displayPlaneProvider;
        }

        public override IEnumerable<GazeVelocity> Transform(IEnumerable<GazeData> list)
        {
            // A peek depth of 100 leaves room for the window estimate below.
            var iterator = new NPeekableEnumerator<GazeData>(list, 100);

            var windowSizeInSamples = 2; // It may change depending on the produced data, but we expect at least this much

            // The window size is estimated once from up to the first 100 samples, counting valid
            // and invalid ones alike. With fewer than 3 samples the default of 2 is kept.
            if (iterator.CanPeek(2))
            {
                var interval = iterator.MaxPeek(100);
                // Here interval is the largest reachable peek index, so interval - 1 steps lie
                // between Peek(1) and Peek(interval).
                windowSizeInSamples = GazeVelocityCalculatorHelper.CalculateWindowSizeFromTwoSamples(WindowLengthInMicroseconds, iterator.Peek(1), iterator.Peek(interval), interval - 1);
            }

            // Alternates between runs: invalid samples pass through without a velocity, and each
            // valid run is then processed on its own.
            while (iterator.HasNext())
            {
                // We invalidate timeout and/or tracking lost samples
                var invalidIterator = iterator.GetInvalidListIterator();
                while (invalidIterator.MoveNext())
                {
                    yield return new GazeVelocity(invalidIterator.Current);
                }

                foreach (var item in ProcessValidSequence(_displayPlaneProvider, iterator.GetValidListIterator(), windowSizeInSamples))
                {
                    yield return item;
                }

            }
        }

        private static IEnumerable<GazeVelocity> ProcessValidSequence(IDisplayPlaneProvider displayPlaneProvider, IEnumerator<GazeData> iterator, int windowSizeInSamples)
        {
            // Peek indices here are relative to the current valid sample, and the window never
            // spans invalid samples.
            var peekable = new NPeekableEnumerator<GazeData>(iterator, windowSizeInSamples);

            if (!peekable.CanPeek(2))
            {
                // Impossible to do anything, just gen an "undefined" velocity for each samples
                return CreateUnknownVelocities(peekable);
            }

            // A run shorter than the window gets unknown velocities only.
            if (!peekable.CanPeek(windowSizeInSamples))
            {
                return CreateUnknownVelocities(peekable);
            }

            return CreateVelocities(displayPlaneProvider, peekable, windowSizeInSamples);
        }

        /// <summary>
        /// Each velocity is assigned to the sample at the middle of the window, so the first
        /// midIndex samples and the trailing samples get no velocity.
        /// </summary>
        private static IEnumerable<GazeVelocity> CreateVelocities(
            IDisplayPlaneProvider displayPlaneProvider,
            NPeekableEnumerator<GazeData> peekable, int windowSizeInSamples)
        {

            // Example: a window of 3 gives midIndex 1 and lastIndex 2, so sample i is computed
            // from samples i-1 and i+1.
            int midIndex = windowSizeInSamples / 2;
            int lastIndex = windowSizeInSamples - 1;

            // "Initialize" the iterator somehow
            peekable.MoveNext();

            // This means we have more than two items in our iterator, and that it won't leave us empty handed after first MoveNext
            // Iterate first until we have reached the window size as defined from duration between first two samples (at least)
            for (int i = 0; i < midIndex; i++)
            {
                // Before the first MoveNext, Peek(0) is the queue placeholder; after it, Peek(0)
                // is the first real sample.
                yield return CreateUnknownVelocity(peekable.Peek(i));
            }

            // Now it's time for the trouble some part, at this point hopefully the iterator holds all items needed to perform the task, as defined by the window size
            while (peekable.CanPeek(lastIndex))
            {
                if (lastIndex == 0)
                {
                    break;
                }

                var firstInInterval = peekable.Peek(0);
                var lastInInterval = peekable.Peek(lastIndex);

                // Equal timestamps fall through both branches and yield nothing for this position.
                if (firstInInterval.Timestamp < lastInInterval.Timestamp)
                {
                    // Have not reached the last sample yet, calculate speed
                    yield return CreateVelocity(displayPlaneProvider, firstInInterval, peekable.Peek(midIndex), lastInInterval);

                }
                else if (firstInInterval.Timestamp > lastInInterval.Timestamp) // Handle timestamp wrap around by recalculating distance with swapped samples
                {
                    yield return CreateVelocity(displayPlaneProvider, lastInInterval, peekable.Peek(midIndex), firstInInterval);
                }

                // Moves the window one sample forward.
                peekable.MoveNext();
            }

            // We didn't have enough data left to do anything useful, gen NotFound for remainders
            for (int i = midIndex; i < lastIndex; i++)
            {
                yield return CreateUnknownVelocity(peekable.Peek(i));
            }
        }

        private static IEnumerable<GazeVelocity> CreateUnknownVelocities(IEnumerator<GazeData> peekable)
        {
            while (peekable.MoveNext())
            {
                yield return CreateUnknownVelocity(peekable.Current);
            }
        }

        private static GazeVelocity CreateUnknownVelocity(GazeData gazeData)
        {
            return new GazeVelocity(gazeData);
        }

        /// <summary>
        /// Returns null when the helper rejects the input (NaN angle or no positive time span) and
        /// logs the error.
        /// </summary>
        private static GazeVelocity CreateVelocity(IDisplayPlaneProvider displayPlaneProvider, GazeData firstInInterval, GazeData mid, GazeData lastInInterval)
        {
            try
            {
                var angleVelocityInDegreesPerSecond = GazeVelocityCalculatorHelper.GetAngleVelocityInDegreesPerSecond(displayPlaneProvider, firstInInterval, mid, lastInInterval);
                return new GazeVelocity(mid, angleVelocityInDegreesPerSecond);
            }
            catch (ArgumentException argex)
            {
                Log.Error(argex.Message, argex);
                return null;
            }
        }
    }
}
