/*
 * Holds a snapshot of fixations and maps times to ranges of array indices, for static frames or
 * for video playback. SetTimeInterval narrows the active range to a start and an end index. Video
 * frames keep a fade index and a current index that move forward between calls, and stepping back
 * in time resets them. Each query returns a GazePlotCollection that lazily yields GazePlotFixation
 * values sized in pixels, numbered from the range start and with lengths cut off at the frame
 * time. The searches walk indices in order, so their results match time ranges only when fixations
 * are stored in time order.
 */
namespace Tobii.GazeViewer.Common.EyeTracking.GazePlots
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
    using Tobii.GazeViewer.Common.Time;

    public class GazePlotImage : IGazePlotPlayer, IGazePlotImage
    {
        #region Fields

        private readonly int _width;
        private readonly int _height;
        private readonly Fixation[] _fixations;
        /// <summary>
        /// Longest fixation in the active range; GazePlotImageBuilder scales marker sizes by it and
        /// returns no image while it is 0.
        /// </summary>
        private long _maxFixationLength;
        /// <summary>
        /// First index of the active range: 0 from the public constructor (-1 with no fixations)
        /// and narrowed by SetTimeInterval, where it can exceed the end index when an interval
        /// holds no fixation.
        /// </summary>
        private int _startFrameIndex;
        private int _endFrameIndex;
        /// <summary>
        /// Newest fixation reached in video playback; start index - 1 means none yet.
        /// </summary>
        private int _currentFrameIndex;
        /// <summary>
        /// Oldest fixation still inside the fade window during video playback.
        /// </summary>
        private int _fadeFrameIndex;
        private long _microsecondsUntilFade;
        /// <summary>
        /// Timestamp of the last video frame; a request for an earlier timestamp resets playback.
        /// </summary>
        private long _currentFrameTime;
        /// <summary>
        /// Earliest fixation start, or the start of the last interval set; long.MaxValue when built
        /// from no fixations.
        /// </summary>
        private long _intervalStartTime;

        #endregion

        #region Constructors
        
        public GazePlotImage(
            int width,
            int height,
            int secondsUntilFade,
            ICollection<Fixation> fixations)
        {
            this._microsecondsUntilFade = TimeProviderExtensions.ToMicrosecondTime(TimeSpan.FromSeconds(5));

            this._width = width;
            this._height = height;
            this._fixations = new Fixation[fixations.Count];
            this._intervalStartTime = long.MaxValue;
            
            var index = 0;
            foreach (var fixation in fixations)
            {
                this._fixations[index++] = fixation;

                var fixationEnd = fixation.Time.End;
                var startTime = fixation.Time.Start;
                // Negative durations count as 0, so the maximum never drops below 0.
                var fixationLength = Math.Max(0, fixationEnd - startTime);
                this._maxFixationLength = Math.Max(this._maxFixationLength, fixationLength);
                this._intervalStartTime = Math.Min(startTime, this._intervalStartTime);
            }

            this._microsecondsUntilFade = TimeProviderExtensions.ToMicrosecondTime(TimeSpan.FromSeconds(secondsUntilFade));

            this._endFrameIndex = this._fixations.Length - 1;
            // Example: 3 fixations give start 0 and end 2; no fixations give -1 and -1.
            this._startFrameIndex = Math.Min(this._endFrameIndex, 0);

            this._fadeFrameIndex = this._startFrameIndex;
            this._currentFrameIndex = this._startFrameIndex;
            this.ResetPlayer();
        }

        /// <summary>
        /// Used only by Copy, which sets the range fields itself; the fixation array is shared, not
        /// copied.
        /// </summary>
        private GazePlotImage(
            int width,
            int height,
            long microsecondsUntilFade,
            Fixation[] fixations)
        {
            this._width = width;
            this._height = height;
            this._microsecondsUntilFade = microsecondsUntilFade;
            this._fixations = fixations;
        }

        #endregion

        #region Public methods and properties

        public void SetTimeInterval(TimeInterval interval)
        {
            var endIndex = this._fixations.Length - 1;

            this._intervalStartTime = interval.Start;
            // Example: fixations spanning 0–100, 200–300 and 400–500 with interval 250–450 give
            // indices 1 and 2, the first fixation ending at or after 250 and the last starting at
            // or before 450, so partial overlaps count.
            var indices = this.MapTimeIntervalToIndexs(interval, endIndex, -1, -1);
            
            this._startFrameIndex = indices.Item1;
            this._endFrameIndex = indices.Item2;
            this._maxFixationLength = 0L;

            // Skipped when the search returned -1 for no fixations or a reversed interval, leaving
            // the maximum at 0.
            if (this._startFrameIndex >= 0)
            {
                for (var i = this._startFrameIndex; i <= this._endFrameIndex; i++)
                {
                    this._maxFixationLength = Math.Max(this._fixations[i].Time.End - this._fixations[i].Time.Start, this._maxFixationLength);
                }
            }

            this.ResetPlayer();
        }

        public IGazePlotCollection ConstructGazePlotForStaticFrame(long frame)
        {
            // Static frame: every fixation from the range start up to the last one starting at or
            // before frame, with no fading, because the back index equals the start index.
            return new GazePlotCollection(this, frame, this._startFrameIndex, this._startFrameIndex, this.MapTimeToIndex(frame, this._endFrameIndex, this._startFrameIndex - 1));
        }
        
        public IGazePlotCollection ConstructGazePlotForVideoFrame(long timestamp)
        {
            // The searches below resume from the stored indices and only move forward, so going
            // back in time must restart them.
            if (timestamp < this._currentFrameTime)
            {
                this.ResetPlayer();
            }

            // Example: with _microsecondsUntilFade at 5,000,000 and timestamp 7,000,000 the window
            // is 2,000,000 to 7,000,000, and fixations ending before 2,000,000 have faded out.
            var fadeStartTime = timestamp - this._microsecondsUntilFade;
            var indices = this.MapTimeIntervalToIndexs(new TimeInterval(fadeStartTime, timestamp), this._endFrameIndex, this._fadeFrameIndex, this._currentFrameIndex);
            
            this._fadeFrameIndex = indices.Item1;
            this._currentFrameIndex = indices.Item2;
            this._currentFrameTime = timestamp;
            // Passing the range start keeps numbering fixed: with start 0 and fade index 3, the
            // first fixation enumerated is numbered 4.
            return new GazePlotCollection(this, timestamp, this._startFrameIndex, this._fadeFrameIndex, this._currentFrameIndex);
        }

        public void ResetPlayer()
        {
            this._fadeFrameIndex = this._startFrameIndex;
            // Start - 1 means no fixation has been reached yet.
            this._currentFrameIndex = this._startFrameIndex - 1;
            this._currentFrameTime = this._intervalStartTime;
        }

        public GazePlotImage Copy()
        {
            var copy = new GazePlotImage(this._width, this._height, this._microsecondsUntilFade, this._fixations)
            {
                _maxFixationLength = this._maxFixationLength,
                _startFrameIndex = this._startFrameIndex,
                _endFrameIndex = this._endFrameIndex
            };
			
            // The copy begins playback at the start of the range instead of inheriting this
            // image's position.
            copy.ResetPlayer();
            
            return copy;
        }
        #endregion

        #region Private methods and properties

        /// <summary>
        /// Returns the first index from backIndex whose fixation ends at or after interval.Start
        /// (maxIndex + 1 if there is none) and, through MapTimeToIndex, the last index starting at
        /// or before interval.End; returns (-1, -1) for no fixations or a reversed interval.
        /// </summary>
        private Tuple<int, int> MapTimeIntervalToIndexs(TimeInterval interval, int maxIndex, int backIndex, int frontIndex)
        {
            var backResult = -1;
            var frontResult = -1;
            
            if (this._fixations.Length == 0 || interval.Start > interval.End)
            {
                return new Tuple<int, int>(backResult, frontResult);
            }

            while (backIndex <= maxIndex)
            {
                if(backIndex < 0)
                {
                    backIndex++;
                    continue;
                }

                if (this._fixations[backIndex].Time.End >= interval.Start)
                {
                    break;
                }
				
                backIndex++;
            }

            backResult = backIndex;
            frontResult = this.MapTimeToIndex(interval.End, maxIndex, frontIndex);
            
            return new Tuple<int, int>(backResult, frontResult);
        }

        /// <summary>
        /// Scans upward from minIndex + 1 and stops at the first fixation that starts after time,
        /// or past maxIndex, then returns the index before it; for a minIndex of -1 or more the
        /// result lies between minIndex and maxIndex.
        /// </summary>
        private int MapTimeToIndex(long time, int maxIndex, int minIndex)
        {
            var returnValue = minIndex;
            do
            {
                returnValue++;

                if (returnValue > maxIndex)
                {
                    break;
                }

                // Negative indices are stepped past without reading the array.
                if (returnValue < 0)
                {
                    returnValue++;
                    continue;
                }
                
                if (this._fixations[returnValue].Time.Start > time)
                {
                    break;
                }
            }
            while (true);

            return returnValue - 1;
        }

        #endregion

        #region GazePlotCollection

        /// <summary>
        /// Light view holding the image and its index bounds; properties read the image's fields
        /// live, so MaximumFixationLength reflects later SetTimeInterval calls.
        /// </summary>
        private class GazePlotCollection : IGazePlotCollection
        {
            #region Fields

            private readonly GazePlotImage _sequence;
            private readonly long _frameTime;
            private readonly int _startIndex;
            private readonly int _backIndex;
            private readonly int _frontIndex;

            #endregion

            #region Constructors
            
            public GazePlotCollection(GazePlotImage sequence, long frameTime, int startIndex, int backIndex, int frontIndex)
            {
                this._sequence = sequence;
                this._frameTime = frameTime;
                this._startIndex = startIndex;
                this._backIndex = backIndex;
                this._frontIndex = frontIndex;
            }

            #endregion

            #region Properties

            public int Width
            {
                get
                {
                    return this._sequence._width;
                }
            }

            public int Height
            {
                get
                {
                    return this._sequence._height;
                }
            }

            public long MaximumFixationLength
            {
                get
                {
                    return this._sequence._maxFixationLength;
                }
            }

            #endregion

            #region Public methods

            public IEnumerator<GazePlotFixation> GetEnumerator()
            {
                return new GazePlotCollectionEnumerator(this._sequence, this._frameTime, this._startIndex, this._backIndex, this._frontIndex);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            #endregion
        }

        #endregion

        #region GazePlotCollectionEnumerator

        private class GazePlotCollectionEnumerator : IEnumerator<GazePlotFixation>
        {
            #region Fields

            private readonly GazePlotImage _sequence;
            private readonly long _frameTime;
            private readonly int _startIndex;
            private readonly int _maxIndex;
            private readonly int _minIndex;
            private int _currentIndex;

            #endregion

            #region Constructors
            
            public GazePlotCollectionEnumerator(GazePlotImage sequence, long frameTime, int startIndex, int backIndex, int frontIndex)
            {
                this._sequence = sequence;
                this._frameTime = frameTime;
                this._startIndex = startIndex;

                // When back exceeds front the range is empty: both bounds become -1, Reset sets
                // the index to -2, and the first MoveNext fails.
                this._maxIndex = backIndex <= frontIndex ? Math.Min(frontIndex, this._sequence._fixations.Length - 1) : -1;
                this._minIndex = Math.Min(backIndex, this._maxIndex);

                this.Reset();
            }

            #endregion

            #region Properties

            public GazePlotFixation Current
            {
                get
                {
                    // A new GazePlotFixation is built on every read of Current.
                    return this.CreateGazePlotFixation(this._sequence._fixations[this._currentIndex], GazePlotCollectionEnumerator.CalculateFixationNumber(this._currentIndex, this._startIndex));
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            #endregion

            #region Public methods
            
            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                this._currentIndex++;

                // The last condition hides fixations before the range start, whose numbers would
                // be 0 or less.
                return this._currentIndex >= 0 && this._currentIndex <= this._maxIndex && this._currentIndex >= this._minIndex && GazePlotCollectionEnumerator.CalculateFixationNumber(this._currentIndex, this._startIndex) > 0;
            }

            public void Reset()
            {
                this._currentIndex = this._minIndex - 1;
            }

            #endregion

            #region Private methods and properties

            private static int CalculateFixationNumber(int currentIndex, int startIndex)
            {
                return currentIndex - startIndex + 1;
            }

            private GazePlotFixation CreateGazePlotFixation(Fixation fixation, int number)
            {
                // Cutting the end at the frame time makes a fixation still in progress grow during
                // playback: one from 1,000 to 5,000 has length 2,000 in a frame at 3,000.
                var fixationEndTime = Math.Min(fixation.Time.End, this._frameTime);
                var length = Math.Max(0, fixationEndTime - fixation.Time.Start);
                // Example: width 1920 and normalized X 0.25 give x 480.
                var x = (int)Math.Round(this._sequence._width * fixation.NormalizedGazePoint.X);
                var y = (int)Math.Round(this._sequence._height * fixation.NormalizedGazePoint.Y);
                
                return new GazePlotFixation(number, length, x, y);
            }

            #endregion
        }

        #endregion
    }
}
