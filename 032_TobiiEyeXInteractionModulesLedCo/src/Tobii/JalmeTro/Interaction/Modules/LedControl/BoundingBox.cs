/*
 * Axis-aligned 3D box with a validated min and max per axis, used as an IBounds implementation.
 * Translate, Scale and Union build new boxes through the validating constructor, so any result
 * with a minimum above its maximum throws; Transform instead rewrites this instance's own fields.
 * Containment tests are half-open, with the minimum inclusive and the maximum exclusive. Equality
 * and hashing compare all six coordinates.
 */
using System;
using System.Text;

namespace Tobii.JalmeTro.Interaction.Modules.LedControl
{
    [Serializable]
    internal class BoundingBox : IBounds
    {
        /// <summary>
        /// Zero-size box at the origin, returned by the LED-list ComputeBounds for an empty list.
        /// </summary>
        public static readonly BoundingBox Empty = new BoundingBox(0, 0, 0, 0, 0, 0);

        /// <summary>
        /// An equal min and max on an axis is allowed, which gives a flat or zero-size box.
        /// </summary>
        public BoundingBox(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            if (minX > maxX) throw new ArgumentException("minX must be less or equal to maxX");
            if (minY > maxY) throw new ArgumentException("minY must be less or equal to maxY");
            if (minZ > maxZ) throw new ArgumentException("minZ must be less or equal to maxZ");

            MinX = minX;
            MinY = minY;
            MinZ = minZ;
            
            MaxX = maxX;
            MaxY = maxY;
            MaxZ = maxZ;
        }

        public override string ToString()
        {
            return new StringBuilder()
                .Append(GetType())
                .Append("{")
                .Append("minX=").Append(MinX)
                .Append(", minY=").Append(MinY)
                .Append(", minZ=").Append(MinZ)
                .Append(", maxX=").Append(MaxX)
                .Append(", maxY=").Append(MaxY)
                .Append(", maxZ=").Append(MaxZ)
                .Append("}").ToString();
        }

        public Vector3 Min { get { return new Vector3 { X = MinX, Y = MinY, Z = MinZ }; }}
        public Vector3 Max { get { return new Vector3 { X = MaxX, Y = MaxY, Z = MaxZ }; }}
        public Vector3 Center { get { return new Vector3 { X = CenterX, Y = CenterY, Z = CenterZ }; } }

        public float MinX { get; private set; }
        public float MaxX { get; private set; }
        public float MinY { get; private set; }
        public float MaxY { get; private set; }
        public float MinZ { get; private set; }
        public float MaxZ { get; private set; }
        /// <summary>
        /// Midpoint per axis; for example, MinX 2 and MaxX 6 give 2 + 4/2 = 4.
        /// </summary>
        public float CenterX { get { return MinX + (MaxX - MinX) / 2.0f; } }
        public float CenterY { get { return MinY + (MaxY - MinY) / 2.0f; } }
        public float CenterZ { get { return MinZ + (MaxZ - MinZ) / 2.0f; } }

        public bool IsEmpty 
        { 
            get 
            {
                // The box is empty when at least two of the three axes have no extent, so a box
                // that is flat only along Z (X 0..4, Y 0..2, Z 1..1) is not empty, but a segment
                // or a point is.
                bool emptyX = MinX >= MaxX;
                bool emptyY = MinY >= MaxY;
                bool emptyZ = MinZ >= MaxZ;

                return (emptyX & emptyY) || (emptyX & emptyZ) || (emptyY & emptyZ);
            }
        }

        public bool ContainsX(float x)
        {
            // Max is exclusive, so a point lying exactly on MaxX falls outside.
            return (x >= MinX) && (x < MaxX);
        }

        public bool ContainsY(float y)
        {
            return (y >= MinY) && (y < MaxY);
        }

        public bool ContainsZ(float z)
        {
            return (z >= MinZ) && (z < MaxZ);
        }

        public bool Contains(IBounds other)
        {
            // Because maxima are exclusive, the coordinate checks reject any box that shares a max
            // value, including an equal copy; only the same instance returns true here.
            if (other == this)
                return true;

            return ContainsX(other.MinX) && ContainsX(other.MaxX) &&
                   ContainsY(other.MinY) && ContainsY(other.MaxY) &&
                   ContainsZ(other.MinZ) && ContainsZ(other.MaxZ);
        }

        public bool Contains(float x, float y)
        {
            return ContainsX(x) && ContainsY(y);
        }

        public bool Contains(float x, float y, float z)
        {
            return ContainsX(x) && ContainsY(y) && ContainsZ(z);
        }

        public IBounds Translate(float tx, float ty, float tz)
        {
            return new BoundingBox(MinX + tx, MinY + ty, MinZ + tz,
                                    MaxX + tx, MaxY + ty, MaxZ + tz);
        }

        public IBounds Scale(float uniformScale)
        {
            return Scale(uniformScale, uniformScale, uniformScale);
        }

        public IBounds Scale(float sx, float sy, float sz)
        {
            // Scales about the center by multiplying the half-extent of each axis; for example, X
            // 0..4 with sx 2 gives center 2 and half-extent 4, so the result is -2..6. A negative
            // factor makes min exceed max, and the constructor throws.
            float cx = CenterX, cy = CenterY, cz = CenterZ;
            float dx = sx * (MaxX - MinX) * 0.5f;
            float dy = sy * (MaxY - MinY) * 0.5f;
            float dz = sz * (MaxZ - MinZ) * 0.5f;

            float minx = cx - dx, miny = cy - dy, minz = cz - dz, 
                    maxx = cx + dx, maxy = cy + dy, maxz = cz + dz;

            return new BoundingBox(minx, miny, minz, maxx, maxy, maxz);
        }
        
        public IBounds Union(IBounds other)
        {
            // Gives the smallest box holding both: the per-axis minimum of the minima and the
            // maximum of the maxima.
            return new BoundingBox(Math.Min(MinX, other.MinX), Math.Min(MinY, other.MinY), Math.Min(MinZ, other.MinZ),
                                   Math.Max(MaxX, other.MaxX), Math.Max(MaxY, other.MaxY), Math.Max(MaxZ, other.MaxZ));
        }
        
        public Bounds Project(Vector3 planeNormal)
        {
            // The projected Min and Max become the 2D corners, so the Bounds constructor throws if
            // a projected Max coordinate lies below Min's.
            return new Bounds(Min.Project(planeNormal), Max.Project(planeNormal));
        }

        public void Transform(Matrix matrix)
        {
            // Only the Min and Max corners are transformed. They are then re-sorted per axis so
            // that min stays at or below max even when the matrix flips an axis, and the box is
            // changed in place.
            var min = Vector3.Transform(Min, matrix);
            var max = Vector3.Transform(Max, matrix);

            MinX = Math.Min(min.X, max.X);
            MinY = Math.Min(min.Y, max.Y);
            MinZ = Math.Min(min.Z, max.Z);
            
            MaxX = Math.Max(min.X, max.X);
            MaxY = Math.Max(min.Y, max.Y);
            MaxZ = Math.Max(min.Z, max.Z);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a subclass instance never equals a BoundingBox.
            return obj.GetType() == GetType() && Equals((BoundingBox)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the same six coordinates that Equals compares, using the 397 multiplier;
                // unchecked lets the products wrap around.
                var hashCode = MinX.GetHashCode();
                hashCode = (hashCode * 397) ^ MaxX.GetHashCode();
                hashCode = (hashCode * 397) ^ MinY.GetHashCode();
                hashCode = (hashCode * 397) ^ MaxY.GetHashCode();
                hashCode = (hashCode * 397) ^ MinZ.GetHashCode();
                hashCode = (hashCode * 397) ^ MaxZ.GetHashCode();
                return hashCode;
            }
        }

        private bool Equals(BoundingBox other)
        {
            return MinX.Equals(other.MinX) &&
                   MaxX.Equals(other.MaxX) &&
                   MinY.Equals(other.MinY) &&
                   MaxY.Equals(other.MaxY) &&
                   MinZ.Equals(other.MinZ) &&
                   MaxZ.Equals(other.MaxZ);
        }
    }
}
