using System;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    /// <summary>
    /// Value-equal flag telling whether a stream can deliver data.
    /// </summary>
    public class Availability : IEquatable<Availability>
    {
        public bool Available { get; }

        public Availability(bool available)
        {
            Available = available;
        }

        public bool Equals(Availability other)
        {
            if (other is null) return false;
            return ReferenceEquals(this, other) || Available == other.Available;
        }

        public override bool Equals(object obj) => obj is Availability other && Equals(other);

        public override int GetHashCode() => Available.GetHashCode();

        public static bool operator ==(Availability left, Availability right) => Equals(left, right);

        public static bool operator !=(Availability left, Availability right) => !Equals(left, right);

        public override string ToString() => $"Availability{{Available: {Available}}}";
    }
}
