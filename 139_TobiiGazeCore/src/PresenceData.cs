using System;
using static Tobii.Gaze.Core.Internal.ExtendedDataTypes;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// Struct containing the presence data.
    /// </summary>
    public struct PresenceData
    {
        private readonly long _timestamp;
        private readonly PresenceStatus _presenceStatus;

        public PresenceData(long timestamp, PresenceStatus presenceStatus)
        {
            _timestamp = timestamp;
            _presenceStatus = presenceStatus;
        }

        /// <summary>
        /// Maps the native record field by field through the public constructor, so both
        /// construction paths give identical values.
        /// </summary>
        internal PresenceData(InternalPresenceData internalPresenceData)
            : this(internalPresenceData.Timestamp, internalPresenceData.PresenceStatus)
        {
        }

        /// <summary>
        /// Timestamp in microseconds.
        /// </summary>
        public long Timestamp
        {
            get { return _timestamp; }
        }

        /// <summary>
        /// The presence status.
        /// </summary>
        public PresenceStatus PresenceStatus
        {
            get { return _presenceStatus; }
        }

        /// <summary>
        /// Indicates whether the values of two specified <see cref="PresenceData"/> objects are equal.
        /// See the other overload of the == operator for more info.
        /// </summary>
        public static bool operator ==(PresenceData presenceData1, PresenceData presenceData2)
        {
            return presenceData1.Equals(presenceData2);
        }

        /// <summary>
        /// Indicates whether the values of two specified <see cref="PresenceData"/> objects are not equal.
        /// See the other overload of the != operator for more info.
        /// </summary>
        public static bool operator !=(PresenceData presenceData1, PresenceData presenceData2)
        {
            return !presenceData1.Equals(presenceData2);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            // The type test must come first because unboxing an unrelated type would throw.
            return (obj is PresenceData) && Equals((PresenceData) obj);
        }

        /// <summary>
        /// Determines whether the specified presenceData is equal to the current instance.
        /// </summary>
        public bool Equals(PresenceData other)
        {
            // Two samples are equal only when both the microsecond timestamp and the status match.
            return Timestamp == other.Timestamp &&
                   PresenceStatus == other.PresenceStatus;
        }

        /// <summary>
        /// Gets the hash code of this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Only the status feeds the hash. That is consistent with Equals, which also compares
            // it, but every sample with the same status lands in the same hash bucket.
            return PresenceStatus.GetHashCode();
        }
    }
}
