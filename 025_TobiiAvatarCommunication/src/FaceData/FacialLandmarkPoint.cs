/*
 * Holds one facial landmark with its group, index, 3D position, quality and two integer flags. It
 * writes and reads itself as a fixed 36-byte sequence of ints and floats.
 */
using System.IO;
using Tobii.AvatarCommunication.Utilities;

namespace Tobii.AvatarCommunication.FaceData
{
    public class FacialLandmarkPoint
    {
        public int Id { get; set; }

        public int GroupNumber { get; set; }

        public int GroupIndex { get; set; }

        public Vector3Df Position { get; set; } = new Vector3Df();

        public float Quality { get; set; }

        public int Defined { get; set; }

        public int Detected { get; set; }

        public FacialLandmarkPoint()
        {
        }

        public FacialLandmarkPoint(int group, int index)
        {
            // The id packs group and index together. For example, group 3, index 14 gives 30014.
            Id = group * 10000 + index;
            GroupNumber = group;
            GroupIndex = index;
        }

        public FacialLandmarkPoint(int group, int index,
            float position_x, float position_y, float position_z, float quality, int defined, int detected)
            : this(group, index)
        {
            Position = new Vector3Df(position_x, position_y, position_z);
            Quality = quality;
            Defined = defined;
            Detected = detected;
        }

        internal void WriteTo(Stream stream)
        {
            // The order here must match ReadFrom: three ints, the 12-byte position, quality, then
            // two ints.
            stream.Write(Id);
            stream.Write(GroupNumber);
            stream.Write(GroupIndex);
            Position.WriteTo(stream);
            stream.Write(Quality);
            stream.Write(Defined);
            stream.Write(Detected);
        }

        /// <summary>
        /// Returns this so a new instance can be filled and used in one expression.
        /// </summary>
        internal FacialLandmarkPoint ReadFrom(Stream stream)
        {
            Id = stream.ReadInt32();
            GroupNumber = stream.ReadInt32();
            GroupIndex = stream.ReadInt32();
            Position = new Vector3Df().ReadFrom(stream);
            Quality = stream.ReadFloat();
            Defined = stream.ReadInt32();
            Detected = stream.ReadInt32();
            return this;
        }
    }
}
