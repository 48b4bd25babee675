/*
 * Immutable value holding one eye's data: an eye position relative to the tracker and one
 * normalized in the track box, a gaze point relative to the tracker, and a gaze point normalized
 * on the display. The internal constructor converts each interop point through TobiiConverter,
 * three of them as Point3D and the display point as Point2D. Equality compares all four points
 * through their own Equals, and == and != call Equals(GazeDataEye). GazeData's equality relies on
 * this to compare its left and right eyes.
 */
using System;
using Tobii.Gaze.Core.Internal.DataTypes;
using Tobii.Gaze.Core.Internal;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// Structure containing gaze data for one eye.
    /// </summary>
    public struct GazeDataEye
    {
        public GazeDataEye(Point3D eyePositionFromEyeTrackerMM, Point3D eyePositionInTrackBoxNormalized,
                           Point3D gazePointFromEyeTrackerMM, Point2D gazePointOnDisplayNormalized)
        {
            _eyePositionFromEyeTrackerMM = eyePositionFromEyeTrackerMM;
            _eyePositionInTrackBoxNormalized = eyePositionInTrackBoxNormalized;
            _gazePointFromEyeTrackerMM = gazePointFromEyeTrackerMM;
            _gazePointOnDisplayNormalized = gazePointOnDisplayNormalized;
        }

        /// <summary>
        /// The interop points are converted field by field. The display gaze point is
        /// two-dimensional, so it goes through ToPoint rather than ToPoint3D.
        /// </summary>
        internal GazeDataEye(InternalGazeDataEye g)
            : this(
                TobiiConverter.ToPoint3D(g.EyePositionFromEyeTrackerMM),
                TobiiConverter.ToPoint3D(g.EyePositionInTrackBoxNormalized),
                TobiiConverter.ToPoint3D(g.GazePointFromEyeTrackerMM),
                TobiiConverter.ToPoint(g.GazePointOnDisplayNormalized))
        {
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

        public static bool operator ==(GazeDataEye gazeDataEye1, GazeDataEye gazeDataEye2)
        {
            return gazeDataEye1.Equals(gazeDataEye2);
        }

        public static bool operator !=(GazeDataEye gazeDataEye1, GazeDataEye gazeDataEye2)
        {
            return !gazeDataEye1.Equals(gazeDataEye2);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            // Null or a boxed value of another type gives false.
            return obj is GazeDataEye && Equals((GazeDataEye) obj);
        }

        public bool Equals(GazeDataEye other)
        {
            return EyePositionFromEyeTrackerMM.Equals(other.EyePositionFromEyeTrackerMM) &&
                   EyePositionInTrackBoxNormalized.Equals(other.EyePositionInTrackBoxNormalized) &&
                   GazePointFromEyeTrackerMM.Equals(other.GazePointFromEyeTrackerMM) &&
                   GazePointOnDisplayNormalized.Equals(other.GazePointOnDisplayNormalized);
        }

        public override int GetHashCode()
        {
            // XOR of the four point hashes. Equal values hash alike, and because XOR ignores
            // order, values whose points are only permuted also share a hash.
            return EyePositionFromEyeTrackerMM.GetHashCode() ^
                   EyePositionInTrackBoxNormalized.GetHashCode() ^
                   GazePointFromEyeTrackerMM.GetHashCode() ^
                   GazePointOnDisplayNormalized.GetHashCode();
        }

        private readonly Point3D _eyePositionFromEyeTrackerMM;

        private readonly Point3D _eyePositionInTrackBoxNormalized;

        private readonly Point3D _gazePointFromEyeTrackerMM;

        private readonly Point2D _gazePointOnDisplayNormalized;
    }
}
