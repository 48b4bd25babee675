using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Tobii.QuavaRia.Client.Utilities;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// The CalibrationResult class returned at the end of each calibration.
    /// </summary>
    /// <seealso cref="Tobii.QuavaRia.Client.Calibration"/>
    public sealed class CalibrationResult : IEquatable<CalibrationResult>
    {
        /// <summary>
        /// An empty Calibration Result
        /// </summary>
        public static CalibrationResult Empty
        {
            // Each read builds a new instance, so compare results with Equals, never by reference.
            get { return new CalibrationResult(); }
        }

        /// <summary>
        /// Collections start empty rather than null, so code reading an Empty result can enumerate
        /// it without null checks.
        /// </summary>
        private CalibrationResult()
        {
            CalibrationPoints = new List<Point>().AsReadOnly();
            DataLeftEye = new ReadOnlyDictionary<Point, ReadOnlyCollection<Point>>(new Dictionary<Point, ReadOnlyCollection<Point>>());
            DataRightEye = new ReadOnlyDictionary<Point, ReadOnlyCollection<Point>>(new Dictionary<Point, ReadOnlyCollection<Point>>());
            IsOneEyed = false;
            DetectedEye = Eye.Both;
            Grade = 0;
        }

        internal CalibrationResult(Common.Data.CalibrationResult result)
        {
            // AsReadOnly wraps the server list without copying it. The result's collections must
            // not be null.
            CalibrationPoints = result.CalibPoints.AsReadOnly();
            // ToDictionary builds a new dictionary, but each point list is only wrapped, not
            // copied.
            var dataLeftEye = result.DataLeftEye.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.AsReadOnly());
            DataLeftEye = new ReadOnlyDictionary<Point, ReadOnlyCollection<Point>>(dataLeftEye);
            var dataRightEye = result.DataRightEye.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.AsReadOnly());
            DataRightEye = new ReadOnlyDictionary<Point, ReadOnlyCollection<Point>>(dataRightEye);
            IsOneEyed = result.IsOneEyed;
            // Maps the server Eye enum to the client enum by EnumHelper, so both enums must keep
            // matching members.
            DetectedEye = EnumHelper.ConvertEnumToEnum<Common.Data.Eye, Eye>(result.DetectedEye);
            Grade = result.Grade;
        }

        #region Properties
        /// <summary>
        /// Indicates whether this result is calibrated only for 1 eye or not.
        /// </summary>
        public bool IsOneEyed { get; private set; }

        /// <summary>
        /// Which eye or eyes were calibrated, Left/Right/Both
        /// </summary>
        public Eye DetectedEye { get; private set; }

        /// <summary>
        /// The points present on the calibration field.
        /// </summary>
        public ReadOnlyCollection<Point> CalibrationPoints { get; private set; }

        /// <summary>
        /// Raw screen-projected data from the left eye, target coordinates are relative to the screen.
        /// </summary>
        public ReadOnlyDictionary<Point, ReadOnlyCollection<Point>> DataLeftEye { get; private set; }

        /// <summary>
        /// Raw screen-projected data from the right eye, target coordinates are relative to the screen.
        /// </summary>
        public ReadOnlyDictionary<Point, ReadOnlyCollection<Point>> DataRightEye { get; private set; }

        /// <summary>
        /// Metric for the accuracy of the calibration result. Lower value indicates
        /// a better quality calibration. 
        /// </summary>
        public int Grade { get; private set; }
        #endregion
        #region Equals

        /// <summary>
        /// Returns true if e and the object are equal, respecting the equality definition.
        /// </summary>
        /// <param name="obj">Object which to compare to.</param>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // Same reference means equal, so the field comparison can be skipped.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // If parameter cannot be cast to CalibrationResult return false.
            CalibrationResult p = obj as CalibrationResult;
            // The exact type check keeps equality symmetric between two objects.
            if (ReferenceEquals(p, null) || GetType() != obj.GetType())
            {
                return false;
            }

            // Return true if the fields match:
            return Equals(p);
        }

        /// <summary>
        /// Returns true if CalibrationResults are equal, respecting the equality definition.
        /// </summary>
        /// <param name="other">A CalibrationResult to be compared to.</param>
        public bool Equals(CalibrationResult other)
        {
            // If CalibrationResult parameter is null return false:
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Flags, grade and all three counts are compared before any element is read.
            bool areEqual = true;
            // Return true if the fields match:
            areEqual = areEqual && IsOneEyed.Equals(other.IsOneEyed)
                                && DetectedEye.Equals(other.DetectedEye)
                                && Grade.Equals(other.Grade)
                                && CalibrationPoints.Count.Equals(other.CalibrationPoints.Count)
                                && DataLeftEye.Count.Equals(other.DataLeftEye.Count)
                                && DataRightEye.Count.Equals(other.DataRightEye.Count);

            for (int i = 0; i < CalibrationPoints.Count; i++)
            {
                areEqual = areEqual && CalibrationPoints[i].Equals(other.CalibrationPoints[i]);
            }
            // Each key is looked up in the other result before its list is indexed. When the key
            // is missing, areEqual becomes false and the && stops the indexer from being reached.
            foreach (var calibPoint in DataLeftEye.Keys)
            {
                if (!areEqual)
                {
                    break;
                }

                areEqual = areEqual && other.DataLeftEye.ContainsKey(calibPoint);
                areEqual = areEqual && DataLeftEye[calibPoint].Count.Equals(other.DataLeftEye[calibPoint].Count);

                for (int i = 0; i < DataLeftEye[calibPoint].Count; i++)
                {
                    if (!areEqual)
                    {
                        break;
                    }

                    areEqual = areEqual && DataLeftEye[calibPoint][i].Equals(other.DataLeftEye[calibPoint][i]);
                }
            }
            // Same walk for the right eye. Once any earlier check has failed, the loop breaks
            // early.
            foreach (var calibPoint in DataRightEye.Keys)
            {
                if (!areEqual)
                {
                    break;
                }

                areEqual = areEqual && other.DataRightEye.ContainsKey(calibPoint);
                areEqual = areEqual && DataRightEye[calibPoint].Count.Equals(other.DataRightEye[calibPoint].Count);
                for (int i = 0; i < DataRightEye[calibPoint].Count; i++)
                {
                    if (!areEqual)
                    {
                        break;
                    }

                    areEqual = areEqual && DataRightEye[calibPoint][i].Equals(other.DataRightEye[calibPoint][i]);
                }
            }
            return areEqual;
        }

        /// <summary>
        /// Returns the hash code of the CalibrationResult
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing.
            unchecked
            {
                int hashCode = IsOneEyed.GetHashCode();
                hashCode = (hashCode * 397) ^ DetectedEye.GetHashCode();
                hashCode = (hashCode * 397) ^ (CalibrationPoints != null ? CalibrationPoints.Count : 0);
                hashCode = (hashCode * 397) ^ (DataLeftEye != null ? DataLeftEye.Count : 0);
                hashCode = (hashCode * 397) ^ (DataRightEye != null ? DataRightEye.Count : 0);
                hashCode = (hashCode * 397) ^ Grade;
                return hashCode;
            }
        }
        # endregion
    }
}
