/*
 * Splits a peekable gaze stream into runs of samples that share the same validity. Both iterators
 * advance the one shared enumerator, so alternating calls walk the stream run by run.
 */
using System.Collections.Generic;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public static class GazeDataTransformExtensions
    {
        public static IEnumerator<GazeData> GetValidListIterator(this NPeekableEnumerator<GazeData> iterator)
        {
            return iterator.GetIterator(true);
        }

        public static IEnumerator<GazeData> GetInvalidListIterator(this NPeekableEnumerator<GazeData> iterator)
        {
            return iterator.GetIterator(false);
        }

        private static IEnumerator<GazeData> GetIterator(this NPeekableEnumerator<GazeData> iterator, bool validStateToSelect)
        {
            // Checking the next sample before MoveNext leaves the first sample of the other
            // validity unread, ready for the next run. The method is lazy, so nothing advances
            // until the result is enumerated.
            while (iterator.HasNext() && iterator.PeekNext().IsValid == validStateToSelect)
            {
                iterator.MoveNext();
                yield return iterator.Current;
            }
        }
    }
}
