/*
 * Holds a time interval, an eye-movement label and a display-area point in readonly fields, and
 * compares items by value across all three. CloneWithNewEyeMovement gives a relabelled copy and
 * leaves the source item unchanged. Contains passes the timestamp test on to the interval. The ==
 * and != operators, both Equals overloads and GetHashCode are built on the same three fields, so
 * equal items also hash equal.
 */
using System;
using System.Globalization;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.Time;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public class FilteredGazeDataItem
    {
        private readonly TimeInterval _timeInterval;
        private readonly EyeMovementType _eyeMovement;
        private readonly DiuPoint _gazePoint;

        public FilteredGazeDataItem(TimeInterval timeInterval, EyeMovementType eyeMovement, DiuPoint gazePoint)
        {
            _timeInterval = timeInterval;
            _eyeMovement = eyeMovement;
            _gazePoint = gazePoint;
        }

        public TimeInterval Time
        {
            get { return _timeInterval; }
        }

        public EyeMovementType EyeMovement
        {
            get { return _eyeMovement; }
        }

        public DiuPoint Location
        {
            get { return _gazePoint; }
        }

        /// <summary>
        /// The static object.Equals returns true when both sides are null and false when only one
        /// is null. Otherwise it calls the Equals(object) override, so the operators never throw on
        /// null.
        /// </summary>
        public static bool operator ==(FilteredGazeDataItem left, FilteredGazeDataItem right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FilteredGazeDataItem left, FilteredGazeDataItem right)
        {
            return !Equals(left, right);
        }

        public bool Contains(long timestamp)
        {
            return _timeInterval.Contains(timestamp);
        }

        public FilteredGazeDataItem CloneWithNewEyeMovement(EyeMovementType eyeMovement)
        {
            return new FilteredGazeDataItem(_timeInterval, eyeMovement, _gazePoint);
        }

        public bool Equals(FilteredGazeDataItem obj)
        {
            // The cast makes this a plain reference null check instead of a call to the overloaded
            // == operator defined above.
            if ((object)obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The static Equals boxes both enum values and compares them by value.
            return Time.Equals(obj.Time) && Equals(obj._eyeMovement, _eyeMovement) && obj.Location.Equals(Location);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact type check means an instance of a subclass never equals a plain instance,
            // which keeps equality symmetric.
            if (obj.GetType() != typeof(FilteredGazeDataItem))
            {
                return false;
            }
            return Equals((FilteredGazeDataItem)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication by 397 wrap on overflow instead of throwing.
                int result = Time.GetHashCode();
                result = (result*397) ^ _eyeMovement.GetHashCode();
                return (result*397) ^ Location.GetHashCode();
            }
        }

        public override string ToString()
        {
            // The current culture is used, so the way the interval and the point are shown can
            // change with the locale.
            return "[interval: {0}; type: {1}; at: {2}]".Format(CultureInfo.CurrentCulture, Time, EyeMovement, Location);
        }
    }
}
