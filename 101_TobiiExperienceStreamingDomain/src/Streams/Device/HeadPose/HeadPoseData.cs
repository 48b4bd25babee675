/*
 * Holds a timestamped head pose in which position has one validity flag while rotation has one per
 * axis. The rotation flags are packed in an immutable struct that offers preset combinations and
 * both per-axis and combined checks.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose
{
    public class HeadPoseData
    {
        public Timestamp Timestamp { get; set; }
        public Validity PositionValidity { get; set; }
        public Vector3 Position { get; set; }
        public HeadRotationValidity RotationValidity { get; set; }
        public Vector3 Rotation { get; set; }

        /// <summary>
        /// Copies each property into a new instance. Timestamp is a class, so the copy shares the
        /// same Timestamp object, and in-place Timestamp arithmetic shows in both copies.
        /// </summary>
        public HeadPoseData Clone()
        {
            return new HeadPoseData
            {
                Timestamp = Timestamp,
                PositionValidity = PositionValidity, Position = Position,
                RotationValidity = RotationValidity, Rotation = Rotation
            };
        }
    }

    public readonly struct HeadRotationValidity
    {
	    /// <summary>
	    /// Presets list flags in X, Y, Z order; ValidXy, for example, leaves only Z invalid.
	    /// </summary>
	    public static readonly HeadRotationValidity InvalidXyz = new HeadRotationValidity(Validity.Invalid, Validity.Invalid, Validity.Invalid);
	    public static readonly HeadRotationValidity ValidXyz   = new HeadRotationValidity(Validity.Valid,   Validity.Valid,   Validity.Valid);
	    public static readonly HeadRotationValidity ValidXy    = new HeadRotationValidity(Validity.Valid, Validity.Valid, Validity.Invalid);
	    public static readonly HeadRotationValidity ValidXz    = new HeadRotationValidity(Validity.Valid, Validity.Invalid, Validity.Valid);
	    public static readonly HeadRotationValidity ValidYz    = new HeadRotationValidity(Validity.Invalid, Validity.Valid, Validity.Valid);
	    public static readonly HeadRotationValidity ValidX     = new HeadRotationValidity(Validity.Valid, Validity.Invalid, Validity.Invalid);
	    public static readonly HeadRotationValidity ValidY     = new HeadRotationValidity(Validity.Invalid, Validity.Valid, Validity.Invalid);
	    public static readonly HeadRotationValidity ValidZ     = new HeadRotationValidity(Validity.Invalid, Validity.Invalid, Validity.Valid);

        public HeadRotationValidity(Validity x, Validity y, Validity z)
        {
            X = x;
            Y = y;
            Z = z;
        }
	    public Validity X { get; }
	    public Validity Y { get; }
	    public Validity Z { get; }

	    public bool IsValidX => X == Validity.Valid;
	    public bool IsValidY => Y == Validity.Valid;
	    public bool IsValidZ => Z == Validity.Valid;
	    /// <summary>
	    /// Combined checks need every named axis valid: for ValidXz, IsValidXz is true but
	    /// IsValidXy is false.
	    /// </summary>
	    public bool IsValidXy => IsValidX && IsValidY;
	    public bool IsValidXz => IsValidX && IsValidZ;
	    public bool IsValidYz => IsValidY && IsValidZ;
	    public bool IsValidXyz => IsValidX && IsValidY && IsValidZ;

        /// <summary>
        /// Equal when all three axis flags match, the same fields GetHashCode combines.
        /// </summary>
        public bool Equals(HeadRotationValidity other)
        {
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        /// <summary>
        /// Folds X, Y and Z with the multiplier 397, and unchecked lets overflow wrap. With Invalid
        /// 0 and Valid 1, ValidXyz gives 397 xor 1 = 396, then 396 times 397 = 157212, xor 1 =
        /// 157213.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = X.GetHashCode();
                hashCode = (hashCode * 397) ^ Y.GetHashCode();
                hashCode = (hashCode * 397) ^ Z.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Prints one boolean per axis, so ValidXy renders as Validity(True, True, False).
        /// </summary>
        public override string ToString()
        {
	        return $"Validity({IsValidX}, {IsValidY}, {IsValidZ}" + ")";
        }
    }
}
