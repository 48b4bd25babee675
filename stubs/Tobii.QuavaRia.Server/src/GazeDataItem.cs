// Part of the replacement for the Tec server program: one gaze data sample of the stream library as the
// contracts' IGazeDataItem. Gaze points are in desktop pixels, camera positions in the tracker's normalized
// track box, distances in mm; a valid eye has the best validity (0), an invalid one the worst (4).
using System;
using System.Windows;
using Tobii.QuavaRia.Common;
using Tobii.QuavaRia.Common.Data;
using Tobii.StreamEngine;

namespace Tobii.QuavaRia.Server
{
    internal sealed class GazeDataItem : IGazeDataItem
    {
        public GazeDataItem(tobii_gaze_data_t data, Func<TobiiVector2, Point> toDesktop)
        {
            Timestamp = (ulong)data.timestamp_system_us;
            ScreenLeftEye = toDesktop(data.left.gaze_point_on_display_normalized_xy);
            ScreenRightEye = toDesktop(data.right.gaze_point_on_display_normalized_xy);
            CameraLeftEye = new Point(data.left.eye_position_in_track_box_normalized_xyz.x, data.left.eye_position_in_track_box_normalized_xyz.y);
            CameraRightEye = new Point(data.right.eye_position_in_track_box_normalized_xyz.x, data.right.eye_position_in_track_box_normalized_xyz.y);
            PupilDiameterLeftEye = data.left.pupil_diameter_mm;
            PupilDiameterRightEye = data.right.pupil_diameter_mm;
            DistanceLeftEye = data.left.gaze_origin_from_eye_tracker_mm_xyz.z;
            DistanceRightEye = data.right.gaze_origin_from_eye_tracker_mm_xyz.z;
            var leftValid = data.left.gaze_point_validity == tobii_validity_t.TOBII_VALIDITY_VALID;
            var rightValid = data.right.gaze_point_validity == tobii_validity_t.TOBII_VALIDITY_VALID;
            ValidityLeftEye = leftValid ? EyeValidity.Validity_0 : EyeValidity.Validity_4;
            ValidityRightEye = rightValid ? EyeValidity.Validity_0 : EyeValidity.Validity_4;
            TrackedEye = leftValid ? (rightValid ? Eye.Both : Eye.Left) : (rightValid ? Eye.Right : Eye.None);
            ScreenGazePoint = leftValid && rightValid
                ? new Point((ScreenLeftEye.X + ScreenRightEye.X) / 2, (ScreenLeftEye.Y + ScreenRightEye.Y) / 2)
                : leftValid ? ScreenLeftEye : ScreenRightEye;
        }

        public ulong Timestamp { get; private set; }
        public Point ScreenLeftEye { get; private set; }
        public Point ScreenRightEye { get; private set; }
        public Point CameraLeftEye { get; private set; }
        public Point CameraRightEye { get; private set; }
        public double PupilDiameterLeftEye { get; private set; }
        public double PupilDiameterRightEye { get; private set; }
        public double DistanceLeftEye { get; private set; }
        public double DistanceRightEye { get; private set; }
        public EyeValidity ValidityLeftEye { get; private set; }
        public EyeValidity ValidityRightEye { get; private set; }
        public Eye TrackedEye { get; private set; }
        public Point ScreenGazePoint { get; private set; }
    }
}
