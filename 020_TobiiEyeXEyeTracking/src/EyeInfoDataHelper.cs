using System;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Builds the per-eye parts of an EyeInfoData from a stream engine gaze sample. Positions in
    /// millimetres go through the given transform from tracker to screen space.
    /// </summary>
    internal static class EyeInfoDataHelper
    {
        /// <summary>
        /// Which of the two eyes the validities mark valid.
        /// </summary>
        public static EyeConfiguration CreateEyesConfiguration(tobii_validity_t left, tobii_validity_t right)
        {
            var leftValid = left == tobii_validity_t.TOBII_VALIDITY_VALID;
            var rightValid = right == tobii_validity_t.TOBII_VALIDITY_VALID;

            if (leftValid && rightValid)
            {
                return EyeConfiguration.Both;
            }

            if (leftValid)
            {
                return EyeConfiguration.Left;
            }

            return rightValid ? EyeConfiguration.Right : EyeConfiguration.None;
        }

        /// <summary>
        /// The eye position is the eyeball centre.
        /// </summary>
        public static EyeInfo CreateEyeInfoBasedOnEyeballCenterFrom(tobii_gaze_data_eye_t eye, Func<Vector3, Vector3> toScreenSpace)
        {
            return CreateEyeInfo(eye, eye.eyeball_center_from_eye_tracker_mm_xyz, toScreenSpace);
        }

        /// <summary>
        /// The eye position is the gaze origin.
        /// </summary>
        public static EyeInfo CreateEyeInfoBasedOnGazeOriginFrom(tobii_gaze_data_eye_t eye, Func<Vector3, Vector3> toScreenSpace)
        {
            return CreateEyeInfo(eye, eye.gaze_origin_from_eye_tracker_mm_xyz, toScreenSpace);
        }

        private static EyeInfo CreateEyeInfo(tobii_gaze_data_eye_t eye, TobiiVector3 eyePositionFromEyeTrackerMm, Func<Vector3, Vector3> toScreenSpace)
        {
            return new EyeInfo(
                eye.gaze_point_on_display_normalized_xy.ToVector2(),
                toScreenSpace(eye.gaze_point_from_eye_tracker_mm_xyz.ToVector3()),
                eye.eye_position_in_track_box_normalized_xyz.ToVector3(),
                toScreenSpace(eyePositionFromEyeTrackerMm.ToVector3()));
        }
    }
}
