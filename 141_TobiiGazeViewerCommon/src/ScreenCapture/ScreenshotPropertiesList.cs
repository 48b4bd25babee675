namespace Tobii.GazeViewer.Common.ScreenCapture
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The screenshots of the current recording in order of time. The screen recorder adds to it
    /// while the viewer and the animation read from it, so every access is locked.
    /// </summary>
    public sealed class ScreenshotPropertiesList : IDisposable
    {
        private static readonly Lazy<ScreenshotPropertiesList> LazyInstance = new Lazy<ScreenshotPropertiesList>(() => new ScreenshotPropertiesList());

        private readonly List<ScreenshotProperties> _screenshots = new List<ScreenshotProperties>();

        private ScreenshotPropertiesList()
        {
        }

        public static ScreenshotPropertiesList Instance
        {
            get { return LazyInstance.Value; }
        }

        public bool IsEmpty
        {
            get
            {
                lock (_screenshots)
                {
                    return _screenshots.Count == 0;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_screenshots)
                {
                    return _screenshots.Count;
                }
            }
        }

        /// <summary>
        /// Adds a screenshot at its place in time.
        /// </summary>
        public void Add(ScreenshotProperties screenshot)
        {
            lock (_screenshots)
            {
                var index = _screenshots.FindLastIndex(existing => existing.Timestamp <= screenshot.Timestamp);
                _screenshots.Insert(index + 1, screenshot);
            }
        }

        /// <summary>
        /// The screenshot at <paramref name="index"/>, or null when there is none there.
        /// </summary>
        public ScreenshotProperties Get(int index)
        {
            lock (_screenshots)
            {
                return index >= 0 && index < _screenshots.Count ? _screenshots[index] : null;
            }
        }

        /// <summary>
        /// The index of the screenshot taken nearest to <paramref name="timestamp"/>; -1 when
        /// there are none.
        /// </summary>
        public int FindClosestIndex(long timestamp)
        {
            lock (_screenshots)
            {
                var closest = -1;
                for (var i = 0; i < _screenshots.Count; i++)
                {
                    if (closest < 0 || Math.Abs((double)_screenshots[i].Timestamp - timestamp) < Math.Abs((double)_screenshots[closest].Timestamp - timestamp))
                    {
                        closest = i;
                    }
                }

                return closest;
            }
        }

        public void Clear()
        {
            lock (_screenshots)
            {
                _screenshots.Clear();
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
