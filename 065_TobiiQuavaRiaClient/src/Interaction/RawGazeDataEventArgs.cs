using System;
using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Common.Data;

namespace Tobii.QuavaRia.Client.Interaction
{
    /// <summary>
    /// An eye's position as the tracker's camera sees it, with its distance from the tracker in mm.
    /// </summary>
    public sealed class EyePosition
    {
        public EyePosition(double x, double y, double distance)
        {
            X = x;
            Y = y;
            Distance = distance;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Distance { get; private set; }
    }

    /// <summary>
    /// One raw gaze sample: per eye, its camera position, its gaze point and how valid the data is.
    /// </summary>
    public sealed class RawGazeDataEventArgs : EventArgs
    {
        internal RawGazeDataEventArgs(RawGazeDataItem item)
        {
            CameraLeftEye = new EyePosition(item.CameraLeftEye.X, item.CameraLeftEye.Y, item.DistanceLeftEye);
            CameraRightEye = new EyePosition(item.CameraRightEye.X, item.CameraRightEye.Y, item.DistanceRightEye);
            LeftEyeGazePosition = GazePoint.Convert(item.RelativeLeftEyeGazePos);
            RightEyeGazePosition = GazePoint.Convert(item.RelativeRightEyeGazePos);
            ValidityLeftEye = item.ValidityLeftEye.ConvertEnumToEnum<Common.Data.EyeValidity, EyeValidity>();
            ValidityRightEye = item.ValidityRightEye.ConvertEnumToEnum<Common.Data.EyeValidity, EyeValidity>();
        }

        public EyePosition CameraLeftEye { get; private set; }

        public EyePosition CameraRightEye { get; private set; }

        public GazePoint LeftEyeGazePosition { get; private set; }

        public GazePoint RightEyeGazePosition { get; private set; }

        public EyeValidity ValidityLeftEye { get; private set; }

        public EyeValidity ValidityRightEye { get; private set; }
    }

    public sealed class TrackedEyeChangedEventArgs : EventArgs
    {
        public TrackedEyeChangedEventArgs(Eye trackedEye)
        {
            TrackedEye = trackedEye;
        }

        public Eye TrackedEye { get; private set; }
    }
}
