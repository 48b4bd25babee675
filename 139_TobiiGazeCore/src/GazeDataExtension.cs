using System;
using System.Collections.Generic;
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// A sampling of extension data associated with gaze data messages arriving from the tracker.
    /// </summary>
    /// <remarks>
    /// The data extension messages are sent by the tracker at irregular intervals. 
    /// must associate the data extension messages with the gaze data messages themselves by looking at the time stamps of the messages. 
    /// Every data extension message has a time stamp and a column id.
    /// </remarks>
    public struct GazeDataExtension
    {
        public int ColumnId
        {
            get { return _columnId; }
        }

        public IEnumerable<byte> Data
        {
            get { return _data; }
        }

        internal GazeDataExtension(InternalGazeDataExtension internalGazeDataExtension)
        {
            _columnId = (int) internalGazeDataExtension.ColumnID;
            // Keeps the same array instance as the internal struct instead of a copy.
            _data = internalGazeDataExtension.Data;
        }

        public static bool operator ==(GazeDataExtension gazeDataExtension1, GazeDataExtension gazeDataExtension2)
        {
            return gazeDataExtension1.Equals(gazeDataExtension2);
        }

        public static bool operator !=(GazeDataExtension gazeDataExtension1, GazeDataExtension gazeDataExtension2)
        {
            return !gazeDataExtension1.Equals(gazeDataExtension2);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            return obj is GazeDataExtension && Equals((GazeDataExtension) obj);
        }

        public bool Equals(GazeDataExtension other)
        {
            if (ColumnId != other.ColumnId)
                return false;

            if (_data == null || other._data == null)
                return _data == other._data;

            if (_data.Length != other._data.Length)
                return false;

            for (var i = 0; i < _data.Length; ++i)
                if (_data[i] != other._data[i])
                    return false;

            return true;
        }

        public override int GetHashCode()
        {
            // The hash combines the column id with the byte contents, so values equal by content hash alike.
            unchecked
            {
                var hash = ColumnId.GetHashCode();
                if (_data != null)
                    foreach (var b in _data)
                        hash = hash * 31 + b;
                return hash;
            }
        }

        private readonly int _columnId;

        private readonly byte[] _data;
    }
}
