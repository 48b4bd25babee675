using System;
using System.Text;
using static Tobii.Gaze.Core.Internal.ExtendedDataTypes;

namespace Tobii.Gaze.Core.Internal
{
    /// <summary>
    /// Struct that represents a stream type that can be enabled for extended data.
    /// </summary>
    public struct StreamType
    {
        private readonly int _id;
        private readonly string _name;
        private readonly string _description;
        private readonly int _realm;

        /// <summary>
        /// Copies the native record into managed fields once, so later reads never touch the native
        /// buffer again.
        /// </summary>
        internal StreamType(InternalStreamType internalStreamType)
        {
            _id = (int) internalStreamType.Id;
            // Decode only up to the first zero byte, so trailing padding in the fixed-size native
            // buffer never ends up in the string; with no zero byte found, the length returned by
            // the helper decides how much is read.
            _name = Encoding.UTF8.GetString( internalStreamType.Name, 0, MarshalingHelper.GetZeroTerminatedLength(internalStreamType.Name, 0));
            _description = Encoding.UTF8.GetString(internalStreamType.Description, 0, MarshalingHelper.GetZeroTerminatedLength(internalStreamType.Description, 0));
            _realm = (int) internalStreamType.Realm;
        }

        /// <summary>
        /// The unique Id of the streamtype.
        /// </summary>
        public int Id
        {
            get { return _id; }
        }

        /// <summary>
        /// The descriptive name of the streamtype.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// A human readable description of the streamtype, so it can be presented in a user interface.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// The realm that the streamtype belongs to.
        /// </summary>
        public int Realm
        {
            get { return _realm; }
        }

        /// <summary>
        /// Indicates whether the values of two specified <see cref="StreamType"/> objects are equal.
        /// See the other overload of the == operator for more info.
        /// </summary>
        public static bool operator ==(StreamType streamType1, StreamType streamType2)
        {
            return streamType1.Equals(streamType2);
        }

        /// <summary>
        /// Indicates whether the values of two specified <see cref="StreamType"/> objects are not equal.
        /// See the other overload of the != operator for more info.
        /// </summary>
        public static bool operator !=(StreamType streamType1, StreamType streamType2)
        {
            return !streamType1.Equals(streamType2);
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
            // The type test keeps other boxed types from reaching the cast, which would otherwise
            // throw.
            return (obj is StreamType) && Equals((StreamType) obj);
        }

        /// <summary>
        /// Determines whether the specified streamType is equal to the current instance.
        /// </summary>
        public bool Equals(StreamType other)
        {
            // All four fields must match; a default-constructed instance has a null Name, so
            // calling Equals on it throws instead of returning false.
            return Id == other.Id &&
                   Name.Equals(other.Name) &&
                   Description.Equals(other.Description) &&
                   Realm == other.Realm;
        }

        /// <summary>
        /// Gets the hash code of this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR of the field hashes: equal instances always get equal hashes, but swapping
            // values between fields can produce the same hash.
            return _id.GetHashCode() ^
                   _name.GetHashCode() ^
                   _description.GetHashCode() ^
                   _realm.GetHashCode();
        }
    }
}
