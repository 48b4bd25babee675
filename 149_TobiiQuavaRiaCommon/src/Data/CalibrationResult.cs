/*
 * Holds the outcome of a calibration: the calibration points, per-eye point lists keyed by Point,
 * one-eyed detection and an integer grade, serializable by data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace Tobii.QuavaRia.Common.Data
{
    [DataContract]
    public sealed class CalibrationResult
    {
        public static CalibrationResult Empty
        {
            get
            {
                // Builds a new instance on each call, so callers may fill its collections without
                // affecting other empties; it reports Eye.Both, not one-eyed, and grade 0.
                return new CalibrationResult(new List<Point>(), new Dictionary<Point, List<Point>>(),
                    new Dictionary<Point, List<Point>>(), false, Eye.Both, 0);
            }
        }

        public CalibrationResult(List<Point> calibPoints, Dictionary<Point, List<Point>> lEye,
            Dictionary<Point, List<Point>> rEye, bool isOneEyed, Eye detectedEye, int grade)
        {
            // Stores the given collections by reference, so later changes made by the caller show
            // through here.
            CalibPoints = calibPoints;
            DataLeftEye = lEye;
            DataRightEye = rEye;
            IsOneEyed = isOneEyed;
            DetectedEye = detectedEye;
            Grade = grade;
        }

        [DataMember]
        public bool IsOneEyed { get; set; }

        [DataMember]
        public Eye DetectedEye { get; set; }

        [DataMember]
        public List<Point> CalibPoints { get; set; }

        [DataMember]
        public Dictionary<Point, List<Point>> DataLeftEye { get; set; }

        [DataMember]
        public Dictionary<Point, List<Point>> DataRightEye { get; set; }

        [DataMember]
        public int Grade { get; set; }
    }
}
