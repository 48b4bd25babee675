/*
 * Holds one frame of face data: 23 AU values, rotation, position, eye direction and landmark
 * points keyed by id. The binary form written by WriteTo and read by ReadFrom starts with a
 * version number. It then has four length-prefixed float arrays, a point count and each point's 36
 * bytes. The default constructor builds the full set of default points, and FromByteArray starts
 * from that instance before ReadFrom replaces every field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tobii.AvatarCommunication.Utilities;

namespace Tobii.AvatarCommunication.FaceData
{
    public class FacialLandmarksData
    {
        /// <summary>
        /// ReadFrom rejects any stream whose leading version differs from this value.
        /// </summary>
        public static int Version { get; set; } = 104;

        /// <summary>
        /// These eight groups produce 3+14+6+10+5+1+5+17 = 61 default points.
        /// </summary>
        private static readonly PointGroupDefinition[] defaultGroups = new[]
        {
            new PointGroupDefinition( 2).Init( 1, 2, 3 ),
            new PointGroupDefinition( 3).Init( 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 ),
            new PointGroupDefinition( 4).Init( 1, 2, 3, 4, 5, 6 ),
            new PointGroupDefinition( 8).Init( 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 ),
            new PointGroupDefinition( 9).Init( 3, 4, 5, 12, 15 ),
            new PointGroupDefinition(13).Init(17 ),
            new PointGroupDefinition(14).Init(21, 22, 23, 24, 25 ),
            new PointGroupDefinition(15).Init(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 )
        };

        public Dictionary<int, FacialLandmarkPoint> Points { get; set; }

        public float[] AU = new float[23];
        public float[] rot = new float[3];
        public float[] pos = new float[3];
        public float[] eyeDir = new float[2];

        public static int SizeOf
        {
            // A default instance is built and serialized on every call. That gives 4 + 96 + 16 +
            // 16 + 12 + 4 + 61 × 36 = 2344 bytes.
            get
            {
                return new FacialLandmarksData().ToByteArray().Length;
            }
        }

        public FacialLandmarksData()
        {
            var list = new List<FacialLandmarkPoint>();
            foreach (var group in defaultGroups)
            {
                foreach (var index in group.Indexes)
                {
                    list.Add(new FacialLandmarkPoint(group.Number, index));
                }
            }
            Points = list.ToDictionary((p) => p.Id);
        }

        public FacialLandmarksData(float[] AU, float[] rot, float[] pos, float[] eyeDir, FacialLandmarkPoint[] points)
        {
            // CopyArray keeps the fixed array sizes, truncating longer input and zero-filling
            // shorter input.
            SerializationUtils.CopyArray(AU, this.AU);
            SerializationUtils.CopyArray(rot, this.rot);
            SerializationUtils.CopyArray(pos, this.pos);
            SerializationUtils.CopyArray(eyeDir, this.eyeDir);
            // ToDictionary throws if two points share an id.
            Points = points.ToDictionary((p) => p.Id);
        }

        public FacialLandmarksData(float[] AU, float[] rot, float[] pos, float[] eyeDir, int[] rel2Dgroups, int[] rel2Dindices, int[] rel3Dgroups, int[] rel3Dindices, float[] rel3Dpositions, float[] rel3Dquality, int[] rel3Ddefined, int[] rel3Ddetected)
        {
            SerializationUtils.CopyArray(AU, this.AU);
            SerializationUtils.CopyArray(rot, this.rot);
            SerializationUtils.CopyArray(pos, this.pos);
            SerializationUtils.CopyArray(eyeDir, this.eyeDir);
            // Points are built only up to the shortest of the eight arrays. Positions are read as
            // x, y, z triples starting at i * 3.
            int count = new int[]{ rel2Dgroups.Length, rel2Dindices.Length, rel3Dgroups.Length, rel3Dindices.Length,
                rel3Dpositions.Length, rel3Dquality.Length, rel3Ddefined.Length, rel3Ddetected.Length }.Min();
            var list = new List<FacialLandmarkPoint>();
            for (var i = 0; i < count; i++)
            {
                // Group and index come from the 2D arrays; the 3D group and index arrays only
                // limit the count.
                list.Add(new FacialLandmarkPoint(rel2Dgroups[i], rel2Dindices[i],
                    rel3Dpositions[i * 3], rel3Dpositions[i * 3 + 1], rel3Dpositions[i * 3 + 2],
                    rel3Dquality[i], rel3Ddefined[i], rel3Ddetected[i]));
            }
            Points = list.ToDictionary((p) => p.Id);
        }

        public FacialLandmarkPoint GetPoint(int id)
        {
            // Returns null instead of throwing for an unknown id.
            return Points.ContainsKey(id) ? Points[id] : null;
        }

        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            {
                WriteTo(stream);
                var data = new byte[stream.Length];
                // GetBuffer can be longer than the written data, so only Length bytes are copied.
                Array.Copy(stream.GetBuffer(), data, stream.Length);
                return data;
            }
        }

        public static FacialLandmarksData FromByteArray(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return new FacialLandmarksData().ReadFrom(stream);
            }
        }

        public void WriteTo(Stream stream)
        {
            stream.Write(Version);
            stream.Write(AU);
            stream.Write(rot);
            stream.Write(pos);
            stream.Write(eyeDir);

            stream.Write(Points.Values.Count);
            // Points are written in dictionary enumeration order, and ReadFrom keys them by id
            // again.
            foreach (var p in Points.Values)
            {
                p.WriteTo(stream);
            }
        }

        public FacialLandmarksData ReadFrom(Stream stream)
        {
            int version = stream.ReadInt32();
            if (version != Version)
            {
                throw new FormatException(String.Format("Received facial landmarks ver.{0}, expected ver.{1}.", version, Version));
            }
            // These arrays take whatever lengths the stream holds, so they can differ from the
            // default sizes.
            AU = stream.ReadArrayOfFloat();
            rot = stream.ReadArrayOfFloat();
            pos = stream.ReadArrayOfFloat();
            eyeDir = stream.ReadArrayOfFloat();

            var count = stream.ReadInt32();
            // A negative count, or one above the remaining byte count on a seekable stream, is
            // rejected before any points are allocated.
            if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
            {
                throw new FormatException(String.Format("Invalid facial landmark point count {0}.", count));
            }

            var list = new List<FacialLandmarkPoint>();
            for (var i = 0; i < count; i++)
            {
                var point = new FacialLandmarkPoint();
                point.ReadFrom(stream);
                list.Add(point);
            }
            Points = list.ToDictionary((p) => p.Id);
            return this;
        }
    }
}
