/*
 * Immutable value holding one eye's gaze sample: eye position in millimetres from the tracker and
 * normalized within the track box, plus gaze point in millimetres from the tracker and normalized
 * on the display. It is built either from the four points directly or from a Stream Engine
 * EyeData, and equality compares all four points.
 */
using System;
using Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking
{
    public struct GazeEyeData
    {
        private readonly Point3D _eyePositionFromEyeTrackerMM;
        private readonly Point3D _eyePositionInTrackBoxNormalized;
        private readonly Point3D _gazePointFromEyeTrackerMM;
        private readonly Point2D _gazePointOnDisplayNormalized;

        public GazeEyeData(Point3D eyePositionFromEyeTrackerMM,
            Point3D eyePositionInTrackBoxNormalized,
            Point3D gazePointFromEyeTrackerMM,
            Point2D gazePointOnDisplayNormalized)
        {
            _eyePositionFromEyeTrackerMM = eyePositionFromEyeTrackerMM;
            _eyePositionInTrackBoxNormalized = eyePositionInTrackBoxNormalized;
            _gazePointFromEyeTrackerMM = gazePointFromEyeTrackerMM;
            _gazePointOnDisplayNormalized = gazePointOnDisplayNormalized;
        }

        /// <summary>
        /// The Stream Engine gaze origin fields become the eye position fields here, while the gaze
        /// point fields map by name.
        /// </summary>
        public GazeEyeData(EyeData eyeData)
        {
            _eyePositionFromEyeTrackerMM = eyeData.GazeOriginFromEyeTrackerMm;
            _eyePositionInTrackBoxNormalized = eyeData.GazeOriginInTrackBoxNormalized;
            _gazePointFromEyeTrackerMM = eyeData.GazePointFromEyeTrackerMm;
            _gazePointOnDisplayNormalized = eyeData.GazePointOnDisplayNormalized;
        }

        public Point3D EyePositionFromEyeTrackerMM
        {
            get { return _eyePositionFromEyeTrackerMM; }
        }

        public Point3D EyePositionInTrackBoxNormalized
        {
            get { return _eyePositionInTrackBoxNormalized; }
        }

        public Point3D GazePointFromEyeTrackerMM
        {
            get { return _gazePointFromEyeTrackerMM; }
        }

        public Point2D GazePointOnDisplayNormalized
        {
            get { return _gazePointOnDisplayNormalized; }
        }

        public static Boolean operator ==(GazeEyeData gazeDataEye1, GazeEyeData gazeDataEye2)
        {
            return gazeDataEye1.Equals(gazeDataEye2);
        }

        public static Boolean operator !=(GazeEyeData gazeDataEye1, GazeEyeData gazeDataEye2)
        {
            return !(gazeDataEye1.Equals(gazeDataEye2));
        }

        /// <summary>
        /// Null or any argument that is not a GazeEyeData is unequal; a boxed GazeEyeData is
        /// unboxed and compared point by point.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is GazeEyeData && Equals((GazeEyeData)obj);
        }

        /// <summary>
        /// Two samples are equal only when all four points are equal by their own Equals; == and !=
        /// both go through this.
        /// </summary>
        public bool Equals(GazeEyeData other)
        {
            return
                EyePositionFromEyeTrackerMM.Equals(other.EyePositionFromEyeTrackerMM)
                && EyePositionInTrackBoxNormalized.Equals(other.EyePositionInTrackBoxNormalized)
                && GazePointFromEyeTrackerMM.Equals(other.GazePointFromEyeTrackerMM)
                && GazePointOnDisplayNormalized.Equals(other.GazePointOnDisplayNormalized);
        }

        /// <summary>
        /// XOR of the four point hashes gives equal samples equal hashes; samples whose points are
        /// only swapped between fields get the same hash too.
        /// </summary>
        public override int GetHashCode()
        {
            return (EyePositionFromEyeTrackerMM.GetHashCode()
                ^ EyePositionInTrackBoxNormalized.GetHashCode()
                ^ GazePointFromEyeTrackerMM.GetHashCode()
                ^ GazePointOnDisplayNormalized.GetHashCode());
        }
    }
}
