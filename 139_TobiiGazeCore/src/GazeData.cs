/*
 * Immutable value holding one gaze sample: a timestamp, a tracking status, and a GazeDataEye for
 * each of the left and right eyes. The internal constructor builds it from the interop struct and
 * converts each eye through TobiiConverter. Equality compares all four members, and == and != both
 * route to Equals(GazeData).
 */
using System;
using Tobii.Gaze.Core.Internal;
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// Structure containing gaze data for both eyes.
    /// </summary>
    public struct GazeData
    {
        public GazeData(long timestamp, TrackingStatus trackingStatus, GazeDataEye left, GazeDataEye right)
        {
            _timestamp = timestamp;
            _trackingStatus = trackingStatus;
            _left = left;
            _right = right;
        }

        internal GazeData(InternalGazeData internalGazeData)
            : this(
                internalGazeData.Timestamp,
                internalGazeData.TrackingStatus,
                TobiiConverter.ToGazeDataEye(internalGazeData.Left),
                TobiiConverter.ToGazeDataEye(internalGazeData.Right))
        {
        }

        public long Timestamp
        {
            get { return _timestamp; }
        }

        public TrackingStatus TrackingStatus
        {
            get { return _trackingStatus; }
        }

        public GazeDataEye Left
        {
            get { return _left; }
        }

        public GazeDataEye Right
        {
            get { return _right; }
        }

        public static bool operator ==(GazeData gazeData1, GazeData gazeData2)
        {
            return gazeData1.Equals(gazeData2);
        }

        public static bool operator !=(GazeData gazeData1, GazeData gazeData2)
        {
            return !gazeData1.Equals(gazeData2);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            // Null or a boxed value of another type gives false; a boxed GazeData is unboxed and
            // compared by value.
            return obj is GazeData && Equals((GazeData) obj);
        }

        public bool Equals(GazeData other)
        {
            // Timestamp and status are compared first, so samples that differ there are rejected
            // before the two per-eye comparisons run.
            return (Timestamp == other.Timestamp) &&
                   (TrackingStatus == other.TrackingStatus) &&
                   Right.Equals(other.Right) &&
                   Left.Equals(other.Left);
        }

        public override int GetHashCode()
        {
            // The hash uses only the two eye values. Samples equal under Equals still hash alike,
            // while samples that differ only in timestamp or status share a hash.
            var hash = _left.GetHashCode();
            hash ^= _right.GetHashCode();
            return hash;
        }

        private readonly long _timestamp;

        private readonly TrackingStatus _trackingStatus;

        private readonly GazeDataEye _left;

        private readonly GazeDataEye _right;
    }
}
