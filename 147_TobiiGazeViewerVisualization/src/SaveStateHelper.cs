/*
 * Remembers the feature set and time range last stored, so callers can ask whether a new selection
 * differs from it. Initialize enables tracking and resets the baseline to None and
 * DateTime.MinValue, StoreData replaces the baseline, and Disable makes IsDirty report false until
 * Initialize runs again.
 */
using System;

namespace Tobii.GazeViewer.Visualization
{
    public class SaveStateHelper
    {
        [Flags]
        public enum Features
        {
            None = 0,
            Heatmap = 1,
            GazePlot = 2
        }

        private bool _isEnabled;

        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public Features ActiveFeatures { get; private set; }

        public bool IsDirty(Features activeFeatures, DateTime startTime, DateTime endTime)
        {
            if (!_isEnabled)
            {
                return false;
            }

            // Passing None skips the feature comparison, so only the times decide; e.g. with
            // Heatmap stored, a query with None and the same times returns false.
            if (ActiveFeatures == activeFeatures || activeFeatures == Features.None)
            {
                if (StartTime.CompareTo(startTime) == 0)
                {
                    return EndTime.CompareTo(endTime) != 0;
                }
                return true;
            }
            return true;
        }

        public void StoreData(Features activeFeatures, DateTime startTime, DateTime endTime)
        {
            ActiveFeatures = activeFeatures;
            StartTime = startTime;
            EndTime = endTime;
        }

        public void Disable()
        {
            _isEnabled = false;
        }

        public void Initialize()
        {
            ActiveFeatures = Features.None;
            StartTime = DateTime.MinValue;
            EndTime = DateTime.MinValue;
            _isEnabled = true;
        }
    }
}
