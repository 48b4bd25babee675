/*
 * Read-only view of one eye tracker sample: timestamp, per-eye screen and camera points, pupil
 * diameters, distances and validity, the tracked eye and a combined screen gaze point.
 * RawGazeDataItem copies most of these for serialization.
 */
using System.Windows;
using Tobii.QuavaRia.Common.Data;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Common
{
    public interface IGazeDataItem
    {
        ulong Timestamp { get; }
        
        Point ScreenLeftEye { get; }
        Point ScreenRightEye { get; }
        
        Point CameraLeftEye { get; }
        Point CameraRightEye { get; }

        double PupilDiameterLeftEye { get; }
        double PupilDiameterRightEye { get; }
        double DistanceLeftEye { get; }
        double DistanceRightEye { get; }

        EyeValidity ValidityLeftEye { get; }
        EyeValidity ValidityRightEye { get; }

        Eye TrackedEye { get; }
        Point ScreenGazePoint { get; }
    }
}
