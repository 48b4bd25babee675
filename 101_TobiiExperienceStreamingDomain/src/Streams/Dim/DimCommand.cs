/*
 * Wraps a single DimStatus as an immutable value whose equality, hash code and ==/!= operators
 * depend only on that status, so two separate commands carrying the same status compare equal.
 */
using System;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.Dim
{
    internal class DimCommand : IEquatable<DimCommand>
    {
        public DimStatus Status { get; }

        public DimCommand(DimStatus status)
        {
            Status = status;
        }

        public bool Equals(DimCommand other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Status == other.Status;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact-type check means an instance of a derived class never equals a plain
            // DimCommand, even with the same status.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((DimCommand)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the enum's integer value, which stays consistent with equality because
            // both look only at Status.
            return (int)Status;
        }

        public static bool operator ==(DimCommand left, DimCommand right)
        {
            // The static object.Equals handles a null on either side before calling the override,
            // so two null operands compare equal and null versus non-null does not.
            return Equals(left, right);
        }

        public static bool operator !=(DimCommand left, DimCommand right)
        {
            return !Equals(left, right);
        }
    }
}
