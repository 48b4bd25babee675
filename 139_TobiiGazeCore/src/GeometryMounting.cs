/*
 * Immutable value describing how the tracker is mounted: a Guides value, a width, an angle and two
 * offset points. The internal constructor copies the interop struct, casting Guides to int and
 * converting both offsets through TobiiConverter.ToPoint3D. Equality compares all five members,
 * and == and != route to Equals(GeometryMounting).
 */
using System;
using Tobii.Gaze.Core.Internal;
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// An object describing the mounting geometry of the eye tracker.
    /// </summary>
    public struct GeometryMounting {
        public GeometryMounting(int guides, float width, float angle, Point3D externalOffset, Point3D internalOffset)
        {
            _guides = guides;
            _width = width;
            _angle = angle;
            _externalOffset = externalOffset;
            _internalOffset = internalOffset;
        }

        internal GeometryMounting(InternalGeometryMounting mounting) : this((int)mounting.Guides, mounting.Width, mounting.Angle,
            TobiiConverter.ToPoint3D(mounting.ExternalOffset), TobiiConverter.ToPoint3D(mounting.InternalOffset)) {
        }

        public int Guides { get { return _guides; } }
        public float Width { get { return _width; } }
        public float Angle { get { return _angle; } }
        public Point3D ExternalOffset { get { return _externalOffset; } }
        public Point3D InternalOffset { get { return _internalOffset; } }

        public static bool operator ==(GeometryMounting geometryMounting1, GeometryMounting geometryMounting2) {
            return geometryMounting1.Equals(geometryMounting2);
        }

        public static bool operator !=(GeometryMounting geometryMounting1, GeometryMounting geometryMounting2) {
            return !geometryMounting1.Equals(geometryMounting2);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj))
                return false;

            return obj is GeometryMounting && Equals((GeometryMounting) obj);
        }

        public bool Equals(GeometryMounting other) {
            // Width and Angle are compared with float ==. A NaN in either makes a value unequal to
            // itself, and 0.0f compares equal to -0.0f.
            return Guides == other.Guides && Width == other.Width && Angle == other.Angle &&
                   ExternalOffset.Equals(other.ExternalOffset) && InternalOffset.Equals(other.InternalOffset);
        }

        public override int GetHashCode() {
            // XOR combines the five member hashes, so the order in which members are combined does
            // not change the result.
            return Guides.GetHashCode() ^ 
                   Width.GetHashCode() ^ 
                   Angle.GetHashCode() ^ 
                   ExternalOffset.GetHashCode() ^
                   InternalOffset.GetHashCode();
        }

        private readonly int _guides;

        private readonly float _width;

        private readonly float _angle;

        private readonly Point3D _externalOffset;

        private readonly Point3D _internalOffset;
    }
}
