/*
 * Snapshot of one gaze sample copied out of an IGazeDataItem for data-contract serialization. Its
 * private fields carry the DataMember attributes and are filled once in the constructor; the
 * properties only read them, so the object stays unchanged after creation.
 */
using System.Runtime.Serialization;
using System.Windows;

namespace Tobii.QuavaRia.Common.Data
{
    [DataContract(Namespace = "")]
    public sealed class RawGazeDataItem
    {
        /// <summary>
        /// Fields rather than properties carry DataMember, so renaming a field changes the
        /// serialized element name.
        /// </summary>
        [DataMember]
        private double _distanceLeftEye; // In mm
        [DataMember]
        private double _distanceRightEye; // In mm
        [DataMember]
        private Point _cameraLeftEye; // In same as PixelCoordinates.
        [DataMember]
        private Point _cameraRightEye; // In same as PixelCoordinates.
        [DataMember]
        private EyeValidity _validityLeftEye;
        [DataMember]
        private EyeValidity _validityRightEye;
        [DataMember]
        private Point _relativeLeftEyeGazePos;
        [DataMember]
        private Point _relativeRightEyeGazePos;
        [DataMember]
        private Point _relativeGazePos;

        /// <summary>
        /// Reads item without a null check, so a null argument throws. Timestamp, pupil diameters
        /// and TrackedEye are not copied, so they are absent from the serialized form.
        /// </summary>
        public RawGazeDataItem(IGazeDataItem item)
        {
            _distanceLeftEye = item.DistanceLeftEye;
            _distanceRightEye = item.DistanceRightEye;
            _cameraLeftEye = item.CameraLeftEye;
            _cameraRightEye = item.CameraRightEye;
            _validityLeftEye = item.ValidityLeftEye;
            _validityRightEye = item.ValidityRightEye;
            // The item's Screen points are stored under Relative names, so RelativeGazePos returns
            // the source's ScreenGazePoint.
            _relativeLeftEyeGazePos = item.ScreenLeftEye;
            _relativeRightEyeGazePos = item.ScreenRightEye;
            _relativeGazePos = item.ScreenGazePoint;
        }

        public double DistanceLeftEye
        {
            get { return _distanceLeftEye; }
        }

        public double DistanceRightEye
        {
            get { return _distanceRightEye; }
        }

        public Point CameraLeftEye
        {
            get { return _cameraLeftEye; }
        }

        public Point CameraRightEye
        {
            get { return _cameraRightEye; }
        }
        
        public EyeValidity ValidityLeftEye
        {
            get { return _validityLeftEye; }
        }

        public EyeValidity ValidityRightEye
        {
            get { return _validityRightEye; }
        }

        public Point RelativeLeftEyeGazePos
        {
            get { return _relativeLeftEyeGazePos; }
        }

        public Point RelativeRightEyeGazePos
        {
            get { return _relativeRightEyeGazePos; }
        }

        public Point RelativeGazePos
        {
            get { return _relativeGazePos; }
        }
    }
}
