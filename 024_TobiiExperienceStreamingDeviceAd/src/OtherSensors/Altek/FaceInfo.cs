/*
 * Plain data classes that FaceInfoParser fills from each JSON object; property names, underscores
 * included, are the names the JSON values bind to.
 */
namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    internal class FaceInfo
    {
        public int Total_Faces { get; set; }

        public Face[] Faces { get; set; }
    }

    internal class Face
    {
        public int Distance_MM { get; set; }
        
        public Coordinates Coordinates_Normalized { get; set; }
        
        public Box Bounding_Box { get; set; }

        public Rotation Rotation { get; set; }
    }

    internal class Coordinates
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    internal class Box
    {
        public double Width_Normalized { get; set; }
        
        public double Height_Normalized { get; set; }
    }

    /// <summary>
    /// LowPowerHeadPoseStream treats these whole numbers as degrees and converts them to radians,
    /// flipping the sign of Yaw.
    /// </summary>
    internal class Rotation
    {
        public int Yaw { get; set; }
        public int Pitch { get; set; }
        public int Roll { get; set; }
    }
}
