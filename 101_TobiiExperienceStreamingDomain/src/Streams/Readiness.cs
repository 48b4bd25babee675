/*
 * Holds an immutable pair of availability and a ready flag, with value equality over both parts.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    public class Readiness : IEquatable<Readiness>
    {
        public Availability Availability { get; }
        public bool IsReady { get; }

        public Readiness(Availability availability, bool isReady)
        {
            Availability = new Availability(availability.Available);
            // Ready can only be true when available. For example, (available=false, isReady=true)
            // yields IsReady false.
            IsReady = Availability.Available & isReady;
        }

        public bool Equals(Readiness other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Uses Availability's == operator, so equality of the nested value depends on how
            // Availability defines it.
            return Availability == other.Availability && IsReady == other.IsReady;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Readiness) obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two parts that Equals compares, so equal instances get equal hashes
            // as long as Availability's hash agrees with its own equality.
            return (Availability.GetHashCode(), IsReady).GetHashCode();
        }

        public static bool operator ==(Readiness left, Readiness right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Readiness left, Readiness right)
        {
            return !Equals(left, right);
        }
    }
}
